/*
 * Base for a service that issues requests. request<T> creates a child request object, copies the
 * timeout from an HttpApp in the same hierarchy, hooks its events to successHttp and failHttp, and
 * passes it to request(HttpRequest). Subclasses override that method, usually calling execute,
 * which sets getMainUrl plus a sub URL and starts the request. Results arrive in onSuccessHttp and
 * onFailHttp. Failures also go, as one tagged string, to a serializable fail Delegate and the
 * eHttpFail event. In the base versions request(HttpRequest) returns false and getMainUrl returns
 * null.
 */
using System;
using UnityEngine;

namespace simpleWWW
{
	public class HttpSvrBase : MonoBehaviour
	{
        public delegate void onHttpFail(string message);
        
        [SerializeField]
		protected string _uniqueName;
		protected bool _enableUniqueName = true;
		
		[SerializeField]
		protected Delegate _successDelegate = new Delegate();
		[SerializeField]
		protected Delegate _failDelegate = new Delegate();
		
		public string uniqueName { get{ return this._uniqueName; } set { this._uniqueName = value; } }
		public bool enableUniqueName { get { return this._enableUniqueName; } }

		public Delegate successDelegate { get { return this._successDelegate; } }
		public Delegate failDelegate { get { return this._failDelegate; } }

        public event onHttpFail eHttpFail;

        public virtual void initialize()
		{
		}

		protected T createHttpObject< T >( string name, bool autoDetach ) where T : HttpRequest
		{
			//get timeOut
			float timeoutTime = 30.0f;
			// The default is 30 seconds. The app's value is used only when it is at least 1
			// second, so an app timeout of 0.5 leaves the request at its own 30.
			HttpApp app = getHttpApp< HttpApp >();
			if( app != null )
			{
				timeoutTime = app.timeOut;
			}
			
			// The new object is a child of this game object, named by getHttpObjectName.
			T newObj = HttpRequest.attachHttpObject< T >( this.gameObject, name, autoDetach );
			if( null == newObj )
			{
				return null;
			}
			
			if( timeoutTime >= 1.0f )
			{
				newObj.timeOut = timeoutTime;
			}
            
            // Subscribing before the request starts means every outcome reaches this service,
            // including an immediate INVALID.
            newObj.eSuccess += successHttp;
            newObj.eFail += failHttp;
            
            return newObj;
		}

		protected virtual bool execute( HttpRequest obj, string subUrl )
		{
			if( null == obj )
			{
				return false;
			}
			
			// If both URLs come back null or empty, request reports INVALID and execute returns
			// false.
			obj.mainUrl = getMainUrl();
			obj.subUrl = subUrl;
			
			if( false == obj.request() )
            {
				return false;
			}
			
			return true;
		}

		protected T getHttpApp< T >() where T : HttpApp
		{
			// The search starts from the topmost ancestor, so an HttpApp anywhere in the same tree
			// is found.
			GameObject root = this.transform.root.gameObject;
			if( null == root )
			{
				Debug.LogWarning( "Not found root game object.(" + this.gameObject.name + ")" );
				return null;
			}
			
			T comp = root.GetComponentInChildren<T>();
			if( null == comp )
			{
				return null;
			}
			
			return comp;
		}

        public void successHttp( object data )
        {
            onSuccessHttp(data);
        }
        public virtual void onSuccessHttp(object data)
		{

		}

        public void failHttp( HttpConstans.eHttpError error, string message )
        {
            this.onFailHttp(error, message);
        }
        protected virtual void onFailHttp( HttpConstans.eHttpError error, string message )
		{
            // The fail delegate is rebuilt from its stored target and method on each failure. Both
            // it and eHttpFail receive the tagged text, such as "[FAIL]" followed by the error.
            onHttpFail fn = this.createFailDelegate<onHttpFail>();
            if (fn != null)
            {
                fn( HttpConstans.makeErrorMessage(error,message) );
            }

            if (null != this.eHttpFail)
            {
                this.eHttpFail(HttpConstans.makeErrorMessage(error, message));
            }
		}

		/* 딜리게이트 관리 */
		public void createMethodParameters()
		{
			// Both parameter type lists are reset first, and then the subclass hooks add types.
			// The base fail list gets a single string, matching onHttpFail.
			if (null != this._successDelegate)
			{
				this._successDelegate.createMethodParamType();
			}
			if (null != this._failDelegate)
			{
				this._failDelegate.createMethodParamType();
			}
			
			createSuccessMethodParamters();
			createFailMethodParameters();
		}
		protected virtual void createSuccessMethodParamters()
		{
		}
		protected virtual void createFailMethodParameters()
		{
			addFailMethodParamters( typeof( string ) );
		}
		protected void addSuccessMethodParameters(Type type)
		{
			if (null != this._successDelegate)
			{
				this._successDelegate.addMethodParamType(type);
			}
		}
		protected void addFailMethodParamters(Type type)
		{
			if (null != this._failDelegate)
			{
				this._failDelegate.addMethodParamType(type);
			}
		}
		/* 딜리게이트 생성 */
		protected T createSuccessDelegate< T >()
		{
			return this._successDelegate.createDelegate<T>();
		}
		protected T createFailDelegate< T >()
		{
			return this._failDelegate.createDelegate<T>();
		}
		
		/* request시 사용함수. */
		public bool request<T>( bool autoDetach ) where T : HttpRequest
        {
			T newObj = createHttpObject< T >( getHttpObjectName (), autoDetach );
			if( null == newObj )
			{
				return false;
			}
			
			// useDebug is on only in the editors, so the request's debug fields are filled only
			// there.
			if( Application.platform == RuntimePlatform.WindowsEditor ||
			    Application.platform == RuntimePlatform.OSXEditor )
			{
				newObj.useDebug = true;
			}
			else
			{
				newObj.useDebug = false;
			}
			return request( newObj );
		}

		public virtual bool request()
		{
			return request<HttpJson>(false);
		}
		
		public virtual bool request( HttpRequest obj )
		{
			return false;
		}
		
		protected virtual string getHttpObjectName()
		{
			// Without a unique name the request object is named "none".
			if( string.IsNullOrEmpty( this._uniqueName ) == true )
			{
				return "none";
			}
			
			return this._uniqueName;
		}

		protected virtual string getMainUrl()
        {
			return null;
		}

        public void setSuccessDelegate( UnityEngine.Object target, string method )
		{
            // Only target and method change here; the parameter type list is left as it is.
            _successDelegate.target = target;
			_successDelegate.method = method;
		}
		
		public void setFailDelegate( UnityEngine.Object target, string method )
		{
            _failDelegate.target = target;
			_failDelegate.method = method;
		}
	}

}
