/*
 * Runs an HTTP endpoint with a single thread on a random loopback port from 8100 to 8399, so that
 * script code can call native functions through POST requests carrying JSON. start picks a free
 * port and launches the Listen thread. That thread invokes the ready callback once and then
 * handles one request at a time in Process. restart closes the listener, which makes the blocked
 * GetContext throw and ends the old thread. It then binds a new random port, starts a new thread
 * and tells the script runner the new port. status reports the thread, listener and port state as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using SeldeVik.MiniJSON;
using SeldeVik;
using UnityEngine;

namespace SeldeVik
{
	/// <summary>
	/// The listener, thread, port and flags are shared between the caller's thread and the Listen
	/// thread without any locking.
	/// </summary>
	public class LocalServer : EngineComponent
	{

        Thread _serverThread1;
		HttpListener _listener;
        private object theLock = new object();
        /// <summary>
        /// Zero until start, restart or setNativePortNumber assigns a value.
        /// </summary>
        public int port = 0;
        protected bool isInitialised = false;
        /// <summary>
        /// Each new Listen thread sets this to true, and restart sets it to false when it begins.
        /// </summary>
        public bool isReady = false;
        /// <summary>
        /// Makes sure readyCallback is invoked only once, by the first Listen thread; later
        /// restarts do not call it again.
        /// </summary>
        private bool firstTimeInit = true;
        private Action readyCallback;
        private MonoBehaviour embeddingScript;
        private GameObject myGameObject;
        /// <summary>
        /// Set by restart and cleared by the Listen thread that restart starts. A second restart
        /// called before that thread runs returns at once.
        /// </summary>
        public bool isRestarting = false;
        private System.Random random = null;

		public LocalServer():base("LocalServer")
		{
        }
        /// <summary>
        /// Records a port number and reports the component ready, without opening any listener.
        /// </summary>
        public void setNativePortNumber(int p){
            Logger.debug("LocalServer.setNativePortNumber "+p,Logger.Priority.INFO);
            port = p;
            componentReady();
        }

        /// <summary>
        /// Random.Next has an exclusive upper bound, so candidates run from 8100 to 8399, 300 ports
        /// in all. Ports can repeat, so the loop ends only on success, or after all 300 distinct
        /// ports have failed, when the last exception is rethrown.
        /// </summary>
        public void start(MonoBehaviour es, Action cb){
            readyCallback = cb;
            embeddingScript = es;
            random = new System.Random();
            bool ok = false;
            HashSet<int> tried = new HashSet<int>();
            while (!ok) {
                // This local variable shadows the port field; Initialize stores the chosen value
                // into the field.
                int port = random.Next (8100, 8400);
                try {
                    Initialize (port);
                    ok = true;
                } catch (Exception ) {
                    // if already in use, keep going
                    tried.Add (port);
                    // After failures on 299 distinct ports, the next new failure makes Count 300
                    // and rethrows. A repeated port adds nothing to the set.
                    if (tried.Count >= (8400 - 8100)) throw;
                }
            }
        }

        /// <summary>
        /// isInitialised is set only after the listener is bound and its thread started, so restart
        /// acts only on a server that is fully set up.
        /// </summary>
        private void Initialize(int port){
            this.port = port;
            Logger.debug( "LocalServer.Listen: Creating new listener.",Logger.Priority.INFO);
            setupListener( port);
            // A new Thread is made for each listener, because a thread cannot be started twice.
            _serverThread1 = new Thread(Listen);
            _serverThread1.Start();
            isInitialised = true;

        }

	    private void setupListener(int port){
            Logger.debug( "LocalServer.Listen: Creating new listener.",Logger.Priority.INFO);
            _listener = new HttpListener();
            string url = "http://localhost:" + port.ToString() + "/";
            string loopbackUrl = "http://127.0.0.1:" + port.ToString() + "/";
            Logger.debug("LocalServer: Listening for " + url + " Listener " + _listener.GetHashCode(),Logger.Priority.INFO);
            _listener.Prefixes.Add(url);
            _listener.Prefixes.Add(loopbackUrl);
            // Start throws when the port cannot be used, and start and restart catch that to try
            // another port.
            _listener.Start();
        }

		public void restart()
		{
            // isReady drops first, so callers see the server as unavailable until the new Listen
            // thread sets it again.
            isReady = false;
            if( isRestarting){
                Logger.debug( "LocalServer.restart; Already restarting",Logger.Priority.INFO);
                return;
            }
            isRestarting = true;
            // If start has not run, nothing is reopened and isRestarting stays true, so later
            // restarts return at the guard.
            if (this.isInitialised) {
                Logger.debug("LocalServer.restart: Closing running thread (you may see an exception) Existing listener "+_listener.GetHashCode(),Logger.Priority.INFO);
                // Closing the listener makes GetContext in the old Listen thread throw. That
                // thread then leaves its loop, which lets the Join below return.
                _listener.Close();
                Logger.debug("LocalServer.restart: Closed listener. Waiting for join.",Logger.Priority.INFO);
                _serverThread1.Join ();
                Logger.debug( "LocalServer.restart: Creating new thread",Logger.Priority.INFO);
                random = new System.Random();
                bool ok = false;
                HashSet<int> tried = new HashSet<int>();
                while (!ok) {
                    // Here the field itself is assigned, so a failed attempt leaves port holding
                    // the last port tried.
                    port = random.Next (8100, 8400);
                    try {
                        setupListener(port);
                        ok = true;
                    } catch (Exception ) {
                        // if already in use, keep going
                        tried.Add (port);
                        if (tried.Count >= (8400 - 8100)) throw;
                    }
                }
                _serverThread1 = new Thread(Listen);
                _serverThread1.Start();
                Logger.debug( "LocalServer.restart: Now listening on port " + this.port);
                // For example, port 8250 gives "var localPort = 8250;", so script code learns the
                // new port.
                string js = "var localPort = " + port + ";";
                BratazoEngine.instance.jsRunner.executeJs(js);
                componentReady();
            }
		}

        public void Stop(){
            // Aborts the listen thread, then stops the listener; isReady and isInitialised are
            // left unchanged.
            _serverThread1.Abort();
            _listener.Stop();

        }
            
        // listener thread retrieves context
        private void Listen(){
            // isRestarting is cleared here, on the new thread, so restart becomes available again
            // only once the replacement listener is serving.
            isRestarting = false;
            Logger.debug("LocalServer.Listen: Ready, entering loop. Listener "+ _listener.GetHashCode(),Logger.Priority.INFO);

            isReady = true;
            if (readyCallback != null && firstTimeInit) {
                firstTimeInit = false;
                // The callback runs on this listener thread, not on the thread that called start.
                readyCallback.Invoke ();
                
            }
            while(true)
            {
                try
                {
                    // GetContext blocks until a request arrives, and requests are handled one
                    // after another on this thread.
                    HttpListenerContext context = this._listener.GetContext();
                    try
                    {
                        this.Process(context);
                    }
                    catch (Exception processExc)
                    {
                        // A failing request is logged, and the loop goes on to the next request.
                        Logger.debug("LocalServer.Listen: Request failed " + processExc, Logger.Priority.INFO);
                    }
                }
                catch (Exception exc)
                {
                    // A failure of GetContext itself, as after Close in restart, aborts the
                    // listener and ends this thread.
                    Logger.debug("LocalServer.Listen: Got exception " + exc + " Listener "+_listener.GetHashCode(), Logger.Priority.INFO|Logger.Priority.REMOTE);
                    _listener.Abort();
                    break;
                }
            }
            
        }

        /// <summary>
        /// Handles requests like HttpServer.Process, except that POST bodies are decoded with
        /// Encoding.Default over the whole buffer and the call goes through performRpcToString.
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
            if (refuseForeignPage (context, origin)) {
                return;
            }
            string responseHeaders = context.Request.Headers.Get ("Access-Control-Request-Headers");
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
                return;
            } else if( context.Request.HttpMethod == "GET")
            {
                context.Response.StatusCode = (int)HttpStatusCode.OK;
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
                    // ContentLength64 is -1 for a body of unknown length, which, like an empty
                    // body, leaves inputDict null.
                    int length = (int)context.Request.ContentLength64;
                    Dictionary<string,object> inputDict = null;
                    if( length > 0){
                        byte[] buffer = new byte[length];
                        int read = 0;
                        while (read < length) {
                            int count = context.Request.InputStream.Read( buffer, read, length - read);
                            if (count <= 0) break;
                            read += count;
                        }
                        // All length bytes of the buffer are decoded with the platform default
                        // encoding, while the response below uses UTF-8.
                        string jsonIn = System.Text.Encoding.Default.GetString( buffer);
                        inputDict = (Dictionary<string,object>)Json.Deserialize(jsonIn);
                    }
                    // performRpcToString catches errors from the native call itself, so those come
                    // back as a 200 with a msg object. Only failures outside that call reach the
                    // 500 below.
                    string jsonString = performRpcToString (inputDict);
                    context.Response.StatusCode = (int)HttpStatusCode.OK;
                    // Write back to the response.
                    byte[] buffer2 = System.Text.Encoding.UTF8.GetBytes (jsonString);
                    context.Response.ContentLength64 = buffer2.Length;
                    context.Response.AddHeader ("Content-Length", string.Empty + buffer2.Length);
                    context.Response.AddHeader ("Content-Type", "application/json");

                    if( responseHeaders != null) {
                        context.Response.AddHeader ("Access-Control-Allow-Headers", responseHeaders);
                    }

                    string logString2 =  "LocalServer.Process: POST returns \n";
                    foreach( string rh in context.Response.Headers.AllKeys)
                    {
                        logString2 += "LocalServer.Process " + rh + " -> " + context.Response.Headers.Get(rh) + "\n";
                    }
                    logString2+= jsonString;
                    context.Response.OutputStream.Write( buffer2, 0, buffer2.Length);
                    context.Response.OutputStream.Flush ();
                    context.Response.OutputStream.Close ();
                    context.Response.Close();

                    Logger.debug(logString2, SeldeVik.Logger.Priority.INFO);
                } catch ( Exception exc)
                {
                    Logger.debug("LocalServer: POST failed " + exc, SeldeVik.Logger.Priority.INFO);
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    context.Response.Close();
                }
            }
        }

        /// <summary>
        /// A browser names the page that sends a request in Origin: only pages served from this
        /// machine may call the native functions, and a request with no page behind it is let in.
        /// A request from any other page is answered 403 here, and true is returned.
        /// </summary>
        internal static bool refuseForeignPage (HttpListenerContext context, string origin)
        {
            Uri uri;
            if (origin == null || (Uri.TryCreate (origin, UriKind.Absolute, out uri) && uri.IsLoopback)) {
                return false;
            }
            Logger.debug("LocalServer: refused a request from " + origin, SeldeVik.Logger.Priority.INFO);
            context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            context.Response.Close();
            return true;
        }

        /// <summary>
        /// Runs one native call and returns a string: either the serialised result or, on an
        /// exception, a small object whose msg holds the exception text.
        /// </summary>
        public string performRpcToString (Dictionary<string,object> inputDict){

            try
            {
                object output = BratazoEngine.instance.jsRunner.callNativeFunction(inputDict);

                var jsonString = Json.Serialize(output);

                UnityEngine.Debug.Log("LocalServer.performRpcToString returning " + jsonString);
                return jsonString;
            } catch (Exception e) {
                UnityEngine.Debug.Log("LocalServer.performRpcToString. Got exception " + e);
                // For example, an exception becomes { "msg": "<exception text> "}, which the
                // caller then sends with a normal 200 status.
                string r= " { \"msg\": \"" + e + " \"} ";
                return r;
            }
        }

        /// <summary>
        /// Builds a one-line diagnostic from the thread, the listener, the port and the restart
        /// flag. It only reads state and never starts or stops anything.
        /// </summary>
        public string status(){
            string result = string.Empty;
            if(_serverThread1 == null){
                result += "Server thread 1 not initialised. ";
            } else {
                result += "Server thread 1 initialised: " + _serverThread1.GetHashCode();
                if( _serverThread1.IsAlive){
                    result += " Alive ";
                }
                result+= " State " + _serverThread1.ThreadState + " ";
            }
            if( _listener != null){
                result += "Listener exists. " + _listener.GetHashCode() + " ";
                if( _listener.IsListening){
                    result += "Listening. ";
                } else {
                    result += "Not listening. ";
                }
            }
            result += "Port "+ port;
            result += ! isRestarting ? "Not restarting" : "Restarting";
            return result;
        }
	}
}
