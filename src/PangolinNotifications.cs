using System;
using System.Collections;
using com.torvinex.pangolin.config;
using UnityEngine.iOS;

/// <summary>
/// The game's local notifications, each of a LocalNotificationType with the Constant message after
/// its own: KeyRecharge when the fuel is full again, JobRecharge when the job charge is full.
/// </summary>
public static class PangolinNotifications
{
    /// <summary>
    /// Runs after a race has ended: cancels what was scheduled before and schedules each
    /// notification whose moment is still to come, on the device's clock.
    /// </summary>
    public static IEnumerator RescheduleAll()
    {
        // The race's end is applied on this frame first.
        yield return null;

        NotificationServices.CancelAllLocalNotifications();
        PlayerProfile profile = App.Instance.Profile;
        if (profile.Resources.AreThereKeysToRecharge())
        {
            Schedule(LocalNotificationType.KeyRecharge, profile.Resources.CalculateTimeKeysRecharged(), "Your fuel is full again!");
        }
        DateTime? jobCharged = profile.Missions.CalculateTimeJobCharged();
        if (jobCharged.HasValue)
        {
            Schedule(LocalNotificationType.JobRecharge, jobCharged.Value, "A new job is waiting for you!");
        }
    }

    /// <summary>
    /// Called every frame while the main menu is showing: the player is back, so the delivered
    /// notifications are cleared.
    /// </summary>
    public static void Service()
    {
        NotificationServices.ClearLocalNotifications();
    }

    private static void Schedule(LocalNotificationType type, DateTime serverTime, string fallback)
    {
        NotificationServices.ScheduleLocalNotification(new LocalNotification
        {
            fireDate = DateTime.Now + (serverTime - ServerTime.Instance.GetCurrentTime()),
            alertBody = Lang.Tran("notification-" + type.ToString().ToLowerInvariant(), fallback) + " " +
                Lang.Tran("notification-" + LocalNotificationType.Constant.ToString().ToLowerInvariant(), "Back on the road?")
        });
    }
}
