// Stand-in for UnityHTTP (namespace SeldeVik.HTTP): Request and Response.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace SeldeVik.HTTP
{
    /// <summary>
    /// A real HTTP request (System.Net.Http). Send() starts it in the background; isDone turns true
    /// when it ends, with response set (any status) or exception set (no answer).
    /// </summary>
    public class Request
    {
        static readonly HttpClient s_client = new HttpClient();

        public string method;
        public Uri uri;
        public byte[] bytes;
        volatile bool m_done;

        public Request(string method, string uri) : this(method, uri, null) { }

        public Request(string method, string uri, byte[] bytes)
        {
            this.method = method;
            this.uri = new Uri(uri);
            this.bytes = bytes;
        }

        public bool isDone { get { return m_done; } }
        public Response response { get; private set; }
        public Exception exception { get; private set; }

        public void Send()
        {
            m_done = false;
            response = null;
            exception = null;
            Task.Run(Run);
        }

        async Task Run()
        {
            try
            {
                using (HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), uri))
                {
                    if (bytes != null) msg.Content = new ByteArrayContent(bytes);
                    using (HttpResponseMessage r = await s_client.SendAsync(msg).ConfigureAwait(false))
                    {
                        byte[] body = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        response = new Response((int)r.StatusCode, r.ReasonPhrase, body);
                    }
                }
            }
            catch (Exception e)
            {
                exception = e;
            }
            m_done = true;
        }
    }

    public class Response
    {
        public Response(int status, string message, byte[] bytes)
        {
            this.status = status;
            this.message = message;
            this.bytes = bytes;
        }

        public int status { get; private set; }
        public string message { get; private set; }
        public byte[] bytes { get; private set; }

        public string Text { get { return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes); } }
    }
}
