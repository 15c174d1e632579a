// Stand-in for the engine's Android Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJNI).
// The platform here is not Android: nothing is called, every answer is the default (null/0/false),
// except android.os.Build's names, which answer with a plain device's values.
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

        public AndroidJavaObject(string className, params object[] args) { m_className = className; }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T Get<T>(string fieldName) { return default(T); }
        public T GetStatic<T>(string fieldName)
        {
            string value;
            if (m_className == "android.os.Build" && typeof(T) == typeof(string) && s_build.TryGetValue(fieldName, out value))
                return (T)(object)value;
            return default(T);
        }
        public void Dispose() { }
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
