namespace RenviDex
{
    /// <summary>
    /// Now-playing state of the selected player, in the order of iOS MPMusicPlaybackState; 0
    /// (stopped) until native reports.
    /// </summary>
    public enum ePlaybackState
    {
        PLAYBACK_STOPPED = 0,
        PLAYBACK_PLAYING = 1,
        PLAYBACK_PAUSED = 2
    }
}
