// Stand-in for the Unity engine's UnityWebRequest/WWW/WWWForm (stubs/UnityEngine): real HTTP; UNITY_WEB_HOST sends every request to that host, keeping path and query.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes;
        public byte[] data => bytes;
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public UnityWebRequest webRequest { get; internal set; }
        /// <summary>
        /// Poll waits on the send task, so it blocks the calling thread until the HTTP exchange
        /// ends; Unity's request never blocks the main thread this way.
        /// </summary>
        internal override bool Poll()
        {
            task.Wait();
            Complete();
            return true;
        }
    }

    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        byte[] body;

        public UnityWebRequest(string url) : this(url, "GET") { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandler(), body = formData.data };
            r.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return r;
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>
        /// Sending the same request twice starts a second exchange here without complaint, whereas
        /// Unity throws once a request has already been sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            op.task = Task.Run(() => Send(url, method, headers, body, timeout)).ContinueWith(t => Finish(t.Result));
            AsyncOperation.pending.Add(op);
            return op;
        }

        void Finish(Http.Response r)
        {
            responseCode = r.code;
            if (downloadHandler != null) downloadHandler.bytes = r.body;
            error = r.error;
            result = r.code == 0 ? Result.ConnectionError : r.code >= 400 ? Result.ProtocolError : Result.Success;
            isDone = true;
        }

        static Http.Response Send(string url, string method, Dictionary<string, string> headers, byte[] body, int timeout) =>
            Http.Send(url, method, headers, body, timeout);
    }
}

namespace UnityEngine
{
    internal static class Http
    {
        internal struct Response
        {
            internal long code;
            internal byte[] body;
            internal string error;
        }

        internal static string Target(string url)
        {
            var host = Environment.GetEnvironmentVariable("UNITY_WEB_HOST");
            if (string.IsNullOrEmpty(host) || !Uri.TryCreate(url, UriKind.Absolute, out var u)) return url;
            return host.TrimEnd('/') + u.PathAndQuery;
        }

        internal static Response Send(string url, string method, Dictionary<string, string> headers, byte[] body, int timeoutSeconds)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(Target(url));
                req.Method = method;
                // A timeout of zero or less becomes 30 seconds here, while in Unity a timeout of
                // zero means the request never times out.
                req.Timeout = timeoutSeconds > 0 ? timeoutSeconds * 1000 : 30000;
                foreach (var h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = h.Value;
                    else if (h.Key.Equals("Cookie", StringComparison.OrdinalIgnoreCase)) req.Headers[HttpRequestHeader.Cookie] = h.Value;
                    else req.Headers[h.Key] = h.Value;
                }
                if (body != null)
                    using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
                try
                {
                    using (var resp = (HttpWebResponse)req.GetResponse()) return Read(resp, null);
                }
                catch (WebException e) when (e.Response is HttpWebResponse resp)
                {
                    using (resp) return Read(resp, $"HTTP/1.1 {(int)resp.StatusCode} {resp.StatusDescription}");
                }
            }
            catch (Exception e)
            {
                return new Response { error = e is WebException w && w.Status == WebExceptionStatus.Timeout ? "Request timeout" : "Cannot connect to destination host" };
            }
        }

        static Response Read(HttpWebResponse resp, string error)
        {
            using (var ms = new MemoryStream())
            {
                resp.GetResponseStream()?.CopyTo(ms);
                return new Response { code = (int)resp.StatusCode, body = ms.ToArray(), error = error };
            }
        }
    }

    public class WWWForm
    {
        readonly StringBuilder fields = new StringBuilder();
        public void AddField(string fieldName, string value)
        {
            if (fields.Length > 0) fields.Append('&');
            fields.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(fields.ToString());
    }

    public class WWW : CustomYieldInstruction
    {
        readonly Task<Http.Response> task;
        Texture2D textureValue;

        public WWW(string url) : this(url, null, new Dictionary<string, string>()) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            task = Task.Run(() => Http.Send(url, postData == null ? "GET" : "POST", headers, postData, 0));
        }

        /// <summary>
        /// Each check waits up to 30 seconds on the task and blocks the caller, where Unity's WWW
        /// only reports whether the download has finished.
        /// </summary>
        public override bool keepWaiting => !task.Wait(30000);
        public bool isDone => task.IsCompleted;
        public string error => task.Result.error ?? (task.Result.code == 0 ? "Cannot connect to destination host" : null);
        public byte[] bytes => task.Result.body ?? new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public Texture2D texture
        {
            get
            {
                if (textureValue == null)
                {
                    textureValue = new Texture2D(2, 2);
                    textureValue.LoadImage(bytes);
                }
                return textureValue;
            }
        }
    }
}
