// Stand-in for UnityEngine (engine core): Debug (to the console, raising Application.logMessageReceived) and LogType.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static readonly object s_lock = new object();

        /// <summary>
        /// isDebugBuild is always false in this stub, unlike Unity, where it is true in the Editor
        /// and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// Every context argument is dropped here, so nothing links a message to an object; in
        /// Unity the context object is highlighted when the console message is selected in the
        /// Editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message,
                  string.Join("\n", Array.FindAll((exception.StackTrace ?? "").Split('\n'), l => !l.Contains("System.Reflection.") && !l.Contains("InvokeStub_"))));
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogAssertion(object message) => Write(LogType.Assert, message);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args)); }
        /// <summary>
        /// Break does nothing in this stub, unlike Unity, where it pauses the Editor.
        /// </summary>
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
        /// <summary>
        /// DrawLine and DrawRay draw nothing in this stub, unlike Unity, which draws the lines in
        /// the Scene view, and in the Game view when gizmos are on.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message == null ? "Null" : message is Object o && o == null ? "null" : message.ToString();
            lock (s_lock)
            {
                var w = type == LogType.Log || type == LogType.Warning ? Console.Out : Console.Error;
                w.WriteLine(type == LogType.Log ? text : type + ": " + text);
                if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) w.WriteLine(stackTrace);
                Application.RaiseLog(text, stackTrace ?? "", type);
            }
        }
    }
}
