// Stand-in for the engine's Android Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJNI).
// The platform here is not Android: nothing is called, every answer is the default (null/0/false),
// except android.os.Build's names, which answer with a plain device's values, and the player's current
// activity, a stand-in object; static void calls (the share plugin's ShareImage) are recorded and logged.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, string> s_build = new Dictionary<string, string>
        {
            { "MANUFACTURER", "Generic" }, { "MODEL", "Device" }, { "PRODUCT", "device" }, { "BRAND", "generic" }, { "DEVICE", "device" },
        };

        readonly string m_className;
        static readonly AndroidJavaObject s_activity = new AndroidJavaObject("android.app.Activity");

        /// <summary>The static void calls made, as "class.method" with their arguments.</summary>
        public static readonly List<KeyValuePair<string, object[]>> StaticCalls = new List<KeyValuePair<string, object[]>>();

        public AndroidJavaObject(string className, params object[] args) { m_className = className; }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void CallStatic(string methodName, params object[] args)
        {
            StaticCalls.Add(new KeyValuePair<string, object[]>(m_className + "." + methodName, args));
            Debug.Log("Android bridge stand-in: " + m_className + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");
        }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T Get<T>(string fieldName) { return default(T); }
        public T GetStatic<T>(string fieldName)
        {
            string value;
            if (m_className == "android.os.Build" && typeof(T) == typeof(string) && s_build.TryGetValue(fieldName, out value))
                return (T)(object)value;
            if (m_className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)s_activity;
            return default(T);
        }
        public void Dispose() { }
        public override string ToString() { return m_className; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name) { return IntPtr.Zero; }
        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
        public static IntPtr GetStaticObjectField(IntPtr clazz, IntPtr fieldID) { return IntPtr.Zero; }
    }
}
