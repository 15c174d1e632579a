// Stand-in for UnityEngine (engine core): WWW (on top of UnityWebRequest) and WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_request;

        public WWW(string url) : this(UnityWebRequest.Get(url), null) { }
        public WWW(string url, WWWForm form) : this(UnityWebRequest.Post(url, form), form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
            : this(postData == null ? UnityWebRequest.Get(url)
                   : new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" }), headers) { }

        WWW(UnityWebRequest request, Dictionary<string, string> headers)
        {
            m_request = request;
            if (headers != null) foreach (var kv in headers) request.SetRequestHeader(kv.Key, kv.Value);
            request.SendWebRequest();
        }

        public override bool keepWaiting => !isDone;
        public bool isDone => m_request.isDone;
        public string url => m_request.url;
        /// <summary>
        /// progress and uploadProgress only jump from 0 to 1 on completion here, unlike Unity,
        /// which reports fractional progress while the transfer runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;
        public int bytesDownloaded => (int)m_request.downloadedBytes;
        public string error => isDone && m_request.result != UnityWebRequest.Result.Success ? m_request.error : null;
        public byte[] bytes => isDone ? m_request.downloadHandler?.data ?? new byte[0] : new byte[0];
        public string text => isDone ? m_request.downloadHandler?.text ?? "" : "";
        public Dictionary<string, string> responseHeaders => m_request.GetResponseHeaders() ?? new Dictionary<string, string>();
        public Texture2D texture { get { var t = new Texture2D(2, 2); LoadImageIntoTexture(t); return t; } }
        public Texture2D textureNonReadable => texture;
        /// <summary>
        /// The bundle comes from AssetBundle.Named with the URL's file name (query stripped), not
        /// from the downloaded bytes as in Unity.
        /// </summary>
        public AssetBundle assetBundle => isDone ? AssetBundle.Named(Path.GetFileName(url.Split('?')[0])) : null;
        public void LoadImageIntoTexture(Texture2D texture) { if (bytes.Length > 0) texture.LoadImage(bytes); }
        public void Dispose() => m_request.Dispose();

        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        /// <summary>
        /// The Encoding argument is ignored and WebUtility's UTF-8 escaping is always used, unlike
        /// Unity, which escapes with the given encoding.
        /// </summary>
        public static string EscapeURL(string s, Encoding e) => s == null ? null : WebUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => s == null ? null : WebUtility.UrlDecode(s);
        public static string UnEscapeURL(string s, Encoding e) => UnEscapeURL(s);
        /// <summary>
        /// Version, hash and CRC arguments are ignored and every call starts a fresh download with
        /// no caching, unlike Unity, which caches the bundle and checks the version or CRC.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) => new WWW(url);
    }

    public class WWWForm
    {
        readonly List<(string name, byte[] data, string file, string mime)> m_fields = new List<(string, byte[], string, string)>();
        readonly string m_boundary = Guid.NewGuid().ToString("N");
        bool m_multipart;

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => m_fields.Add((fieldName, e.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_multipart = true;
            m_fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = m_multipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void Put(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                if (!m_multipart)
                {
                    for (int i = 0; i < m_fields.Count; i++)
                        Put((i > 0 ? "&" : "") + WWW.EscapeURL(m_fields[i].name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(m_fields[i].data)));
                    return ms.ToArray();
                }
                foreach (var f in m_fields)
                {
                    Put("--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    Put(f.file != null ? "; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n" : "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    Put("\r\n");
                }
                Put("--" + m_boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
