namespace RenviDex
{
    /// <summary>
    /// Which iOS player the native side drives; passed to native as an int.
    /// </summary>
    public enum eDevicePlayer
    {
        SYSTEM_PLAYER = 0,
        MUSIC_PLAYER = 1,
        APPLICATION_PLAYER = 2
    }
}
