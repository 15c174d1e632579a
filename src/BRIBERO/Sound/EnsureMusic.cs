namespace BRIBERO.Sound
{
    /// <summary>
    /// Music state as seen through MusicCallbackListener, so only music posted with its callback
    /// counts.
    /// </summary>
    public static class EnsureMusic
    {
        public static bool IsPlayingTrack()
        {
            return MusicCallbackListener.IsTrackPlaying;
        }
    }
}
