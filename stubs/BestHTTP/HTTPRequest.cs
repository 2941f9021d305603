// Stand-in for BestHTTP (HTTPRequest/HTTPResponse): real HTTP on HttpClient; the URL goes through Engine.Redirect and the callback runs on the frame loop's thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post, Put }

    public enum HTTPRequestStates { Initial, Processing, Finished, Error, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    /// <summary>One request. Yielding it from a coroutine waits until it has ended (finished, failed or timed out).</summary>
    public class HTTPRequest : IEnumerator
    {
        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public byte[] RawData { get; set; }
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods method) : this(uri, method, null) { }
        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            Uri = uri; MethodType = method; Callback = callback;
        }

        public void AddHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); }

        public void SetHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            AddHeader(name, value);
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            HTTPResponse response = null;
            HTTPRequestStates end = HTTPRequestStates.Error;
            Exception error = null;
            var target = Engine.Redirect(Uri);
            var method = MethodType == HTTPMethods.Post ? HttpMethod.Post : MethodType == HTTPMethods.Put ? HttpMethod.Put : HttpMethod.Get;
            var body = RawData;
            var hdrs = headers.ToArray();
            var connectTimeout = ConnectTimeout;
            var timeout = Timeout;
            var work = System.Threading.Tasks.Task.Run(async () =>
            {
                // The Timeout clock starts before the connection is made, so here it bounds
                // connecting as well as sending and reading the body; in BestHTTP, Timeout counts
                // only from an established connection, and ConnectTimeout alone covers connecting.
                using (var cts = new CancellationTokenSource(timeout))
                using (var client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = connectTimeout }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan })
                using (var msg = new HttpRequestMessage(method, target))
                {
                    try
                    {
                        if (body != null) msg.Content = new ByteArrayContent(body);
                        // HttpClient refuses some names as request headers, such as Content-Type.
                        // Those go to the content headers and are dropped when RawData is null, so
                        // they are never sent without a body, while BestHTTP writes such headers
                        // as given.
                        foreach (var h in hdrs)
                            if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                                msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        using (var reply = await client.SendAsync(msg, cts.Token))
                        {
                            var data = await reply.Content.ReadAsByteArrayAsync(cts.Token);
                            response = new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase, data);
                            end = HTTPRequestStates.Finished;
                        }
                    }
                    catch (Exception e)
                    {
                        error = e;
                        end = cts.IsCancellationRequested ? HTTPRequestStates.TimedOut
                            : e is OperationCanceledException || e.InnerException is TimeoutException ? HTTPRequestStates.ConnectionTimedOut
                            : HTTPRequestStates.Error;
                    }
                }
            });
            Engine.Track(work, () =>
            {
                Response = response; Exception = error; State = end;
                if (Callback == null) return;
                try { Callback(this, Response); }
                catch (Exception e) { Debug.LogError("BestHTTP: exception in the request's callback: " + e); }
            });
            return this;
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => State == HTTPRequestStates.Initial || State == HTTPRequestStates.Processing;
        void IEnumerator.Reset() { }
    }

    public class HTTPResponse
    {
        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public byte[] Data { get; private set; }
        public bool IsSuccess => (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304;
        public string DataAsText => Data == null ? null : Encoding.UTF8.GetString(Data);

        internal HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode; Message = message; Data = data;
        }
    }
}
