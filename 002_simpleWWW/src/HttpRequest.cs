using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace simpleWWW
{
	public class HttpRequest : MonoBehaviour
	{
        public delegate void onSuccess(object data);
        public delegate void onFail(HttpConstans.eHttpError error, string message);

        [SerializeField]
		private HttpConstans.eMethod _method = HttpConstans.eMethod.GET;
		[SerializeField]
		private string _mainUrl = "";
		[SerializeField]
		private string _subUrl;
		[SerializeField]
		private List< HttpConstans.HttpParam > _parameters = new List< HttpConstans.HttpParam >();
		[SerializeField]
		private List< HttpConstans.HttpParam > _files = new List< HttpConstans.HttpParam >();
		[SerializeField]
		private float _timeOut = 30.0f;
		
		public event onSuccess eSuccess;
		public event onFail eFail;
		
		/// <summary>
		/// In the editor, this flag decides whether requestResult destroys the object. On other
		/// platforms the object is destroyed regardless.
		/// </summary>
		private bool _autoDetach = false;
		/// <summary>
		/// Read only by createTimer.
		/// </summary>
		private float _autoDetachTime = 60.0f;
	
		[SerializeField]
		private bool _useDebug = true;
		/// <summary>
		/// Frame time accumulated since request started. request resets it, and WaitForRequest
		/// compares it with _timeOut.
		/// </summary>
		public float _waitTime = 0.0f;
		/// <summary>
		/// This field and the two below are written only when useDebug is set.
		/// </summary>
		public HttpConstans.eHttpError _errorCode;
		public string _errorMsg;
		public string _responseData;

		public List< HttpConstans.HttpParam > parameters { get { return _parameters; } }
		public List< HttpConstans.HttpParam > files { get { return _files; } }
		public float timeOut { get { return _timeOut; } set { _timeOut = value; } }
		public HttpConstans.eMethod method { get { return _method; } set { _method = value; } }
		public string mainUrl { get { return _mainUrl; } set { _mainUrl = value; } }
		public string subUrl { get { return _subUrl; } set { _subUrl = value; } }
		
		public bool useDebug { get { return _useDebug; } set { _useDebug = value; } }
		
		void Update()
		{
		}
		
		public string getRequestUrl()
		{
			// subUrl is appended to mainUrl with no separator, so "base/" and "login" give
			// "base/login".
			if( string.IsNullOrEmpty( _subUrl ) )
			{
				return _mainUrl;
			}

			return ( _mainUrl + _subUrl );
		}
		
		public string getParamValue( string k )
		{
			if( string.IsNullOrEmpty( k ) )
			{
				return null;
			}

			// Returns the data of the first entry with this key, or null when there is none or k
			// is empty.
			foreach( HttpConstans.HttpParam p in _parameters )
			{
				if( k.Equals( p.key ) == true )
				{
					return p.data;
				}
			}
			
			return null;
		}
		
		public bool addParams( string k, string v )
		{
			if( string.IsNullOrEmpty( k ) ||
			    string.IsNullOrEmpty( v ) )
			{
				return false;
			}
			
			// For an existing key the value is replaced in place, so keys added through this
			// method stay unique. Empty key or value returns false and leaves the list unchanged.
			foreach( HttpConstans.HttpParam p in _parameters )
			{
				if( k.Equals( p.key ) == true )
				{
					p.key = k;
					p.data = v;
					return true;
				}
			}
			
			HttpConstans.HttpParam param = new HttpConstans.HttpParam();
			param.key = k;
			param.data = v;
			
			_parameters.Add( param );
			return true;
		}
		
		public bool updateParameter( int index, string k, string v )
		{
			if( string.IsNullOrEmpty( k ) ||
			    string.IsNullOrEmpty( v ) )
			{
				return false;
			}

			if( index >= _parameters.Count )
			{
				return false;
			}

			// Overwrites the key and data at this position. Empty strings or an index at or past
			// Count return false.
			HttpConstans.HttpParam param = _parameters[index];
			param.key = k;
			param.data = v;
			
			return true;
		}
		
		public bool removeParameter( int index )
		{
			if( index >= _parameters.Count )
			{
				return false;
			}
			
			_parameters.RemoveAt( index );
			return true;
		}

		/// <summary>
		/// File entries follow the same replace-or-append rule as parameters. Their data is a
		/// string that POST later sends as UTF-8 bytes.
		/// </summary>
		public bool addFileStream( string k, string v )
		{
			if( string.IsNullOrEmpty( k ) ||
			    string.IsNullOrEmpty( v ) )
			{
				return false;
			}
			
			foreach( HttpConstans.HttpParam p in _files )
			{
				if( k.Equals( p.key ) == true )
				{
					p.key = k;
					p.data = v;
					return true;
				}
			}
			
			HttpConstans.HttpParam param = new HttpConstans.HttpParam();
			param.key = k;
			param.data = v;
			
			_files.Add( param );
			return true;
		}

		public bool request()
		{
			string url = getRequestUrl();
			if( string.IsNullOrEmpty( url ) == true )
			{
				requestResult( null, null, HttpConstans.eHttpError.INVALID, "Check url and parameters!" );
				return false;
			}
	
			// Resetting here gives every request on this component a full timeout window.
			this._waitTime = 0.0f;
			switch( this._method )
			{
			case HttpConstans.eMethod.GET:		GET( url );		break;
			case HttpConstans.eMethod.POST:		POST( url );	break;			
			default:break;
			}
			
			return true;
		}
		
		private WWW GET( string url )
		{
			// GET carries parameters only in the query string, and _files is not sent.
			string requestUrl = HttpConstans.makeUrl( url, _parameters );

			WWW www = new WWW( requestUrl );
			StartCoroutine( WaitForRequest( www ) );
			
			return www;
		}

		public string getAppendKeyValue()
		{
			return HttpConstans.makeParams( _parameters );
		}

		
		private WWW POST( string url )
		{
			// A WWWForm is built only when there are parameters or files. With both lists empty, a
			// plain WWW without a form is created, which Unity sends as a GET.
			if( _parameters.Count > 0 ||
			    _files.Count > 0 )
			{
				WWWForm form = new WWWForm();
				
				if( _parameters.Count > 0 )
				{
					foreach( HttpConstans.HttpParam param in _parameters )
					{
						if( string.IsNullOrEmpty( param.key ) == false &&
						    string.IsNullOrEmpty( param.data ) == false )
						{
							form.AddField( param.key, param.data );
						}
					}
				}
				
				if( null != _files &&
				    _files.Count > 0 )
				{
					foreach( HttpConstans.HttpParam param in _files )
					{
						if( string.IsNullOrEmpty( param.key ) == false &&
						    string.IsNullOrEmpty( param.data ) == false )
						{
							// The data text is encoded to UTF-8 bytes and added as binary form
							// data under its key.
							byte[] bytes = System.Text.Encoding.UTF8.GetBytes(param.data);
							form.AddBinaryData(param.key, bytes);
						}
					}
				}
				
				WWW www = new WWW( url, form );
				StartCoroutine( WaitForRequest( www ) );
				
				return www;
			}
			
			WWW fwww = new WWW( url );
			StartCoroutine( WaitForRequest( fwww ) );
			
			return fwww;
		}
		
		private IEnumerator WaitForRequest(WWW www)
		{
			// The loop ends when the download finishes, error text appears, or the accumulated
			// frame time reaches _timeOut. Each yield waits one frame, so at 60 fps a 30-second
			// timeout is about 1800 frames.
			while( false == www.isDone &&
			       true == string.IsNullOrEmpty( www.error ) &&
			       this._waitTime < this._timeOut )
			{ 
				this._waitTime += Time.deltaTime;
				yield return 0;
			}
			
			// timeout보다 어차피 먼저 www의 isDone이 끝남.
			if( null == www.error &&
			    this._waitTime >= this._timeOut )
			{
				requestResult( null, null, HttpConstans.eHttpError.TIME_OUT, string.Format( "[{0}sec]Response over time", this._timeOut ) );
			}
			else if( null == www.error &&
			         www.isDone )
			{
				requestResult( www.text, www.texture, HttpConstans.eHttpError.SUCCESS, www.error );
			}
			else if( www.isDone )
			{
				requestResult( null, null, HttpConstans.eHttpError.FAIL, www.error );
			}
			else
			{
				requestResult( null, null, HttpConstans.eHttpError.FAIL, www.error );				
			}

			yield return true;
		}
		
		/// <summary>
		/// The base version passes the body text through unchanged.
		/// </summary>
		protected virtual object processData( string data, Texture2D tex )
		{
			return data;
		}
		
		public void requestResult( string data, Texture2D tex, HttpConstans.eHttpError error, string message )
		{
			if( this._useDebug )
            {
				_errorCode = error;
				_errorMsg = message;
				
				if( !string.IsNullOrEmpty(data) )
				{
					_responseData = data; 
				}
				else
				{
					_responseData = "";
                }
			}
			
			// processData runs only when a success handler is subscribed. FAIL, TIME_OUT and
			// INVALID each log a warning and pass the error and message to eFail. NONE does
			// nothing.
			switch( error )
			{
			case HttpConstans.eHttpError.SUCCESS:
				{
					if (null != this.eSuccess)
					{
						object o = processData( data, tex );
						this.eSuccess(o);
					}
				}
				break;
				
			case HttpConstans.eHttpError.FAIL:
				{
					Debug.LogWarning( string.Format( "[{0}]Error: {1}", this.gameObject.name, message ) );
					
					if (null != this.eFail)
					{
						this.eFail(error, message);
					}
				}
				break;
				
			case HttpConstans.eHttpError.TIME_OUT:
				{
					Debug.LogWarning( string.Format( "[{0}]Time out.....", this.gameObject.name ) );
					
					if (null != this.eFail)
					{
						this.eFail(error, message);
					}
				}
				break;
				
			case HttpConstans.eHttpError.INVALID:
				{
					Debug.LogWarning( string.Format( "[{0}]Invalid url or parameter.....", this.gameObject.name ) );
					
					if (null != this.eFail)
					{
						this.eFail(error, message);
					}
				}
				break;
			default: break;
			}
			
			// Handlers run before this point. In the editor the object survives unless _autoDetach
			// is set; elsewhere it is always destroyed immediately.
			if( Application.platform == RuntimePlatform.OSXEditor ||
			    Application.platform == RuntimePlatform.WindowsEditor )
			{
				if( this._autoDetach == true )
				{
					detachHttpObject();
				}
			}
			else
			{
				detachHttpObject();
			}
		}
		
		private void setAutoDetach( bool auto )
		{
			this._autoDetach = auto;
		}
		
		/// <summary>
		/// Adds at most one Timer, and none when _autoDetachTime is not positive. It registers
		/// onDetachTimer by name on the timer's delegator and starts the timer with
		/// _autoDetachTime, 60 by default.
		/// </summary>
		public void createTimer()
		{
			if ( this._autoDetachTime <= 0.0f )
			{
				return;
			}
			
			Timer timer = this.gameObject.GetComponent< Timer >();
			if (null != timer)
			{
				return;
			}
			
			timer = this.gameObject.AddComponent<Timer>();
			timer.delegator.setDelegate(this, "onDetachTimer");
			timer.startTimer(this._autoDetachTime);
		}
		
		public void onDetachTimer(Timer timer)
		{
			this.detachHttpObject();
		}
		
		/// <summary>
		/// Creates a new object under root, or at the top of the scene when root is null, adds T,
		/// stores autoDetach on it and returns the component. Names are not checked, so several
		/// objects can share one.
		/// </summary>
		public static T attachHttpObject< T >(GameObject root, string name, bool autoDetach) where T : HttpRequest
		{
			GameObject newObj = new GameObject( name );
			if( null != root )
			{
				newObj.transform.parent = root.transform;
			}
			
			newObj.AddComponent< T >();
			
			T request = newObj.GetComponent< T >();
			request.setAutoDetach( autoDetach );
			
			return newObj.GetComponent< T >();
		}
		
		protected void detachHttpObject()
		{
			if( null != this.gameObject )
			{
				// DestroyImmediate removes the object and all its children at once, not at the end
				// of the frame.
				UnityEngine.Object.DestroyImmediate( this.gameObject );
			}
		}
	}
}
