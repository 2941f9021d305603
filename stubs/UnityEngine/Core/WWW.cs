// Stand-in for Unity's legacy WWW and WWWForm: real HTTP through HttpClient, URLs passed through Engine.Redirect, replies delivered by Engine.Track.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    using Task = System.Threading.Tasks.Task;
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        byte[] m_Bytes;
        Texture2D m_Texture;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            HttpRequestMessage req;
            try
            {
                req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Engine.Redirect(new Uri(url)));
            }
            catch (Exception e) { error = e.Message; isDone = true; return; }
            if (postData != null)
            {
                req.Content = new ByteArrayContent(postData);
                string ct;
                req.Content.Headers.TryAddWithoutValidation("Content-Type", headers != null && headers.TryGetValue("Content-Type", out ct) ? ct : "application/x-www-form-urlencoded");
            }
            if (headers != null)
                foreach (var h in headers) if (h.Key != "Content-Type") req.Headers.TryAddWithoutValidation(h.Key, h.Value);
            var task = Send(req);
            Engine.Track(task, () =>
            {
                var r = task.Result;
                m_Bytes = r.Item1; error = r.Item2;
                isDone = true;
            });
        }

        static async Task<Tuple<byte[], string>> Send(HttpRequestMessage req)
        {
            try
            {
                using (var resp = await s_Client.SendAsync(req).ConfigureAwait(false))
                {
                    var body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    string err = resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    return Tuple.Create(body, err);
                }
            }
            catch (Exception e) { return Tuple.Create(new byte[0], (e.InnerException ?? e).Message); }
        }

        public string url { get; private set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get { return isDone ? m_Bytes ?? new byte[0] : new byte[0]; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(bytes) : ""; } }
        /// <summary>The downloaded image (sized from its header); not an image: an 8x8 placeholder, as Unity gives.</summary>
        public Texture2D texture
        {
            get
            {
                if (!isDone) return null;
                if (m_Texture == null) { m_Texture = new Texture2D(8, 8); m_Texture.LoadImage(bytes); }
                return m_Texture;
            }
        }
        public override bool keepWaiting { get { return !isDone; } }
        /// <summary>
        /// Does nothing here, so a running request still completes and fills in the object; Unity's
        /// Dispose stops an unfinished download.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return s == null ? null : WebUtility.UrlEncode(s); }
    }

    public class WWWForm
    {
        readonly List<Tuple<string, byte[], string, string>> m_Fields = new List<Tuple<string, byte[], string, string>>();
        readonly string m_Boundary = "standin" + Guid.NewGuid().ToString("N").Substring(0, 24);
        bool m_Multipart;

        public void AddField(string fieldName, string value) { m_Fields.Add(Tuple.Create(fieldName, Encoding.UTF8.GetBytes(value ?? ""), (string)null, (string)null)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            m_Fields.Add(Tuple.Create(fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" } };
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                Action<string> w = s => { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
                if (!m_Multipart)
                {
                    w(string.Join("&", m_Fields.Select(f => WebUtility.UrlEncode(f.Item1) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.Item2)))));
                    return ms.ToArray();
                }
                foreach (var f in m_Fields)
                {
                    w("--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"");
                    if (f.Item3 != null) w("; filename=\"" + f.Item3 + "\"\r\nContent-Type: " + f.Item4);
                    else w("\r\nContent-Type: text/plain; charset=\"utf-8\"");
                    w("\r\n\r\n"); ms.Write(f.Item2, 0, f.Item2.Length); w("\r\n");
                }
                w("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
