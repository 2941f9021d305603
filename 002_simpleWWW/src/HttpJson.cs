/*
 * Turns a successful response body into whatever JSON.JsonDecode returns, or null for empty text.
 */
using UnityEngine;

namespace simpleWWW
{
	public class HttpJson : HttpRequest
	{
		protected override object processData( string data, Texture2D tex )
		{
			if( string.IsNullOrEmpty( data ) == true )
			{
				return null;
			}

			return JSON.JsonDecode( data );
		}
	}

}
