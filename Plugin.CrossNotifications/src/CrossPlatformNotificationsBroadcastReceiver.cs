using Android.Content;
using Plugin.CrossNotifications.Abstractions;

namespace Plugin.CrossNotifications
{
    /// <summary>
    /// Receives the scheduled alarms (action "NotificationIntentAction{Type}{Id}"), which post the
    /// notification, and the taps on a notification or its actions, which are handled as its
    /// response.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class CrossPlatformNotificationsBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != null && intent.Action.StartsWith(CrossPlatformNotificationsConstants.NotificationIntentAction))
                CrossPlatformNotificationsImplementation.Show(intent);
            else
                CrossPlatformNotifications.Current.HandleNotificationRecieved(intent);
        }
    }
}
