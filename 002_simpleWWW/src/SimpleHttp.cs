/*
 * Sends a request through the HttpRequest component on the same GameObject and turns its result
 * into the form picked by retType: a string, a decoded JSON object or a Texture2D. Success and
 * failure each go first to a delegate built from the base class's configured method parameters,
 * then to the matching public event. The parameter types registered in
 * createSuccessMethodParamters and createFailMethodParameters are what those delegate signatures
 * must match.
 */
using UnityEngine;
using System.Diagnostics;

namespace simpleWWW
{
    [RequireComponent(typeof(HttpRequest))]
    public class SimpleHttp : HttpSvrBase
    {
        [SerializeField]
        HttpConstans.eHttpReturnType _retType;

        public HttpConstans.eHttpReturnType retType
        {
            get { return _retType; }
            set { _retType = value; }
        }

        public delegate void onFailSimpleHttp(string uniqueName, string data);
        public event onFailSimpleHttp eFailSimpleHttp;

        public delegate void onStringHttp(string data);
        public delegate void onJsonHttp(object data);
        public delegate void onTextureHttp(Texture2D tex);

        public event onStringHttp eStringHttp;
        public event onJsonHttp eJsonHttp;
        public event onTextureHttp eTextureHttp;


        void Start()
        {

        }


        /// <summary>
        /// Returns false when no HttpRequest is attached; otherwise returns whatever
        /// HttpRequest.request reports.
        /// </summary>
        public override bool request()
        {
            HttpRequest request = gameObject.GetComponent<HttpRequest>();

            if(request == null)
                return false;

            // Handlers are removed before being added, so repeated calls keep one subscription each.
            request.eSuccess -= this.successHttp;
            request.eFail -= this.failHttp;
            request.eSuccess += this.successHttp;
            request.eFail += this.failHttp;

            return request.request();
        }


        protected override void createSuccessMethodParamters()
        {
            base.createSuccessMethodParamters();

            // Appends the one payload type that matches the delegate used in onSuccessHttp; for
            // example, TEXTURE adds Texture2D for onTextureHttp.
            switch (_retType)
            {
                case HttpConstans.eHttpReturnType.STRING:   addSuccessMethodParameters(typeof(string));     break;
                case HttpConstans.eHttpReturnType.JSON:     addSuccessMethodParameters(typeof(object));     break;
                case HttpConstans.eHttpReturnType.TEXTURE:  addSuccessMethodParameters(typeof(Texture2D));  break;
            }
        }

        protected override void createFailMethodParameters()
        {
            // Two strings, matching onFailSimpleHttp: the uniqueName, then the composed error
            // message.
            addFailMethodParamters(typeof(string));
            addFailMethodParamters(typeof(string));
        }

        public override void onSuccessHttp(object data)
        {
            bool findMethodFlag = false;

            switch (_retType)
            {
                case HttpConstans.eHttpReturnType.STRING:   findMethodFlag = returnString(data);             break;
                case HttpConstans.eHttpReturnType.JSON:     findMethodFlag = returnJson(data);             break;
                case HttpConstans.eHttpReturnType.TEXTURE:  findMethodFlag = returnTexture(data);             break;
            }

            // Also reached when _retType is none of the three handled values, since the flag then
            // stays false.
            if(!findMethodFlag)
                UnityEngine.Debug.Log("Not found response function!");
        }

        bool returnString(object data)
        {
            onStringHttp onStr = createSuccessDelegate<onStringHttp>();
            
            if(onStr == null)
                return false;

            // A null response still reaches the delegate but does not raise eStringHttp; the event
            // fires only for non-null data.
            if (data == null)
            {
                onStr(data as string);
            }
            else
            {
                onStr(data as string);

                if (eStringHttp != null)
                    eStringHttp(data as string);
            }

            return true;
        }

        bool returnJson(object data)
        {
            onJsonHttp onJson = createSuccessDelegate<onJsonHttp>();

            if(onJson == null)
                return false;

            if (data == null)
            {
                onJson(null);
            }
            else
            {
                // The raw response is treated as text before decoding; a payload that is not a
                // string becomes null through the as cast.
                object jsonData = JSON.JsonDecode(data as string);

                onJson(jsonData);

                if (eJsonHttp != null)
                    eJsonHttp(jsonData);
            }

            return true;
        }

        bool returnTexture(object data)
        {
            onTextureHttp onTex = createSuccessDelegate<onTextureHttp>();     

            if(onTex == null)
                return false;

            if (data == null)
            {
                onTex(null);
            }
            else
            {
                // A payload that is not a Texture2D reaches both the delegate and the event as
                // null through the as cast.
                onTex(data as Texture2D);

                if (eTextureHttp != null)
                    eTextureHttp(data as Texture2D);
            }

            return true;
        }


        protected override void onFailHttp(HttpConstans.eHttpError error, string message)
        {
            onFailSimpleHttp onFail = createFailDelegate<onFailSimpleHttp>();

            // The delegate and the event each get a message built from the same error and message
            // values.
            if(onFail != null)
                onFail(uniqueName, HttpConstans.makeErrorMessage(error, message));

            if(eFailSimpleHttp != null)
                eFailSimpleHttp(uniqueName, HttpConstans.makeErrorMessage(error, message));
        }

    }

}
