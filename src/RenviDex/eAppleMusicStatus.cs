namespace RenviDex
{
    /// <summary>
    /// Apple Music subscription capability as reported by the native status callback. 0 is the
    /// state before any report, so nothing counts as subscribed until native says so.
    /// </summary>
    public enum eAppleMusicStatus
    {
        APPLE_MUSIC_STATUS_UNKNOWN = 0,
        APPLE_MUSIC_SUBSCRIPTION_USER_NOT_SIGNED_IN = 1,
        APPLE_MUSIC_CAN_PLAY_FROM_CATALOG = 2,
        APPLE_MUSIC_CAN_ADD_TO_CLOUD_MUSIC_LIBRARY = 3
    }
}
