using System;

namespace BRIBERO.Sound
{
    /// <summary>
    /// Hand MusicCallback to the audio engine when posting a music event; it turns the engine's
    /// callbacks into these events. Handlers get the cookie given to the post and the engine's
    /// callback info.
    /// </summary>
    public static class MusicCallbackListener
    {
        public static event Action<object, object> OnMusicSyncBeat;
        public static event Action<object, object> OnMusicSyncBar;
        /// <summary>
        /// A music segment starts; the first argument is its tempo in beats per minute (0 when
        /// the engine gives no beat duration).
        /// </summary>
        public static event Action<float, object, object> OnMusicSyncEntry;
        public static event Action<object, object> OnMusicSyncExit;
        /// <summary>
        /// The first argument is the event's duration in milliseconds.
        /// </summary>
        public static event Action<float, object, object> OnDurationSync;

        /// <summary>
        /// True from a segment's entry, beat or bar until its exit.
        /// </summary>
        internal static bool IsTrackPlaying { get; private set; }

        /// <summary>
        /// Has the audio engine's event callback signature. Types not listed here are ignored.
        /// </summary>
        public static void MusicCallback(object in_cookie, AkCallbackType in_type, object in_info)
        {
            switch (in_type)
            {
                case AkCallbackType.AK_MusicSyncBeat:
                    IsTrackPlaying = true;
                    if (OnMusicSyncBeat != null)
                    {
                        OnMusicSyncBeat(in_cookie, in_info);
                    }
                    break;

                case AkCallbackType.AK_MusicSyncBar:
                    IsTrackPlaying = true;
                    if (OnMusicSyncBar != null)
                    {
                        OnMusicSyncBar(in_cookie, in_info);
                    }
                    break;

                case AkCallbackType.AK_MusicSyncEntry:
                    IsTrackPlaying = true;
                    if (OnMusicSyncEntry != null)
                    {
                        // The beat duration is in seconds: 0.5 s per beat is 120 bpm.
                        AkCallbackManager.AkMusicSyncCallbackInfo musicInfo = in_info as AkCallbackManager.AkMusicSyncCallbackInfo;
                        float bpm = (musicInfo != null && musicInfo.fBeatDuration > 0.0f) ? 60.0f / musicInfo.fBeatDuration : 0.0f;
                        OnMusicSyncEntry(bpm, in_cookie, in_info);
                    }
                    break;

                case AkCallbackType.AK_MusicSyncExit:
                    IsTrackPlaying = false;
                    if (OnMusicSyncExit != null)
                    {
                        OnMusicSyncExit(in_cookie, in_info);
                    }
                    break;

                case AkCallbackType.AK_Duration:
                    if (OnDurationSync != null)
                    {
                        AkCallbackManager.AkDurationCallbackInfo durationInfo = in_info as AkCallbackManager.AkDurationCallbackInfo;
                        OnDurationSync(durationInfo != null ? durationInfo.fDuration : 0.0f, in_cookie, in_info);
                    }
                    break;
            }
        }
    }
}
