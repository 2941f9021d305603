/*
 * Holds the shared enums for request method, outcome and result form. It also has helpers that tag
 * error messages and build key=value strings from HttpParam lists. HttpRequest uses makeUrl for
 * GET query strings and makeParams for getAppendKeyValue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace simpleWWW
{
	public class HttpConstans
	{
		public const string KEY_ERROR_MSG = "msg";
		
		public enum eMethod
		{
			GET,
			POST
		}

		public enum eHttpError
		{
			NONE,
			SUCCESS,    // 성공
			FAIL,       // 에러
			TIME_OUT,   // 시간초과
			INVALID     // 파라미터 or url
		}

		public enum eHttpReturnType
		{
			STRING,
			JSON,
			TEXTURE
		}
		
		public static string makeErrorMessage(eHttpError error, string message)
		{
			string errorMsg = "";
			
			// Example: makeErrorMessage(TIME_OUT, "[30sec]Response over time") gives
			// "[TIME_OUT][30sec]Response over time". A value outside the cases gets no prefix.
			switch( error )
			{
			case eHttpError.NONE:		errorMsg = "[NONE]";		break;
			case eHttpError.SUCCESS:	errorMsg = "[SUCCESS]";		break;
			case eHttpError.FAIL:		errorMsg = "[FAIL]";		break;
			case eHttpError.TIME_OUT:	errorMsg = "[TIME_OUT]";	break;
			case eHttpError.INVALID:	errorMsg = "[INVALID]";		break;
			default:break;
			}
			
			return ( errorMsg + message );
		}
		
		[Serializable]
		public class HttpParam
		{
			[SerializeField]
			private string _key;
			[SerializeField]
			private string _data;
			
			public string key { get { return _key; } set { _key = value; } }
			public string data { get { return _data; } set { _data = value; } }
		}
		public static string makeParams(List<HttpParam> parameters)
		{
			if( null == parameters ||
			    1 > parameters.Count )
			{
				return "";
			}
			
			StringBuilder builder = new StringBuilder();
			foreach( HttpParam param in parameters )
			{
				// Entries with an empty key or empty data are dropped, and values are appended
				// without URL escaping. Example: a=1, b empty, c=3 gives "a=1&c=3".
				if( string.IsNullOrEmpty( param.key ) == false &&
				    string.IsNullOrEmpty( param.data ) == false )
				{
					//&를 붙임으로서 파라미터가 구분됨
					if( builder.Length > 0 )
					{
						builder.Append( "&" );
					}
					builder.Append( param.key );
					builder.Append( "=" );
					builder.Append( param.data );
				}
			}

			return builder.ToString();
		}

		public static string makeUrl(string url, List<HttpParam> parameters)
		{
			string param = makeParams(parameters);
			// With no usable parameters the url comes back unchanged, so no bare "?" is added.
			// Otherwise "base" becomes "base?a=1&c=3".
			if( string.IsNullOrEmpty( param ) == true )
			{
				return url;
			}
			
			return string.Format( "{0}?{1}", url, param );
		}
	}

}
