using UnityEngine.iOS;

/// <summary>
/// Registration with the OS for local notifications: alerts, badges and sounds.
/// </summary>
public static class Notifications
{
    public static void Register()
    {
        NotificationServices.RegisterForNotifications(NotificationType.Alert | NotificationType.Badge | NotificationType.Sound);
    }
}
