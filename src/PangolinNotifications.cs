using System.Collections;

/// <summary>
/// The game's local notifications. With no OS notification service in this build nothing is
/// scheduled, so rescheduling and servicing have nothing to do.
/// </summary>
public static class PangolinNotifications
{
    public static IEnumerator RescheduleAll()
    {
        Logger.DebugCh(Notifications.LogCh, "RescheduleAll: no OS notification service, nothing scheduled");
        yield break;
    }

    /// <summary>
    /// Called every frame while the main menu is showing.
    /// </summary>
    public static void Service()
    {
    }
}
