// Stand-in for UnityEngine (engine core): Application (a Linux player), RuntimePlatform, NetworkReachability, SystemLanguage.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Action<bool> focusChanged;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static string version { get; set; } = "1.0.0";
        public static string unityVersion => "2019.4.0f1";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string identifier { get; set; } = "com.example.game";
        public static string bundleIdentifier => identifier;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        // GAME_DATA_DIR if set, else ~/.config/unity3d/<company>/<product>; created when asked for.
        static string s_dataDir;
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
                if (dir != s_dataDir) { Directory.CreateDirectory(dir); s_dataDir = dir; }
                return dir;
            }
        }
        public static string temporaryCachePath
        {
            get
            {
                string dir = Path.Combine(Path.GetTempPath(), companyName, productName);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        /// <summary>
        /// Unity's dataPath is the player's data folder; here it is the app's base directory with
        /// any trailing slash removed.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static void Quit() => EngineLoop.QuitRequested = true;
        /// <summary>
        /// The exit code is ignored, whereas Unity hands it to the process; both overloads only set
        /// EngineLoop.QuitRequested.
        /// </summary>
        public static void Quit(int exitCode) => Quit();
        /// <summary>
        /// Does not open the URL as Unity does; it logs it and then calls EngineLoop.LeaveForSite.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); EngineLoop.LeaveForSite(); }
        /// <summary>
        /// Both CaptureScreenshot overloads write no file, unlike Unity, which saves an image.
        /// </summary>
        public static void CaptureScreenshot(string filename) { }
        public static void CaptureScreenshot(string filename, int superSize) { }
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) => false;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void RaiseFocus(bool focus) => focusChanged?.Invoke(focus);
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, tvOS = 31
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hugarian = Hungarian
    }
}
