// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity 5.x API): real HTTP through HttpClient, the URL through Engine.Redirect, completion on the frame loop (Engine.Track).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public string url { get; set; }
        readonly string method;
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        /// <summary>As in Unity 5.x: a system (network or timeout) error; an HTTP error status is not one.</summary>
        public bool isError { get; private set; }

        UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };

        public AsyncOperation Send()
        {
            var op = new AsyncOperation();
            HttpRequestMessage req;
            try { req = new HttpRequestMessage(new HttpMethod(method), Engine.Redirect(new Uri(url))); }
            catch (Exception) { Finish(op, null, true); return op; }
            int seconds = timeout;
            var task = Task.Run(async () =>
            {
                using (var cts = seconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(seconds)) : new CancellationTokenSource())
                {
                    try
                    {
                        using (var resp = await s_Client.SendAsync(req, cts.Token).ConfigureAwait(false))
                            return await resp.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                    }
                    catch (Exception) { return null; }   // no connection, or timed out
                }
            });
            Engine.Track(task, () => Finish(op, task.Result, task.Result == null));
            return op;
        }

        void Finish(AsyncOperation op, byte[] data, bool failed)
        {
            isError = failed;
            if (data != null) downloadHandler?.Receive(data);
            isDone = true;
            op.isDone = true;
        }

        public void Dispose() { }
    }

    public class DownloadHandler
    {
        byte[] m_Data;
        internal virtual void Receive(byte[] data) => m_Data = data;
        internal byte[] data => m_Data;
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;

        /// <summary>The downloaded image, sized from its header; a reply that is no image gives an 8x8 placeholder.</summary>
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && data != null) { m_Texture = new Texture2D(8, 8); m_Texture.LoadImage(data); }
                return m_Texture;
            }
        }
    }
}
