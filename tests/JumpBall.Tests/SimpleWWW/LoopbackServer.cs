/*
 * Runs a local HTTP server for each test class instance. The constructor points UNITY_DATA_PATH at
 * a new temp folder, resets the engine, picks a free loopback port and starts a listener. Its
 * accept loop hands each request to Answer on its own task, and Answer picks the reply by path.
 * Dispose cancels any /hang replies through the shared token, closes the listener, resets the
 * engine, restores TrackGrace and deletes the folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace JumpBall.Tests.SimpleWWW
{
    /// <summary>A fresh engine (temp UNITY_DATA_PATH) and an HttpListener on 127.0.0.1 with a few paths:
    /// /text, /json, /png (4x2 header), /echo (method, url, content type and body back), /hang (never answers); else 404.</summary>
    public abstract class LoopbackServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly CancellationTokenSource _stop = new CancellationTokenSource();
        readonly string _data = Path.Combine(Path.GetTempPath(), "sww-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved here so Dispose can undo tests that change Engine.TrackGrace.
        /// </summary>
        readonly TimeSpan _grace = Engine.TrackGrace;
        protected readonly string Url;

        public static readonly byte[] Png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 4, 0, 0, 0, 2, 8, 6, 0, 0, 0 };

        protected LoopbackServer()
        {
            // Set before Engine.Reset so the reset engine picks up this instance's own data
            // folder.
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", _data);
            Engine.Reset();
            // Binding port 0 makes the OS choose a free port; the probe is stopped so HttpListener
            // can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start(); int port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            System.Threading.Tasks.Task.Run(Serve);
        }

        async System.Threading.Tasks.Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                // Each request gets its own task, so a /hang request does not hold up later ones.
                _ = System.Threading.Tasks.Task.Run(() => Answer(ctx));
            }
        }

        async System.Threading.Tasks.Task Answer(HttpListenerContext ctx)
        {
            var req = ctx.Request; var res = ctx.Response;
            byte[] body;
            switch (req.Url.AbsolutePath)
            {
                case "/text": body = Encoding.UTF8.GetBytes("hello"); break;
                case "/json": body = Encoding.UTF8.GetBytes("{\"name\":\"ball\",\"n\":3,\"tags\":[\"a\",true]}"); break;
                case "/png": body = Png; break;
                case "/echo":
                    string sent = new StreamReader(req.InputStream).ReadToEnd();
                    body = Encoding.UTF8.GetBytes(req.HttpMethod + " " + req.RawUrl + "\n" + req.ContentType + "\n" + sent);
                    break;
                case "/hang":
                    // Returns without writing or closing the response, so the client gets no
                    // answer; Dispose's cancel ends the wait.
                    try { await System.Threading.Tasks.Task.Delay(Timeout.Infinite, _stop.Token); } catch { }
                    return;
                default: res.StatusCode = 404; body = Encoding.UTF8.GetBytes("no"); break;
            }
            // Exceptions here are ignored, since the client may already have stopped waiting.
            try { res.OutputStream.Write(body, 0, body.Length); res.Close(); } catch { }
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener.Close();
            Engine.Reset();
            Engine.TrackGrace = _grace;
            try { Directory.Delete(_data, true); } catch { }
        }
    }
}
