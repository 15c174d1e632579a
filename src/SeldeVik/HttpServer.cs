using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using SeldeVik.MiniJSON;

namespace SeldeVik
{
	/// <summary>
	/// Start must run once before Stop or Dispose, because the listener is created only in Start
	/// and each Thread object can be started only once.
	/// </summary>
	internal class HttpServer: IDisposable
	{
        private HttpListener _listener;
        private Thread _listenerThread;
        private Thread[] _workers;
        /// <summary>
        /// _stop is set by Stop and never reset. _ready is manual-reset, so while it stays
        /// signalled every idle worker wakes, not just one.
        /// </summary>
        private ManualResetEvent _stop, _ready;
        /// <summary>
        /// Holds contexts that have been accepted but not yet handled. Every access goes through
        /// lock(_queue), which also orders _ready.Set against _ready.Reset.
        /// </summary>
        private Queue<HttpListenerContext> _queue;
        public event Action<HttpListenerContext> ProcessRequest;

        public HttpServer(int maxThreads)
        {
            // maxThreads is the number of workers. With zero, contexts are still queued but
            // nothing ever takes them.
            _workers = new Thread[maxThreads];
            _queue = new Queue<HttpListenerContext>();
            _stop = new ManualResetEvent(false);
            _ready = new ManualResetEvent(false);     
            _listenerThread = new Thread(HandleRequests);
        }

        public void Start(int port)
        {
            Logger.debug ("HttpServer.Start, port "+port);
            _listener = new HttpListener ();
            // Only requests addressed to these two loopback host names on this port are matched by
            // the listener.
            _listener.Prefixes.Add( string.Format("http://localhost:{0}/",port) );
            _listener.Prefixes.Add( string.Format("http://127.0.0.1:{0}/",port) );
            // The listener is started before the accepting thread, since HandleRequests loops only
            // while IsListening is true.
            _listener.Start ();
            _listenerThread.Start();
            for (int i = 0; i < _workers.Length; i++)
            {
                _workers[i] = new Thread( Worker );
                _workers[i].Start();
            }
            Logger.debug ("HttpServer.Start started");
        }

        public void Dispose(){
            Stop ();
        }

        public void Stop()
        {
            Logger.debug ("HttpServer.Stop");
            // _stop is set before the listener stops, so the waits in HandleRequests and in Worker
            // see it as soon as they return. Workers still drain the queue first, because they
            // give _ready priority.
            _stop.Set();
            _listener.Stop();
            _listener.Close ();
            // The caller blocks here until the accept loop and every worker have exited.
            _listenerThread.Join();
            foreach (Thread worker in _workers)
                worker.Join();
            Logger.debug ("HttpServer.Stop stopped");
        }

        private void HandleRequests()
        {
            Logger.debug ("HttpServer.HandleRequests: begin");
            while (_listener.IsListening)
            {
                // Only one accept is outstanding at a time: the next BeginGetContext is issued
                // only after this one has completed.
                var context = _listener.BeginGetContext(ContextReady, null);

                // WaitAny returns the lowest index among signalled handles, so 0 means Stop was
                // called, even if a request completed at the same moment. Any other result loops
                // back to accept again.
                if (0 == WaitHandle.WaitAny(new[] { _stop, context.AsyncWaitHandle }))
                    return;
            }
            Logger.debug ("HttpServer.HandleRequests: end");
        }

        private void ContextReady(IAsyncResult ar)
        {
            Logger.debug("HttpServer.ContextReady");
            try
            {
                Logger.debug("HttpServer.ContextReady - before lock");
                // EndGetContext, Enqueue and Set all happen under the same lock the workers use.
                // This keeps a worker from resetting _ready between a context arriving and its
                // signal.
                lock (_queue) {
                    Logger.debug("HttpServer.ContextReady - inside lock");
                    var context = _listener.EndGetContext (ar);
                    Logger.debug ("HttpServer.ContextReady - got context");
                    _queue.Enqueue (context);
                    _ready.Set ();
                }
            }
            catch {    
            }
        }

        private void Worker()
        {
            // _ready comes first, so when both handles are set WaitAny returns 0 and the worker
            // keeps draining. The worker leaves only after it finds the queue empty and resets
            // _ready while _stop is set.
            var wait = new[] { _ready, _stop };
            while (0 == WaitHandle.WaitAny(wait))
            {
                HttpListenerContext context;
                    lock (_queue)
                    {
                        if (_queue.Count > 0)
                    context = 
                        _queue.Dequeue();
                        else
                        {
                        // Say two workers wake for one context: the first dequeues it, and the
                        // second finds Count 0, resets _ready and blocks again on the next
                        // WaitAny.
                        _ready.Reset();
                            continue;
                        }

                    }
                Logger.debug("HttpServer.ContextReady - received from queue");

                // A failure in Process is logged, and the worker goes on waiting for the next
                // context.
                try {
                    Process (context); 
                } catch( Exception e){
                    Logger.debug (e, Logger.Priority.INFO);
                }
            }
        }
            
       
            /// <summary>
            /// Logs the whole request, refuses pages that are not on loopback, then answers
            /// according to the HTTP method.
            /// </summary>
            private void Process(HttpListenerContext context)
            {
            string logString =  "LocalServer.Process: URL " + context.Request.Url + "\n";
            logString += "LocalServer.Process: Method " + context.Request.HttpMethod + "\n";
            foreach( string rh in context.Request.Headers.AllKeys)
            {
                logString += "LocalServer.Process " + rh + " -> " + context.Request.Headers.Get(rh) + "\n";
            }
            Logger.debug(logString, SeldeVik.Logger.Priority.INFO);

            string origin = context.Request.Headers.Get ("Origin");
            if (LocalServer.refuseForeignPage (context, origin)) {
                return;
            }
            // This value is echoed back so that a caller which lists custom headers in a preflight
            // may then send them.
            var responseHeaders = context.Request.Headers.Get ("Access-Control-Request-Headers");
            // A preflight gets an empty 200 that allows GET, POST and OPTIONS, plus the caller's
            // Origin when one is present.
            if (context.Request.HttpMethod == "OPTIONS") {
                if (origin != null) {
                    context.Response.AddHeader ("Access-Control-Allow-Origin", origin);
                }
                context.Response.AddHeader ("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                if (responseHeaders != null) {
                    context.Response.AddHeader ("Access-Control-Allow-Headers",responseHeaders);
                }
                context.Response.AddHeader ("Content-Type", "application/json");
                context.Response.ContentLength64 = 0;
                context.Response.StatusCode = (int)HttpStatusCode.OK;
                context.Response.OutputStream.Flush ();
                context.Response.OutputStream.Close ();
                context.Response.Close();
                Logger.debug("LocalServer: OPTIONS done");
            }
                else if( context.Request.HttpMethod == "GET")
            {
                context.Response.StatusCode = (int)HttpStatusCode.OK;
                // GET always gets the same 13-byte UTF-8 page.
                string responseString = "<html></html>";
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes (responseString);
                context.Response.ContentLength64 = buffer.Length;
                context.Response.OutputStream.Write (buffer, 0, buffer.Length);
                context.Response.OutputStream.Flush ();
                context.Response.OutputStream.Close ();
                context.Response.Close();
                Logger.debug("LocalServer: GET done");
            }
            else if( context.Request.HttpMethod == "POST")
            {
                try {
                    // ContentLength64 is -1 when the request gives no length. Such a body, like an
                    // empty one, leaves inputDict null, and the native call then receives null.
                    int length = (int)context.Request.ContentLength64;
                    Dictionary<string,object> inputDict = null;
                    if( length > 0){
                        byte[] buffer = new byte[length];
                        int read = 0;
                        // Read may return fewer bytes than asked for. The loop keeps reading until
                        // the declared length or the end of the stream, and only the bytes
                        // actually read are decoded.
                        while (read < length) {
                            int count = context.Request.InputStream.Read( buffer, read, length - read);
                            if (count <= 0) break;
                            read += count;
                        }
                        string jsonIn = System.Text.Encoding.UTF8.GetString( buffer, 0, read);
                        // The cast expects the JSON body to be an object. An array or a scalar
                        // throws, and the catch below then answers 500.
                        inputDict = (Dictionary<string,object>)Json.Deserialize(jsonIn);
                    }
                    // The result of the native call, whatever its type, is serialised back to the
                    // caller as JSON.
                    object output = BratazoEngine.instance.jsRunner.callNativeFunction(inputDict);

                    var jsonString = Json.Serialize(output);
                    context.Response.StatusCode = (int)HttpStatusCode.OK;
                    // Write back to the response.
                    byte[] buffer2 = System.Text.Encoding.UTF8.GetBytes (jsonString);
                    context.Response.ContentLength64 = buffer2.Length;
                    context.Response.AddHeader ("Content-Length", string.Empty + buffer2.Length);
                    context.Response.AddHeader ("Content-Type", "application/json");

                    // On POST only the requested headers are echoed; no
                    // Access-Control-Allow-Origin is added here.
                    if( responseHeaders != null) {
                        context.Response.AddHeader ("Access-Control-Allow-Headers", responseHeaders);
                    }
                    string logString2 =  "LocalServer.Process: POST returns \n";
                    foreach( string rh in context.Response.Headers.AllKeys)
                    {
                        logString2 += "LocalServer.Process " + rh + " -> " + context.Response.Headers.Get(rh) + "\n";
                    }
                    // The JSON body goes into the log text only, and that log is written after the
                    // response has been closed.
                    logString2+= jsonString;
                    context.Response.OutputStream.Write( buffer2, 0, buffer2.Length);
                    context.Response.OutputStream.Flush ();
                    context.Response.OutputStream.Close ();
                    context.Response.Close();

                Logger.debug(logString2, SeldeVik.Logger.Priority.INFO);
                } catch ( Exception exc)
                {
                    Logger.debug("LocalServer: POST failed " + exc, SeldeVik.Logger.Priority.INFO);
                    // Any failure in reading, decoding, the native call or writing ends as a bare
                    // 500 with no body.
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    context.Response.Close();
                }
            }
            }
        }
    }
