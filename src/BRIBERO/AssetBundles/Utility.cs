using System;
using UnityEngine;

namespace BRIBERO.AssetBundles
{
    /// <summary>
    /// Platform helpers for bundles and for the project's Android plugin. Off Android the plugin
    /// calls that answer a value give the caller's default.
    /// </summary>
    public static class Utility
    {
        // Java package of the project's own Android plugin classes (Custom, NativePopup, CopyAsset).
        private const string CustomPluginPackage = "com.valdaro.Custom";

        /// <summary>
        /// The folder name bundles are built under for the running platform, e.g. "Android" or
        /// "Linux".
        /// </summary>
        public static string GetPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.LinuxPlayer:
                    return "Linux";
                default:
                    return Application.platform.ToString();
            }
        }

        /// <summary>
        /// Splits "bundle:asset" at the first colon, e.g. "core:PreLoad". Without a colon the
        /// whole string is the bundle name and the asset name is empty.
        /// </summary>
        public static AssetDefinition GetAssetDefinitionFromString(string definition)
        {
            AssetDefinition result = new AssetDefinition { bundleName = definition ?? string.Empty, assetName = string.Empty };

            int colon = result.bundleName.IndexOf(':');
            if (colon >= 0)
            {
                result.assetName = result.bundleName.Substring(colon + 1);
                result.bundleName = result.bundleName.Substring(0, colon);
            }

            return result;
        }

        /// <summary>
        /// True for a path inside an Android package or expansion file ("jar:file://...apk!/..."),
        /// which plain file access cannot read.
        /// </summary>
        public static bool IsFileInsideAndroidPak(string path)
        {
            return path != null && (path.StartsWith("jar:", StringComparison.Ordinal) || path.Contains(".apk!") || path.Contains(".obb!"));
        }

        /// <summary>
        /// The activity the Java bridge answers (null where it has none).
        /// </summary>
        public static AndroidJavaObject GetAndroidCurrentActivity()
        {
            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            return player.GetStatic<AndroidJavaObject>("currentActivity");
        }

        public static T CallAndroidStaticCustomFunction<T>(string className, string methodName, T defaultValue)
        {
            return CallAndroidStaticCustomFunction<T>(className, methodName, null, defaultValue);
        }

        /// <summary>
        /// Calls a static method of a class of the project's plugin. Gives defaultValue off
        /// Android or when the call fails.
        /// </summary>
        public static T CallAndroidStaticCustomFunction<T>(string className, string methodName, object[] args, T defaultValue)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return defaultValue;
            }

            try
            {
                AndroidJavaClass javaClass = new AndroidJavaClass(CustomPluginPackage + "." + className);
                return javaClass.CallStatic<T>(methodName, args ?? new object[0]);
            }
            catch (Exception e)
            {
                Debug.LogError("Android call " + className + "." + methodName + " failed: " + e.Message);
                return defaultValue;
            }
        }

        /// <summary>
        /// Calls packageName.className.methodName(args) through the Java bridge.
        /// </summary>
        public static void CallAndroidStaticVoidFunction(string packageName, string className, string methodName, params object[] args)
        {
            try
            {
                AndroidJavaClass javaClass = new AndroidJavaClass(packageName + "." + className);
                javaClass.CallStatic(methodName, args);
            }
            catch (Exception e)
            {
                Debug.LogError("Android call " + className + "." + methodName + " failed: " + e.Message);
            }
        }
    }
}
