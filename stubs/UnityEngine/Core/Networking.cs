// Stand-in for UnityEngine.Networking: UnityWebRequest with its download and upload handlers, real HTTP through
// System.Net.Http (file:// URLs read the file); the request completes on a worker thread and the frame loop raises
// the operation's `completed` event.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT",
            kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient s_client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> m_requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource m_cts = new CancellationTokenSource();
        UnityWebRequestAsyncOperation m_op;
        bool m_aborted;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public UnityWebRequest(Uri uri) : this(uri.AbsoluteUri) { }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        /// <summary>
        /// Stored but never read when sending, so redirects follow HttpClient's own handling rather
        /// than this limit as in Unity.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone => m_op != null && m_op.isDone;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public bool isError => result == Result.ConnectionError;
        public bool isModifiable => m_op == null;
        /// <summary>
        /// Stays at 0 until the request finishes and then jumps to 1, whereas Unity reports partial
        /// progress as bytes move; uploadProgress below does the same.
        /// </summary>
        public float downloadProgress => isDone ? 1f : m_op == null ? -1f : 0f;
        public float uploadProgress => isDone ? 1f : m_op == null ? -1f : 0f;
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Post(string uri, string postData)
        {
            // The body is the string's raw UTF-8 bytes, while Unity URL-encodes postData before
            // sending, so text with spaces or & goes out differently here.
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
            r.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return r;
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            r.uploadHandler.contentType = formData.headers["Content-Type"];
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }
        public static UnityWebRequest GetAssetBundle(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, 0), null);
        /// <summary>
        /// These overloads drop crc, version and hash, so Unity's CRC check and version caching
        /// never happen here.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) => GetAssetBundle(uri);
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) => GetAssetBundle(uri);
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc) => GetAssetBundle(uri);
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerTexture(), null);

        public static string EscapeURL(string s) => WWW.EscapeURL(s);
        public static string UnEscapeURL(string s) => WWW.UnEscapeURL(s);

        public void SetRequestHeader(string name, string value) => m_requestHeaders[name] = value;
        public string GetRequestHeader(string name) => m_requestHeaders.TryGetValue(name, out string v) ? v : null;
        public string GetResponseHeader(string name) { lock (m_responseHeaders) return m_responseHeaders.TryGetValue(name, out string v) ? v : null; }
        public Dictionary<string, string> GetResponseHeaders() { lock (m_responseHeaders) return isDone ? new Dictionary<string, string>(m_responseHeaders) : null; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            m_op = new UnityWebRequestAsyncOperation(this);
            result = Result.InProgress;
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri target))
            {
                Fail("<url> malformed");
                return m_op;
            }
            if (timeout > 0) m_cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(() => Run(target));
            return m_op;
        }
        public AsyncOperation Send() => SendWebRequest();

        public void Abort()
        {
            if (m_op == null || isDone) return;
            m_aborted = true;
            m_cts.Cancel();
        }

        public void Dispose()
        {
            Abort();
            // Only the download handler is disposed: disposeUploadHandlerOnDispose is never read,
            // though Unity also disposes the upload handler when it is set.
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
        }

        void Fail(string message)
        {
            error = message;
            result = Result.ConnectionError;
            m_op.Complete();
        }

        async Task Run(Uri target)
        {
            try
            {
                byte[] body;
                if (target.IsFile)
                {
                    body = await File.ReadAllBytesAsync(target.LocalPath, m_cts.Token);
                    responseCode = 200;
                }
                else
                {
                    using var req = new HttpRequestMessage(new HttpMethod(method), target);
                    byte[] upload = uploadHandler?.data;
                    if (upload != null)
                    {
                        req.Content = new ByteArrayContent(upload);
                        uploadedBytes = (ulong)upload.Length;
                        string ct = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
                        if (ct != null) req.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                    }
                    foreach (var kv in m_requestHeaders)
                        if (!kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && !req.Headers.TryAddWithoutValidation(kv.Key, kv.Value))
                            req.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    using HttpResponseMessage resp = await s_client.SendAsync(req, m_cts.Token);
                    responseCode = (long)resp.StatusCode;
                    lock (m_responseHeaders)
                    {
                        foreach (var h in resp.Headers) m_responseHeaders[h.Key] = string.Join(", ", h.Value);
                        foreach (var h in resp.Content.Headers) m_responseHeaders[h.Key] = string.Join(", ", h.Value);
                    }
                    body = await resp.Content.ReadAsByteArrayAsync(m_cts.Token);
                    if (responseCode >= 400) { error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase; result = Result.ProtocolError; }
                }
                downloadedBytes = (ulong)body.Length;
                downloadHandler?.Receive(body);
                if (result == Result.InProgress) result = Result.Success;
                m_op.Complete();
            }
            catch (OperationCanceledException) { Fail(m_aborted ? "Request aborted" : "Request timeout"); }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UnauthorizedAccessException)
            {
                Fail(target.IsFile ? "Cannot open file: " + e.Message : "Cannot connect to destination host");
            }
            catch (Exception e) { Fail(e.Message); }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(false) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] m_data;
        public bool isDone { get; private set; }
        public byte[] data => GetData();
        public string text => GetText();
        protected virtual byte[] GetData() => m_data;
        protected virtual string GetText() { byte[] d = GetData(); return d == null ? null : Encoding.UTF8.GetString(d); }
        internal virtual void Receive(byte[] body) { m_data = body; isDone = true; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_texture;
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable flag is ignored; in Unity it decides whether scripts can read the texture's
        /// pixels.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture
        {
            get
            {
                if (m_texture == null && data != null) { m_texture = new Texture2D(2, 2); m_texture.LoadImage(data); }
                return m_texture;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string m_name;
        AssetBundle m_bundle;
        /// <summary>
        /// Keeps only the file name with any query cut off, so a URL ending in /bundles/ui?v=3
        /// gives ui; assetBundle later looks the bundle up by that name instead of loading the
        /// downloaded bytes as Unity does.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { m_name = Path.GetFileName(url.Split('?')[0]); }
        public DownloadHandlerAssetBundle(string url, uint version, uint crc) : this(url, crc) { }
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) : this(url, crc) { }
        public AssetBundle assetBundle => isDone ? m_bundle ?? (m_bundle = AssetBundle.Named(m_name)) : null;
        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_path;
        public DownloadHandlerFile(string path) { m_path = path; }
        /// <summary>
        /// append is ignored, so Receive always overwrites the file, while Unity appends to an
        /// existing file when it is true.
        /// </summary>
        public DownloadHandlerFile(string path, bool append) { m_path = path; }
        public bool removeFileOnAbort { get; set; }
        protected override byte[] GetData() => null;
        internal override void Receive(byte[] body)
        {
            string dir = Path.GetDirectoryName(m_path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(m_path, body);
            base.Receive(body);
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// Always 1, whereas Unity reports how much of the body has been sent.
        /// </summary>
        public float progress => 1f;
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
