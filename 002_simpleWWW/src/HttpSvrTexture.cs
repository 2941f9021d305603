/*
 * Downloads a texture from the URL set through textureUrl. request creates an auto-detaching
 * HttpTexture request, forces GET and uses no sub URL. On success the texture, together with
 * userId and the URL, goes to a serialized success delegate and to eTextureSuccess. Failures go to
 * the fail delegate as a tagged string and to eTextureFail with the raw error and message.
 */
using UnityEngine;

namespace simpleWWW
{
	public class HttpSvrTexture : HttpSvrBase
	{
        public delegate void onTextureSuccess(string userId, string url, Texture2D tex);
        public delegate void onTextureFail(string userId, string url, HttpConstans.eHttpError error, string message);

        private string _userId = null;
		private string _textureUrl;
        public event onTextureSuccess eTextureSuccess;
        public event onTextureFail eTextureFail;

        public string userId { set { this._userId = value; } }
		public string textureUrl { set { this._textureUrl = value; } }
		
		protected override string getMainUrl()
		{
			return _textureUrl;
		}

		/* Texture download에 한해서 unique name을 사용하지 않음. 재정의 한다면 해당 변수도 수정 필요*/
		public override void initialize()
		{
			base.initialize();
			
			_enableUniqueName = false;
		}
		
		/// <summary>
		/// Types are added in the order the callback takes them: user id, URL, then texture,
		/// matching onTextureSuccess.
		/// </summary>
		protected override void createSuccessMethodParamters()
		{
			base.createSuccessMethodParamters();
			
			//userid, url, texture
			addSuccessMethodParameters( typeof( string ) );
			addSuccessMethodParameters( typeof( string ) );
			addSuccessMethodParameters( typeof( Texture2D ) );
		}
		
		public override void onSuccessHttp( object data )
		{
			base.onSuccessHttp( data );

            // data is the object HttpTexture.processData returned, and it is null when there was
            // no texture.
            onTextureSuccess fn = this.createSuccessDelegate<onTextureSuccess>();
            if (fn != null)
            {
                //userId, url, tex
                fn( this._userId, this._textureUrl, (Texture2D)data );
            }

            if (null != this.eTextureSuccess)
            {
                this.eTextureSuccess(this._userId, this._textureUrl, (Texture2D)data);
            }
		}

		/// <summary>
		/// Unlike the base, this skips eHttpFail and raises eTextureFail with the user id and URL.
		/// </summary>
		protected override void onFailHttp( HttpConstans.eHttpError error, string message )
		{
            onHttpFail fn = this.createFailDelegate<onHttpFail>();
            if (fn != null)
            {
                fn( HttpConstans.makeErrorMessage(error, message) );
            }

            if (null != this.eTextureFail)
            {
                this.eTextureFail(this._userId, this._textureUrl, error, message);
            }
		}

		public override bool request()
		{
			// true sets autoDetach, so the request object is destroyed after its result even in
			// the editor.
			return this.request< HttpTexture >( true );
		}
		
		public override bool request( HttpRequest obj )
		{
			obj.method = HttpConstans.eMethod.GET;
			return execute( obj, null );
		}
	}

}
