namespace RenviDex
{
    /// <summary>
    /// Whether any music is playing on the device, as reported by native.
    /// </summary>
    public enum eDeviceMusicState
    {
        UNKNOWN_OR_ERROR = 0,
        NOT_PLAYING = 1
    }
}
