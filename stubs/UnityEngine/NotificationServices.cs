// Stand-in for Unity's local notification API (UnityEngine.iOS: NotificationServices,
// LocalNotification, NotificationType) and the OS's notification service behind it. It keeps the
// registration and the scheduled notifications for the process, as the OS keeps them across
// restarts of the app, and logs each change. A notification whose fire date has passed counts as
// delivered until cleared.
using System;
using System.Collections.Generic;

namespace UnityEngine.iOS
{
	[Flags]
	public enum NotificationType
	{
		None = 0,
		Badge = 1,
		Sound = 2,
		Alert = 4
	}

	public sealed class LocalNotification
	{
		/// <summary>When the OS shows it, in the device's local time.</summary>
		public DateTime fireDate { get; set; }
		public string alertBody { get; set; }
	}

	public static class NotificationServices
	{
		private static readonly List<LocalNotification> notifications = new List<LocalNotification>();

		public static void RegisterForNotifications(NotificationType notificationTypes)
		{
			Debug.Log("Notifications: registered for " + notificationTypes);
		}

		public static void ScheduleLocalNotification(LocalNotification notification)
		{
			notifications.Add(notification);
			Debug.Log("Notifications: scheduled " + Describe(notification));
		}

		/// <summary>Cancels the notifications not yet delivered.</summary>
		public static void CancelAllLocalNotifications()
		{
			foreach (LocalNotification notification in notifications.FindAll(n => n.fireDate > DateTime.Now))
			{
				notifications.Remove(notification);
				Debug.Log("Notifications: cancelled " + Describe(notification));
			}
		}

		/// <summary>Clears the delivered notifications.</summary>
		public static void ClearLocalNotifications()
		{
			int cleared = notifications.RemoveAll(n => n.fireDate <= DateTime.Now);
			if (cleared > 0)
			{
				Debug.Log("Notifications: cleared " + cleared + " delivered");
			}
		}

		private static string Describe(LocalNotification notification)
		{
			return "for " + notification.fireDate.ToString("yyyy-MM-dd HH:mm:ss") + ": " + notification.alertBody;
		}
	}
}
