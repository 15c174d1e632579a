/*
 * Runs HTTP calls on the asynchronous HttpWebRequest methods while Unity code waits on them. The
 * operation is an IEnumerator whose MoveNext stays true until Done, so a coroutine can yield it. A
 * subclass Begin builds m_httpRequest, sets Started and hands GetResponseCallback to the request.
 * That callback, on a pool thread, reads the body, stores it through OperationCompleteCallback,
 * updates GalvodorApiCache and finally sets Done. TimeoutCallback aborts requests that outlast
 * DefaultTimeout, and the finalizer records one statistic per operation.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Unity.IO.Compression;
using UnityEngine;

public abstract class GalvodorApiOperation : System.Collections.IEnumerator
{
    public static event Action OnOperationStart;

    public static event Action OnOperationComplete;

    public static event Action OnOperationFailed;

    public const int DefaultTimeout = 30000;

    public const bool UseProxy = false;

    public const string ProxyHost = "127.0.0.1:8888";

    public bool Done { get; protected set; }

    public bool Started { get; protected set; }

    public string Response { get; protected set; }

    public System.Net.HttpStatusCode StatusCode { get; protected set; }

    public bool Busy
    {
        get
        {
            return this.Started && !this.Done;
        }
    }

    public string URI
    {
        get
        {
            // LocalPath drops scheme, host and query, so two calls differing only in query string
            // report the same URI.
            return this.m_uri.LocalPath;
        }
    }

    protected GalvodorApiOperation(WebHeaderCollection headers, Uri uri)
    {
        this.m_startTime = Time.realtimeSinceStartup;
        // An end before the start marks the duration as not yet measured; MoveNext sets the real
        // end on the first poll after Done.
        this.m_endTime = this.m_startTime - 1f;
        // Accepted stands until a response or a cache hit sets the real code.
        this.StatusCode = HttpStatusCode.Accepted;
        this.Done = false;
        this.Response = null;
        this.m_headers = headers;
        this.m_uri = uri;
    }
    
    ~GalvodorApiOperation()
    {
        // Runs when the garbage collector finalizes the operation, so its statistic is recorded
        // then, not when the request ends.
        this.SendStats();
    }

    private void SendStats()
    {
        if (this.DisableStats)
        {
            return;
        }

        GalvodorApiStats.Statistic statistic = new GalvodorApiStats.Statistic();
        if (this.m_headers != null)
        {
            statistic.id = this.m_headers.Get("X-RequestId");
        }

        // No request object means none was sent, as with a download served from cache, so the
        // statistic gets GET and a duration of -1.
        if (this.m_httpRequest == null)
        {
            statistic.m = "GET";
            statistic.d = -1;
        }
        else
        {
            statistic.m = this.m_httpRequest.Method;
            statistic.d = (int)(this.Duration * 1000f);
        }

        statistic.u = this.m_uri.ToString();
        statistic.r = this.m_retryCount;
        statistic.t = GalvodorApiGeneral.GetServerTimestampNow();
        GalvodorApiStats.Add(statistic);
    }

    public float Duration
    {
        get
        {
            return this.m_endTime - this.m_startTime;
        }
    }

    protected void SetupHeaders(ref HttpWebRequest req)
    {
        if (this.m_headers != null)
        {
            for (int i = 0; i < this.m_headers.Count; i++)
            {
                string key = this.m_headers.GetKey(i);
                string[] values = this.m_headers.GetValues(i);

                foreach (string value in values)
                {
                    req.Headers.Add(key, value);
                }
            }
        }

        // Asking for gzip is matched by GetResponseCallback, which decompresses when
        // Content-Encoding says gzip.
        req.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip");
        req.UserAgent = string.Format("galvodor/{0} ({1})", BootstrapScript.VersionNumberString, GalvodorApiAdapter.SKU);
    }

    protected static void TimeoutCallback(object state, bool timedOut)
    {
        // timedOut is true only when the wait handle stayed unsignaled for the whole timeout;
        // aborting makes the pending EndGetResponse throw a WebException, which reaches the error
        // path of GetResponseCallback.
        if (timedOut)
        {
            GalvodorApiOperation operation = (GalvodorApiOperation)state;
            HttpWebRequest request = operation.m_httpRequest;

            if (request != null)
            {
                request.Abort();
            }
        }
    }

    protected static void GetResponseCallback(IAsyncResult asynchronousResult)
    {
        GalvodorApiOperation operation = (GalvodorApiOperation)asynchronousResult.AsyncState;
        HttpWebRequest request = operation.m_httpRequest;
        HttpWebResponse response = null;

        try
        {
            response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
            Stream responseStream = response.GetResponseStream();
            Stream stream = responseStream;
            string encoding = response.GetResponseHeader("Content-Encoding");
            if (encoding != null && encoding.Equals("gzip"))
            {
                stream = new GZipStream(responseStream, CompressionMode.Decompress, true);
            }

            StreamReader streamReader = new StreamReader(stream);
            string result = streamReader.ReadToEnd();

            responseStream.Close();
            streamReader.Close();

            operation.OperationCompleteCallback(result, response, null);
            // Only successful GETs are cached, keyed by absolute URI with the server's
            // Cache-Control header; any other method clears the whole cache so later GETs fetch
            // fresh data.
            if (request.Method == "GET")
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    GalvodorApiCache.Cache(operation.m_uri.AbsoluteUri, result, response.GetResponseHeader("Cache-Control"));
                }
            }
            else
            {
                GalvodorApiCache.Clear();
            }

            response.Close();
        }
        catch (WebException ex)
        {
            operation.OperationCompleteCallback(null, null, ex);
        }
        catch (Exception ex)
        {
            operation.OperationCompleteCallback(null, null, new WebException(ex.Message, ex));
        }
        finally
        {
            if (response != null)
            {
                response.Close();
            }

            // Done is set last, after Response and StatusCode, so a coroutine that sees MoveNext
            // return false can read the result.
            operation.Done = true;
            operation.Started = false;
        }
    }

    protected void OperationCompleteCallback(string result, HttpWebResponse response, WebException error)
    {
        if (error == null)
        {
            // A cache hit passes no response, so the caller sets StatusCode itself.
            this.Response = result;
            if (response != null)
            {
                this.StatusCode = response.StatusCode;
            }

            if (GalvodorApiOperation.OnOperationComplete != null)
            {
                GalvodorApiOperation.OnOperationComplete();
            }
        }
        else
        {
            WebException ex = error;
            // A server error reply, such as a 400, still carries a response; only failures without
            // one, such as timeouts or lost connections, raise OnOperationFailed.
            if (ex != null && ex.Response != null)
            {
                // Try and pull actual http status code from exception, for example a 400 response
                HttpWebResponse response2 = ex.Response as HttpWebResponse;
                if (response2 != null)
                {
                    this.StatusCode = response2.StatusCode;
                }

                Stream responseStream = ex.Response.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream);
                streamReader.Close();
                ex.Response.Close();
            }
            else
            {
                if (GalvodorApiOperation.OnOperationFailed != null)
                {
                    GalvodorApiOperation.OnOperationFailed();
                }
            }
        }
    }

    protected virtual void Begin()
    {
        // Subclasses set Started to true once their request exists, which is what makes Busy true.
        this.Started = false;
        if (GalvodorApiOperation.OnOperationStart != null)
        {
            GalvodorApiOperation.OnOperationStart();
        }
    }

    public void Retry()
    {
        Log("Retry");
        this.m_retryCount++;
        // A retry restarts only a finished operation; while one is in flight it just counts the
        // attempt.
        if (this.Done)
        {
            this.StatusCode = HttpStatusCode.Accepted;
            this.Done = false;
            this.m_httpRequest = null;
            this.Begin();
        }
    }
    
    public T DeserializeResponse<T>()
    {
        return JsonUtility.FromJson<T>(this.Response);
    }

    public object Current
    {
        get
        {
            return null;
        }
    }

    public bool MoveNext()
    {
        if (this.Done && this.m_endTime < this.m_startTime)
        {
            this.CalculateDuration();
        }

        // Returning true with a null Current makes a Unity coroutine poll again on the next frame.
        return !this.Done;
    }

    public void Reset()
    {
    }

    protected void Log(string text)
    {
    }

    protected void CalculateDuration()
    {
        this.m_endTime = Time.realtimeSinceStartup;
    }

    private WebHeaderCollection m_headers;
    protected Uri m_uri;
    protected HttpWebRequest m_httpRequest;
    public bool DisableStats;
    private float m_startTime;
    private float m_endTime;
    private int m_retryCount;
    protected System.Timers.Timer timer;
}
