/*
 * Provides a NotificationRecieved that follows the same steps as HandleNotificationRecieved in the
 * implementation: it reads the serialized notification from the intent, records which action fired
 * and when, applies auto-cancel, saves it and builds a CrossPlatformNotificationResponse. The
 * response goes first to NotificationReceived from the base receiver. Only when that returns false
 * is it published through MessagingCenter.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Plugin.CrossNotifications.Abstractions;
using Plugin.CrossNotifications.Abstractions.Helpers;
using AndroidApp = Android.App.Application;
using Android.Support.V4.App;
using Xamarin.Forms;
using System.Linq;

namespace Plugin.CrossNotifications
{
    /// <summary>
    /// Notification receiver.
    /// </summary>
    public class CrossPlatformNotificationsListener : CrossPlatformNotificationsReceiver
    {
        /// <summary>
        /// Handles the callbacks from the intent.
        /// </summary>
        /// <param name="intent">Intent.</param>
        public override bool NotificationRecieved(object response)
        {
            var intent = response as Intent;

            if (intent == null)
                return false; //not event intnet, handler to default listener

            // Intents without the serialized notification extra are left to other handlers with
            // false.
            if (!intent.HasExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey)) return false;

            var baseNotification = (intent.GetStringExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey)).DeserializeBaseNotification();
            var actionTypeName = intent.Action;

            if (baseNotification != null)
            {
                baseNotification.SetLastTriggeredActionTimeUtc();

                if (actionTypeName.Equals(ActionType.Tapped.ToString()))
                    baseNotification.LastTriggeredAction = ActionType.Tapped;
                else if (actionTypeName.Equals(ActionType.Input.ToString()))
                    baseNotification.LastTriggeredAction = ActionType.Input;
                else if (actionTypeName.Equals(ActionType.Clear.ToString()))
                    baseNotification.LastTriggeredAction = ActionType.Clear;
                else
                {
                    try
                    {
                        // A custom action with no match, or a null Actions map, throws and is
                        // recorded as Unknown.
                        baseNotification.LastTriggeredAction = baseNotification.Actions.FirstOrDefault(x => x.Value.Action == actionTypeName).Value.ActionType;
                    }
                    catch (Exception)
                    {
                        baseNotification.LastTriggeredAction = ActionType.Unknown;
                    }
                }

                // cancel notifications if true. we do this here as we need the entire notification object from before (in case of inputs it contains title, etc) 
                if (baseNotification.IsAutoCancel)
                {
                    var notificationManager = NotificationManagerCompat.From(AndroidApp.Context);
                    notificationManager.Cancel(baseNotification.Id);
                }

                baseNotification.SerializeAndSaveIfPersistentBaseNotification();

                var notificationResponse = new CrossPlatformNotificationResponse
                {
                    Id = baseNotification.IdAsString(),
                    Type = baseNotification.NotificationType,
                    ActionIdentifier = actionTypeName,
                    ActionTypeName = actionTypeName,
                    ActionType = baseNotification.LastTriggeredAction,
                    ReceivedTimeUtc = baseNotification.ReceivedTimeUtc
                };

                // NotificationReceived reports whether the response was consumed; a false result
                // falls back to the MessagingCenter broadcast.
                if (!NotificationReceived(notificationResponse))
                {
                    MessagingCenter.Send(notificationResponse, "CrossPlatformNotificationResponse");
                }
            }

            // Returns true whenever the extra is present, even when deserialization gives null.
            return true;
        }
    }
}
