// Stand-in for the Tapdaq ads SDK (namespace Tapdaq): no ad is ever ready; a show reports an error at once.
using System;

namespace Tapdaq
{
    public enum TDStatus { FALSE, TRUE, UNKNOWN }

    public class TDAdEvent
    {
        public TDAdEvent(string adType, string message, string tag)
        {
            this.adType = adType;
            this.message = message;
            this.tag = tag;
        }

        public string adType;
        public string message;
        public string tag;
    }

    public static class TDCallbacks
    {
        public static event Action<TDAdEvent> AdWillDisplay;
        public static event Action<TDAdEvent> AdClosed;
        public static event Action<TDAdEvent> AdError;

        internal static void RaiseAdError(TDAdEvent e) { if (AdError != null) AdError(e); }
    }

    public static class AdManager
    {
        public static void InitWithConsent(TDStatus consent) { }
        public static void SetConsentGiven(bool consent) { }
        public static void LaunchMediationDebugger() { }

        /// <summary>
        /// These always give false here, while the Tapdaq SDK gives true once an ad for the tag has
        /// loaded.
        /// </summary>
        public static bool IsVideoReadyWithTag(string tag) { return false; }
        public static bool IsRewardedVideoReady(string tag) { return false; }
        public static void LoadVideoWithTag(string tag) { }
        public static void LoadRewardedVideo(string tag) { }

        public static void ShowVideo(string tag) { TDCallbacks.RaiseAdError(new TDAdEvent("VIDEO", "No ad available", tag)); }
        public static void ShowRewardVideo(string tag) { TDCallbacks.RaiseAdError(new TDAdEvent("REWARD_AD", "No ad available", tag)); }
    }
}
