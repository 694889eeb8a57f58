/*
 * Receives responses from the cross-platform notifications plugin and republishes each one on the
 * UI thread through MessagingCenter under "CrossPlatformNotificationResponse", so subscribers must
 * use that name and sender type.
 */
using Plugin.CrossNotifications.Abstractions;
using Xamarin.Forms;

namespace LannoLix.Common.Helpers
{
	public class NotificationReceivedObserver : ICrossPlatformNotificationsObserver
	{
		public bool NotificationReceived(CrossPlatformNotificationResponse notificationResponse)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => 
			{
				switch (notificationResponse.ActionType)
				{
					case ActionType.Completed:
						break;
					case ActionType.ActionTaken1:
						break;
					case ActionType.ActionTaken2:
						break;
					case ActionType.ResponseNone:
						break;
				}

				var messageResult = string.Empty;

				if (notificationResponse.ExtraInfo.ContainsKey("ExtraInfo"))
					messageResult = notificationResponse.ExtraInfo["ExtraInfo"];



				Xamarin.Forms.MessagingCenter.Send<CrossPlatformNotificationResponse>(notificationResponse, "CrossPlatformNotificationResponse");
			});
			// Returns true at once; the message is sent later, once the main thread runs the
			// queued action.
			return true;
		}
	}
}
