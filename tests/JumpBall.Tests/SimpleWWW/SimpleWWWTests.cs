/*
 * Tests the simpleWWW helpers against LoopbackServer, so each test gets a fresh engine and server.
 * A Receiver component collects the callbacks that are bound by method name. Each test sends a
 * request, then advances the engine with Engine.RunUntil or RunFor until the reply, failure or
 * timer tick has arrived. It then checks both the named delegate and the C# events.
 */
using System.Collections;
using simpleWWW;
using UnityEngine;
using Xunit;

namespace JumpBall.Tests.SimpleWWW
{
    /// <summary>
    /// Callback target whose methods are bound by the name strings passed to setSuccessDelegate,
    /// setFailDelegate and setDelegate, so renaming one breaks the test that names it.
    /// </summary>
    public class Receiver : MonoBehaviour
    {
        public object Got; public string FailName, FailMessage; public int Ticks;
        public void OnText(string s) { Got = s; }
        public void OnJson(object o) { Got = o; }
        public void OnTexture(Texture2D t) { Got = t; }
        public void OnFail(string name, string message) { FailName = name; FailMessage = message; }
        public void OnTimer(Timer t) { Ticks++; }
    }

    /// <summary>
    /// xUnit does not run tests in the same collection in parallel; these tests share the static
    /// engine and the UNITY_DATA_PATH variable.
    /// </summary>
    [Collection("Engine")]
    public class SimpleWWWTests : LoopbackServer
    {
        readonly Receiver _rx;
        public SimpleWWWTests() { _rx = new GameObject("rx").AddComponent<Receiver>(); }

        [Theory]
        [InlineData(HttpConstans.eHttpReturnType.STRING, "text", "OnText")]
        [InlineData(HttpConstans.eHttpReturnType.JSON, "json", "OnJson")]
        [InlineData(HttpConstans.eHttpReturnType.TEXTURE, "png", "OnTexture")]
        public void NamedRequest_DeliversReplyToDelegateAndEvent(HttpConstans.eHttpReturnType type, string path, string method)
        {
            var app = new GameObject("HttpApp", typeof(SimpleHttpApp));
            var node = new GameObject("node");
            node.transform.SetParent(app.transform);
            if (type == HttpConstans.eHttpReturnType.TEXTURE) node.AddComponent<HttpTexture>();
            var http = node.AddComponent<SimpleHttp>();
            http.uniqueName = "svc"; http.retType = type;
            // Adding SimpleHttp leaves an HttpRequest on the same node, and its mainUrl is set to
            // the server path.
            node.GetComponent<HttpRequest>().mainUrl = Url + path;
            http.setSuccessDelegate(_rx, method);
            object evt = null;
            // All three events are hooked, so whichever one the return type raises sets evt;
            // Assert.Same then shows the delegate and the event got the same object.
            http.eStringHttp += s => evt = s; http.eJsonHttp += o => evt = o; http.eTextureHttp += t => evt = t;

            Assert.True(SimpleHttpApp.getHttp("svc").request());
            Assert.True(Engine.RunUntil(() => _rx.Got != null, 5));

            Assert.Same(_rx.Got, evt);
            if (type == HttpConstans.eHttpReturnType.STRING) Assert.Equal("hello", _rx.Got);
            if (type == HttpConstans.eHttpReturnType.JSON)
            {
                var h = Assert.IsType<Hashtable>(_rx.Got);
                // JSON numbers arrive as double, so 3 is compared as 3.0, and arrays arrive as
                // ArrayList.
                Assert.Equal("ball", h["name"]); Assert.Equal(3.0, h["n"]); Assert.Equal(true, ((ArrayList)h["tags"])[1]);
            }
            // The 4x2 size is read from the header bytes that /png serves.
            if (type == HttpConstans.eHttpReturnType.TEXTURE) Assert.Equal((4, 2), (((Texture2D)_rx.Got).width, ((Texture2D)_rx.Got).height));
        }

        [Fact]
        public void NamedRequest_HttpErrorReachesFailDelegateAndEvent()
        {
            var app = new GameObject("HttpApp", typeof(SimpleHttpApp));
            var http = new GameObject("node", typeof(SimpleHttp));
            http.transform.SetParent(app.transform);
            var svc = http.GetComponent<SimpleHttp>();
            svc.uniqueName = "svc"; http.GetComponent<HttpRequest>().mainUrl = Url + "missing";
            svc.setFailDelegate(_rx, "OnFail");
            string evt = null; svc.eFailSimpleHttp += (n, m) => evt = n + "|" + m;

            SimpleHttpApp.getHttp("svc").request();
            Engine.RunUntil(() => _rx.FailMessage != null, 5);

            // A 404 reaches the fail delegate as the service's uniqueName plus "[FAIL]" and the
            // status line.
            Assert.Equal(("svc", "[FAIL]404 Not Found"), (_rx.FailName, _rx.FailMessage));
            Assert.Equal("svc|[FAIL]404 Not Found", evt);
        }

        [Theory]
        [InlineData("png", true)]
        [InlineData("missing", false)]
        public void TextureForUserId(string path, bool ok)
        {
            var app = new GameObject("HttpApp", typeof(HttpApp));
            var svr = new GameObject("avatars", typeof(HttpSvrTexture)).GetComponent<HttpSvrTexture>();
            svr.transform.SetParent(app.transform);
            svr.initialize();
            svr.userId = "u7"; svr.textureUrl = Url + path;
            string result = null;
            svr.eTextureSuccess += (id, url, tex) => result = id + " " + url + " " + tex.width + "x" + tex.height;
            svr.eTextureFail += (id, url, err, msg) => result = id + " " + url + " " + err + " " + msg;

            Assert.True(svr.request());
            Engine.RunUntil(() => result != null, 5);

            Assert.Equal("u7 " + Url + path + (ok ? " 4x2" : " FAIL 404 Not Found"), result);
            // After either outcome, no child objects are left under the texture service.
            Assert.Equal(0, svr.transform.childCount);
        }

        /// <summary>
        /// Waits up to 5 seconds for the /echo text. It then checks that the request compares equal
        /// to null, which shows it is gone once it has answered.
        /// </summary>
        string Send(HttpRequest req)
        {
            string reply = null;
            req.eSuccess += o => reply = (string)o;
            Assert.True(req.request());
            Engine.RunUntil(() => reply != null, 5);
            Assert.True(req == null);
            return reply;
        }

        [Fact]
        public void Request_GetPutsParamsInQuery()
        {
            var req = HttpRequest.attachHttpObject<HttpRequest>(null, "req", true);
            req.mainUrl = Url; req.subUrl = "echo";
            // A repeated key keeps its first position but takes the last value: a=1 then a=3 gives
            // ?a=3&b=two.
            req.addParams("a", "1"); req.addParams("b", "two"); req.addParams("a", "3");
            Assert.StartsWith("GET /echo?a=3&b=two\n", Send(req));
        }

        [Fact]
        public void Request_PostSendsFormFieldsAndFile()
        {
            var req = HttpRequest.attachHttpObject<HttpRequest>(null, "req", true);
            req.mainUrl = Url + "echo"; req.method = HttpConstans.eMethod.POST;
            req.addParams("name", "ball");
            req.addFileStream("upload", "file-body");
            string reply = Send(req);
            Assert.StartsWith("POST /echo\nmultipart/form-data", reply);
            const string headers = "[^\r\n]*\r\n(?:[^\r\n]+\r\n)*\r\n";   // rest of the part's header lines, then a blank line
            // Each multipart part's value follows its header lines and a blank line, and ends with
            // CRLF.
            Assert.Matches("name=\"name\"" + headers + "ball\r\n", reply);
            Assert.Matches("name=\"upload\"; filename=" + headers + "file-body\r\n", reply);
        }

        [Theory]
        [InlineData("", HttpConstans.eHttpError.INVALID, "Check url and parameters!")]
        [InlineData("missing", HttpConstans.eHttpError.FAIL, "404 Not Found")]
        [InlineData("hang", HttpConstans.eHttpError.TIME_OUT, "[2sec]Response over time")]
        public void Request_FailuresReachEFail(string path, HttpConstans.eHttpError expected, string message)
        {
            // Changes the engine's TrackGrace for this test only; Dispose puts the saved value
            // back.
            Engine.TrackGrace = System.TimeSpan.FromSeconds(0.3);
            var req = HttpRequest.attachHttpObject<HttpRequest>(null, "req", true);
            // With an empty mainUrl, request() returns false but eFail still reports INVALID;
            // timeOut 2 gives the /hang case its "[2sec]" message.
            req.mainUrl = path == "" ? "" : Url + path; req.timeOut = 2f;
            HttpConstans.eHttpError? error = null; string got = null;
            req.eFail += (e, m) => { error = e; got = m; };

            Assert.Equal(path != "", req.request());
            Assert.True(Engine.RunUntil(() => error != null, 10));

            Assert.Equal((expected, message), (error.Value, got));
            // Time.time is the engine's clock, so the timeout must land between 2 and 2.2 seconds
            // of engine time.
            if (expected == HttpConstans.eHttpError.TIME_OUT) Assert.InRange(Time.time, 2f, 2.2f);
            Assert.True(req == null);
        }

        [Fact]
        public void Timer_FiresOnceAfterItsTime()
        {
            var timer = _rx.gameObject.AddComponent<Timer>();
            timer.delegator.setDelegate(_rx, "OnTimer");
            // A zero time is refused and starts nothing.
            Assert.False(timer.startTimer(0f));
            Assert.True(timer.startTimer(1f));
            Engine.RunFor(0.9f);
            Assert.Equal(0, _rx.Ticks);
            // After 0.9 s there is no tick; after 1.9 s in total there is exactly one.
            Engine.RunFor(1f);
            Assert.Equal(1, _rx.Ticks);
            // A restart with 0.5 s fires once more within 0.6 s, bringing the count to 2.
            Assert.True(timer.startTimer(0.5f));
            Engine.RunFor(0.6f);
            Assert.Equal(2, _rx.Ticks);
        }
    }
}
