// Stand-in for UnityEngine.Assertions (Assert: real checks that throw AssertionException), UnityEngine.Profiling
// (Profiler: no samples, heap size from the runtime) and UnityEngine.XR (no headset).
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogError(userMessage == null ? message : message + "\n" + userMessage);
        }
        /// <summary>
        /// Every check here runs in any build, while Unity's Assert methods are conditional on
        /// UNITY_ASSERTIONS and are left out of builds without that symbol.
        /// </summary>
        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class { if (!IsNullLike(value)) Fail("Value was not Null", message); }
        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class { if (IsNullLike(value)) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }

        // An engine object that was destroyed counts as null, as the engine's own == says.
        static bool IsNullLike(object value) => value == null || (value is Object o && o == null);
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static uint usedHeapSize => (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false));
        public static long usedHeapSizeLong => GC.GetTotalMemory(false);
        /// <summary>
        /// This records nothing in this stub, while in Unity the named sample shows up in the
        /// Profiler.
        /// </summary>
        public static void BeginSample(string name) { }
        public static void EndSample() { }
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
    }
}

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static bool isDeviceActive => false;
        public static string loadedDeviceName => "";
        public static float eyeTextureResolutionScale { get; set; } = 1f;
        public static float renderViewportScale { get; set; } = 1f;
    }
}
