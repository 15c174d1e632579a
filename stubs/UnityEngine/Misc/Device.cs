// Stand-in for UnityEngine (device): Screen, SystemInfo, Cursor, orientations, SleepTimeout, ThreadPriority.
// The screen is a phone-sized portrait surface (1080x1920); SystemInfo reads the real machine where it can.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum CursorLockMode { None, Locked, Confined }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static float dpi { get; set; } = 440f;
        public static bool fullScreen { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        /// <summary>
        /// This is always the whole screen in this stub, while on devices with a notch or rounded
        /// corners Unity returns a smaller rect.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        /// <summary>
        /// Width and height change at once in this stub, while Unity applies a new resolution only
        /// when the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        /// <summary>
        /// The refresh rate is ignored here, whereas Unity uses it as the preferred rate in full
        /// screen.
        /// </summary>
        public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) => SetResolution(w, h, full);
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class SystemInfo
    {
        static string s_id;

        // Stable per machine: a hash of the machine's name.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_id == null)
                {
                    using (SHA1 sha = SHA1.Create())
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))) sb.Append(b.ToString("x2"));
                        s_id = sb.ToString();
                    }
                }
                return s_id;
            }
        }
        public static string deviceName => Environment.MachineName;
        public static string deviceModel
        {
            get
            {
                string m = ReadLine("/sys/devices/virtual/dmi/id/product_name");
                return string.IsNullOrEmpty(m) ? "PC" : m;
            }
        }
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorFrequency => int.TryParse((CpuInfo("cpu MHz") ?? "0").Split('.')[0], out int f) ? f : 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        public static int maxTextureSize => 16384;
        public static bool supportsImageEffects => true;
        /// <summary>
        /// Every format counts as supported here, whereas Unity answers false for formats the
        /// graphics device cannot use.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
        public static bool SupportsTextureFormat(TextureFormat format) => true;

        static string ReadLine(string path)
        {
            try { return File.Exists(path) ? File.ReadAllText(path).Trim() : null; } catch (Exception) { return null; }
        }
        static string CpuInfo(string key)
        {
            try
            {
                if (!File.Exists("/proc/cpuinfo")) return null;
                foreach (string line in File.ReadLines("/proc/cpuinfo"))
                    if (line.StartsWith(key)) { int i = line.IndexOf(':'); if (i >= 0) return line.Substring(i + 1).Trim(); }
            }
            catch (Exception) { }
            return null;
        }
    }
}
