/*
 * Finds HttpSvrBase components under a game object by their uniqueName. It also holds a request
 * timeout that HttpSvrBase copies into each new request object.
 */
using UnityEngine;

namespace simpleWWW
{
	public class HttpApp : MonoBehaviour
	{
		//http 요청에 대한 타임아웃 시간
		protected float _timeOut = 30.0f;
		
		public float timeOut
		{
			get
			{
				return this._timeOut;
			}
			set
			{
				this._timeOut = value;
			}
		}
		
		// unique name 체크. 
		public HttpSvrBase getInstance( string name )
		{
			return getInstance<HttpSvrBase>(name);
		}

		public T getInstance< T >( string name ) where T : HttpSvrBase
		{
			return getInstance<T>(this.gameObject, name);
		}	

		public T getInstance< T >( GameObject obj, string name ) where T : HttpSvrBase
		{
			if( obj == null ||
			    string.IsNullOrEmpty( name ) == true )
			{
				return default(T);
			}
					
			// Searches the object itself and its descendants, and returns the first component
			// whose uniqueName equals name, so duplicate names resolve to whichever one Unity
			// lists first.
			T[] list = obj.GetComponentsInChildren< T >();
			if( list == null ||
			    list.Length <= 0 )
			{
				return default(T);
			}
			
			if( string.IsNullOrEmpty( name ) == true )
			{
				return default(T);
			}
			
			for( int i = 0; i < list.Length; ++i )
			{
				if( name.Equals( list[i].uniqueName ) == true )
				{
					return list[i];
				}
			}
			
			return default(T);
		}
	}
}
