namespace RenviDex
{
    /// <summary>
    /// Music library permission as reported by the native status callback. 0 is the state before
    /// any report.
    /// </summary>
    public enum eIOSMusicLibraryStatus
    {
        IOS_MUSIC_LIBRARY_AUTHORISATION_NOT_YET_DETERMINED = 0,
        IOS_MUSIC_LIBRARY_AUTHORISATION_DENIED = 1,
        IOS_MUSIC_LIBRARY_AUTHORISATION_GRANTED = 2,
        IOS_MUSIC_LIBRARY_NOT_AVAILABLE = 3
    }
}
