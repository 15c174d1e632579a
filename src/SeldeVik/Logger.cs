/*
 * Static logging helper that writes tagged lines to the Unity console. For flagged messages it
 * also forwards them to an AutoTest harness or to the engine's remote log. Priorities combine as
 * bit flags, so INFO | REMOTE both prints and is sent remotely.
 */
using System;
using UnityEngine;
using System.Threading;
using SeldeVik.MiniJSON;

namespace SeldeVik
{
    /**
     * Logger class.
     * Priority 1 = debug
     * 4 = fatal
     * Flip the REMOTE flag to report
     * 
     */ 
    public class Logger
    {
        public static bool isDebugBuild = true;
        /// <summary>
        /// Low values are levels, while REMOTE and EXTERNAL are flag bits OR-ed onto them. The test
        /// prio &gt; DEBUG therefore holds for any flagged value; for example, INFO | REMOTE is 34.
        /// </summary>
        public enum Priority:int
        {
            DEBUG = 1,
            INFO = 2,
            WARNING = 3,
            FATAL = 4,
            REMOTE = 32,
            EXTERNAL = 64   // for an outside log reader (the AutoTest harness), not the console
        }

        /// <summary>
        /// Its parameters match Unity's log-message callback. Only exceptions are logged again,
        /// marked REMOTE so they can reach the server.
        /// </summary>
        public static void handleLog( string logString, string stackTrace, LogType type){
            if( type == LogType.Exception ){
                string msg= "Uncaught exception: "+logString+" "+stackTrace;
                debug( msg, Priority.INFO | Priority.REMOTE);
            }
        }

        public static void enableExceptionHandling(){

        }

        public static void debug( string str){
            debug( str, Priority.DEBUG);
        }

        public static void debug( string str , Priority prio){
            // EXTERNAL messages never reach the console. They go to AutoTest only when it exists
            // and the call is on the engine's main thread; otherwise they are dropped.
            if( ( prio & Priority.EXTERNAL) != 0){
                if( AutoTest.instance != null && Thread.CurrentThread.ManagedThreadId == BratazoEngine.instance.mainThreadId){
                    AutoTest.instance.sendLogMessage( str);
                }
                return;
            }
            // Plain DEBUG messages print only in a debug build, while anything with a higher value
            // always prints, prefixed with a UTC ISO timestamp and the thread id.
            if( isDebugBuild || prio > Priority.DEBUG ){
                Debug.Log( "KSDK " + DateTime.UtcNow.ToString("o")+" "+Thread.CurrentThread.ManagedThreadId+" "+prio+" "+str);
            }
            // Remote sending happens only on the main thread and only for users whose settings
            // hold debug set to "1". Failures are caught and just printed.
            if( ( prio & Priority.REMOTE) != 0 && Thread.CurrentThread.ManagedThreadId == BratazoEngine.instance.mainThreadId)
            {
                try {
                    UserStatus status = BratazoEngine.instance.userManager.getUserStatus ();
                    if (status != null && status.settings != null && status.settings.ContainsKey ("debug") && status.settings ["debug"].Equals ("1")) {
                        BratazoEngine.instance.dm.sendLogMessage (str);
                    }
                } catch (Exception exc) {
                    Debug.Log ("Logger.debug: Sending to server, got: " + exc);
                }
            }
        }

        public static void debug(object data){
            debug (data, Priority.DEBUG);
        }

        public static void debug( object data, Priority prio){
            // This overload serializes data to JSON for the console line, and its REMOTE branch
            // has no main-thread check.
            if( isDebugBuild || prio > Priority.DEBUG ){
                Debug.Log( "KSDK " + DateTime.UtcNow.ToString("o")+" "+Thread.CurrentThread.ManagedThreadId+" "+prio+" "+Json.Serialize(data));
            }
            if( ( prio & Priority.REMOTE) != 0)
            {
                try {
                    UserStatus status = BratazoEngine.instance.userManager.getUserStatus ();
                    if (status != null && status.settings != null && status.settings.ContainsKey ("debug") && status.settings ["debug"].Equals ("1")) {
                        BratazoEngine.instance.dm.sendLogMessage (data);
                    }
                } catch (Exception exc) {
                    Debug.Log ("Logger.debug: Sending to server, got: " + exc);
                }
            }
        }

        /// <summary>
        /// prio is accepted but not used; the exception is printed only when isDebugBuild is true.
        /// </summary>
        public static void exception( Exception exc, Priority prio = Priority.DEBUG){
            if( isDebugBuild ){
                Debug.Log(exc.ToString());
            }
        }
    }
}
