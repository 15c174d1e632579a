// Stand-in for Unity Ads (UnityEngine.Advertisements): initialises, but no ad is ever ready; a show fails at once.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isSupported { get { return true; } }
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode) { isInitialized = true; }

        public static bool IsReady(string placementId) { return false; }

        public static void Show() { Show(null, null); }

        /// <summary>No ad is filled: the result callback, if any, gets Failed.</summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (showOptions != null && showOptions.resultCallback != null)
                showOptions.resultCallback(ShowResult.Failed);
        }
    }
}
