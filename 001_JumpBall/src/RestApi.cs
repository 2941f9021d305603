using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using LitJson;

namespace RestApi
{
    /// <summary>
    /// Client of the game's REST backend, one instance per shard; Instance is the shard in use.
    /// Bodies and replies are JSON. isOK is true for a 2xx reply whose body (if any) parses; data is
    /// the parsed body, also on an error reply, else null. pass comes back as the same object.
    /// </summary>
    public class RestApi
    {
        public delegate void Callback(bool isOK, JsonData data, Dictionary<string, object> pass);

        public static RestApi Instance { get; set; }
        public static readonly RestApi SingaporeInstance = new RestApi("https://sg.api.example");
        public static readonly RestApi OregonInstance = new RestApi("https://us.api.example");
        public static readonly RestApi IrelandInstance = new RestApi("https://eu.api.example");
        public static readonly RestApi BeijingInstance = new RestApi("https://cn.api.example");

        private const int DefaultTimeoutSec = 20;
        private readonly string baseUrl;

        private RestApi(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        public HTTPRequest Request(HTTPMethods method, string path, bool auth, string body, Callback cb)
        {
            return Request(method, path, auth, body, cb, null, DefaultTimeoutSec, false);
        }

        public HTTPRequest Request(HTTPMethods method, string path, bool auth, string body, Callback cb, Dictionary<string, object> pass)
        {
            return Request(method, path, auth, body, cb, pass, DefaultTimeoutSec, false);
        }

        public HTTPRequest Request(HTTPMethods method, string path, bool auth, string body, Callback cb, int timeoutSec)
        {
            return Request(method, path, auth, body, cb, null, timeoutSec, false);
        }

        public HTTPRequest Request(HTTPMethods method, string path, bool auth, string body, Callback cb, int timeoutSec, bool retryOnFail)
        {
            return Request(method, path, auth, body, cb, null, timeoutSec, retryOnFail);
        }

        public HTTPRequest Request(HTTPMethods method, string path, bool auth, string body, Callback cb, Dictionary<string, object> pass, int timeoutSec)
        {
            return Request(method, path, auth, body, cb, pass, timeoutSec, false);
        }

        /// <summary>
        /// With auth, the user's JWT goes in "Authorization: Bearer &lt;token&gt;". retryOnFail sends
        /// the request once more before a failure is reported.
        /// </summary>
        private HTTPRequest Request(HTTPMethods method, string path, bool auth, string body, Callback cb, Dictionary<string, object> pass, int timeoutSec, bool retryOnFail)
        {
            HTTPRequest request = new HTTPRequest(new Uri(baseUrl + path), method, delegate (HTTPRequest req, HTTPResponse resp) {
                JsonData data = null;
                bool isOK = resp != null && resp.IsSuccess;
                if (resp != null && !string.IsNullOrEmpty(resp.DataAsText))
                {
                    try
                    {
                        data = JsonMapper.ToObject(resp.DataAsText);
                    }
                    catch (Exception)
                    {
                        isOK = false;
                    }
                }
                if (!isOK && retryOnFail)
                {
                    Request(method, path, auth, body, cb, pass, timeoutSec, false);
                    return;
                }
                if (cb != null)
                {
                    cb(isOK, data, pass);
                }
            });
            request.Timeout = TimeSpan.FromSeconds(timeoutSec);
            request.SetHeader("Content-Type", "application/json");
            if (auth && !string.IsNullOrEmpty(UserDao.Instance.JWTToken))
            {
                request.SetHeader("Authorization", "Bearer " + UserDao.Instance.JWTToken);
            }
            if (!string.IsNullOrEmpty(body))
            {
                request.RawData = Encoding.UTF8.GetBytes(body);
            }
            return request.Send();
        }
    }
}
