/*
 * Posts, schedules, cancels and responds to Android local notifications for the shared
 * notifications abstraction. The title/body Show overloads wrap their arguments in a
 * BaseNotification through CreateLocalNotification. A scheduled notification goes to Schedule,
 * which arms an AlarmManager broadcast carrying the serialized notification; any other is posted
 * at once under the tag NotificationType.ToString() and its Id. CreatePlatformNotificationCompat
 * builds the platform notification, whose buttons and tap each fire a broadcast to
 * CrossPlatformNotificationsBroadcastReceiver with the same serialized payload.
 * HandleNotificationRecieved turns such an intent into a CrossPlatformNotificationResponse and
 * publishes it through MessagingCenter, unless a Listener takes over.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.CrossNotifications.Abstractions;
using Plugin.CrossNotifications.Abstractions.Helpers;
using AndroidApp = Android.App.Application;
using Android.Support.V4.App;
using Xamarin.Forms;
using System.Linq;
using AndroidNotification = Android.App.Notification;
using TaskStackBuilder = Android.Support.V4.App.TaskStackBuilder;

namespace Plugin.CrossNotifications
{
    /// <summary>
    /// Implementation for LocalNotifications
    /// </summary>
    public class CrossPlatformNotificationsImplementation : AbstractNotificationsImplementation
    {
        /// <summary>
        /// Channel id for every notification posted by this class; CreateNotificationChannel
        /// registers it on API 26 and later, and CreatePlatformNotificationCompat receives it as
        /// channelId.
        /// </summary>
        public const string PRIMARY_CHANNEL = "example.forum.notification.channel.primary";

        /// <summary>
        /// Drawable resource id that CreateLocalNotification writes into notifications built by the
        /// title/body Show overloads; 0 means unset, so the icon is resolved by the lookup in
        /// CreatePlatformNotificationCompat instead.
        /// </summary>
        public static int NotificationIconId { get; set; }

        /// <summary>
        /// Display a local notification 
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="body">Body</param>
        /// <param name="id">ID - if -1, will auto generate unique number</param>
        public override bool Show(string title, string body, int id = 0)
        {
            // DateTime.Now is passed as the notify time; whether that counts as scheduled is
            // decided by IsScheduled in Show(BaseNotification).
            return Show(CreateLocalNotification(title, body, id, DateTime.Now));
        }

        /// <summary>
        /// Display a local notification  at a certain time
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="body">Body</param>
        /// <param name="id">ID - if -1, will auto generate unique number</param>
        /// <param name="notifyTime">Time to notifiy (optional)</param>
        public override bool Show(string title, string body, int id, DateTime notifyTime)
        {
            return Show(CreateLocalNotification(title, body, id, notifyTime));

        }

        /// <summary>
        /// Display a local notification with a specific type
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="body">Body</param>
        /// <param name="id">ID - if -1, will auto generate unique number</param>
        /// <param name="notifyTime">Time to notifiy (optional)</param>
        /// <param name="type">Type - info, warning, error, etc</param>
        public override bool Show(string title, string body, int id, DateTime notifyTime, NotificationType type)
        {
            // Only this overload passes a type through; the others get CreateLocalNotification's
            // default NotificationType.Default.
            return Show(CreateLocalNotification(title, body, id, notifyTime, type));
        }


        /// <summary>
        /// Display a base notification
        /// </summary>
        /// <param name="baseNotification">Custom object holding notification config data</param>
        public override bool Show(BaseNotification baseNotification)
        {
            // An invalid notification is dropped with false before anything reaches the system.
            if (!baseNotification.IsValid())
                return false;

            // A scheduled notification is not posted now; it is handed to AlarmManager through
            // Schedule.
            if (baseNotification.IsScheduled())
                return Schedule(baseNotification);

            //create the notification
            var notificationManager = GetNotificationManagerCompat();
            // Tag plus Id identify the posted notification, so Cancel and auto-cancel must pass
            // the same NotificationType string and Id; two notifications with equal Id but
            // different types can be shown side by side.
            notificationManager.Notify(baseNotification.NotificationType.ToString(), baseNotification.Id, CreatePlatformNotificationCompat(baseNotification, PRIMARY_CHANNEL));

            return true;
        }

        /// <summary>
        /// Each caller gets the channel created first, because on API 26 and later a notification
        /// posted to a channel that does not exist is not shown.
        /// </summary>
        public static NotificationManagerCompat GetNotificationManagerCompat()
        {
            CreateNotificationChannel();
            return NotificationManagerCompat.From(AndroidApp.Context);
        }

        private static void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }


            var notificationManager = NotificationManager.FromContext(AndroidApp.Context);

            // Creation is skipped when the channel already exists, so the settings below apply
            // only the first time; Android keeps an existing channel's settings as they are.
            var channel = notificationManager.GetNotificationChannel(PRIMARY_CHANNEL);

            if (channel == null)
            {
                // Max importance lets the notification appear as a heads-up banner; vibration,
                // lights and public lockscreen visibility are fixed on the channel.
                channel = new NotificationChannel(PRIMARY_CHANNEL, "ElleVex", NotificationImportance.Max);
                channel.EnableVibration(true);
                channel.EnableLights(true);
                channel.LockscreenVisibility = NotificationVisibility.Public;
                notificationManager.CreateNotificationChannel(channel);
            }
        }

        /// <summary>
        /// Handles the callbacks from the intent.
        /// </summary>
        /// <param name="intent">Intent.</param>
        public static bool Show(Intent intent)
        {
            // Intents without the serialized notification extra are ignored with false.
            if (!intent.HasExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey)) return false;

            // Unlike HandleNotificationRecieved, this posts the stored notification rather than
            // treating the intent as a user response.
            var notification = intent.GetStringExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey).DeserializeBaseNotification();
            
            //create the notification
            var notificationManager = GetNotificationManagerCompat();
            // Uses the same tag and Id as Show(BaseNotification), so posting again replaces the
            // shown notification instead of adding a second one.
            notificationManager.Notify(notification.NotificationType.ToString(), notification.Id, CreatePlatformNotificationCompat(notification, PRIMARY_CHANNEL));
            return true;
        }
        
        /// <summary>
        /// Create android specific notification
        /// </summary>
        /// <returns>The platform notification.</returns>
        /// <param name="notification">Notification.</param>
        public static AndroidNotification CreatePlatformNotificationCompat(BaseNotification notification, string channelId)
        {
             //Build notification
            var builder = new NotificationCompat.Builder(AndroidApp.Context, channelId)
                .SetContentTitle(notification.Title)
                .SetContentText(notification.Body)
                .SetPriority(NotificationCompat.PriorityMax) //Set the notification priority > PRIORITY_HIGH
                .SetCategory(AndroidNotification.CategoryRecommendation) // Set the category (for system ranking of notification)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(notification.Body)) //Allows for expansion to big text
                .SetDefaults((int) NotificationDefaults.Vibrate | (int) NotificationDefaults.Sound | (int) NotificationDefaults.Lights); //For sound, vibration, lights

            //Set icon
            if (notification.IconAsInt() != 0)
            {
                // A nonzero IconAsInt() is taken directly as the small icon resource id.
                builder.SetSmallIcon(notification.IconAsInt());
            }
            else
            {
                var resourceId = 0;
                if (!string.IsNullOrWhiteSpace(notification.Icon))
                {
                    // Strips the extension so a file name like "bell.png" becomes the resource
                    // name "bell"; only the part after the last dot is cut, and this writes back
                    // into notification.Icon, so the shortened name is what gets serialized below.
                    if (notification.Icon.Contains("."))
                        notification.Icon = notification.Icon.Substring(0, notification.Icon.LastIndexOf("."));


                    // GetIdentifier returns 0 when no drawable with that name exists in the app
                    // package, which triggers the fallback below.
                    resourceId = AndroidApp.Context.Resources.GetIdentifier(notification.Icon, "drawable", AndroidApp.Context.PackageName);
                }

                if (resourceId == 0)
                    resourceId = global::Android.Resource.Drawable.IcDialogInfo;

                // Error notifications always show the system alert icon, whatever Icon names.
                builder.SetSmallIcon(notification.NotificationType == NotificationType.Error ? global::Android.Resource.Drawable.IcDialogAlert : resourceId);
            }

            // Auto-cancel removes the notification when its content intent is tapped; for button
            // broadcasts, HandleNotificationRecieved checks IsAutoCancel again and cancels itself.
            builder.SetAutoCancel(notification.IsAutoCancel);
            
            // Serialized once, after the icon name was shortened, and attached to every intent
            // below, so each broadcast carries the same snapshot of the notification.
            var serializedBaseNotification = notification.SerializeAndSaveIfPersistentBaseNotification();

            //Actions
            if (notification.Actions != null)
                foreach (var a in notification.Actions)
                {
                    // Each action becomes a button whose broadcast uses the action's own Action
                    // string as the intent action; all share request code notification.Id, and
                    // Android tells their PendingIntents apart by that action string, not by
                    // extras.
                    switch (a.Value.ActionType)
                    {
                        case ActionType.Foreground:
                            //Extended data
                            var jActionForeground = CreateBroadcastActionIntent(a.Value.Action);
                            jActionForeground.PutExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey, serializedBaseNotification);

                            // UpdateCurrent keeps an existing matching PendingIntent and replaces
                            // its extras with this payload.
                            var rActionForeground = PendingIntent.GetBroadcast(AndroidApp.Context,
                                notification.Id,
                                jActionForeground,
                                PendingIntentFlags.UpdateCurrent);

                            builder.AddAction(a.Value.IconAsInt(), a.Value.Label, rActionForeground);

                            break;

                        case ActionType.Clear:
                            //Extended data
                            var jActionClear = CreateBroadcastActionIntent(a.Value.Action);
                            jActionClear.PutExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey, serializedBaseNotification);
                            
                            // CancelCurrent discards any existing matching PendingIntent before
                            // creating a new one, so copies held from an earlier post stop
                            // working.
                            var rActionClear = PendingIntent.GetBroadcast(AndroidApp.Context,
                                notification.Id,
                                jActionClear,
                                PendingIntentFlags.CancelCurrent);

                            builder.AddAction(a.Value.IconAsInt(), a.Value.Label, rActionClear);

                            break;

                        case ActionType.Input:
                            //Extended data
                            var jActionInput = CreateBroadcastActionIntent(a.Value.Action);
                            jActionInput.PutExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey, serializedBaseNotification);

                            // Input actions use CancelCurrent like Clear, so each post issues a
                            // fresh PendingIntent.
                            var rActionInput = PendingIntent.GetBroadcast(AndroidApp.Context,
                                notification.Id,
                                jActionInput,
                                PendingIntentFlags.CancelCurrent);

                            builder.AddAction(a.Value.IconAsInt(), a.Value.Label, rActionInput);

                            break;

                        case ActionType.Tapped:

                            //Extended data
                            var jActionTapped = CreateBroadcastActionIntent(a.Value.Action);
                            jActionTapped.PutExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey, serializedBaseNotification);
                            
                            // Tapped actions keep the existing PendingIntent like Foreground ones
                            // and only refresh its extras.
                            var rActionTapped = PendingIntent.GetBroadcast(AndroidApp.Context,
                                notification.Id,
                                jActionTapped,
                                PendingIntentFlags.UpdateCurrent);

                            builder.AddAction(a.Value.IconAsInt(), a.Value.Label, rActionTapped);

                            break;
                    }
                }

            // Default tap target is a broadcast whose action is the name of ActionType.Tapped,
            // which HandleNotificationRecieved maps back to ActionType.Tapped.
            var jIntent = CreateBroadcastActionIntent(ActionType.Tapped.ToString());
            jIntent.PutExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey, serializedBaseNotification);

            var pIntent = PendingIntent.GetBroadcast(AndroidApp.Context,
                notification.Id,
                jIntent,
                PendingIntentFlags.UpdateCurrent);

            //If a stack is specified, we want to create a artifial back stack (used for notifications)
            if (notification.StackActivity)
            {
                // With StackActivity set, tapping opens the app's launcher activity through a
                // TaskStackBuilder pending intent instead of the broadcast; if the package has no
                // launch intent, the broadcast stays in place.
                var launchIntent = CreateLaunchIntent(ActionType.Tapped.ToString());
                if (launchIntent != null)
                {
                    // The launch intent gets the Tapped action and the payload, so the opened
                    // activity receives which notification was tapped.
                    launchIntent.SetAction(ActionType.Tapped.ToString());
                    launchIntent.PutExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey, serializedBaseNotification);

                    var stackBuilder = TaskStackBuilder.Create(AndroidApp.Context);
                    stackBuilder.AddNextIntent(launchIntent);

                    pIntent = stackBuilder.GetPendingIntent(notification.Id, (int) PendingIntentFlags.UpdateCurrent);
                }
            }

            builder.SetContentIntent(pIntent);

            return builder.Build();
        }

        /// <summary>
        /// Returns the package's launcher intent from PackageManager, or null when the package
        /// declares none.
        /// </summary>
        public static Intent CreateLaunchIntent(string action)
        {
            var packageName = AndroidApp.Context.PackageName;
            var launchIntent = AndroidApp.Context.PackageManager.GetLaunchIntentForPackage(packageName);
            return launchIntent;
        }


        #region Receiver Intent

        /// <summary>
        /// Creates the broadcast sheduler intent.
        /// </summary>
        /// <returns>The broadcast sheduler intent.</returns>
        static Intent CreateBroadcastSheduleIntent(int id, NotificationType type)
        {
            // Action is built from type and id, e.g. type Default and id 7 give
            // "NotificationIntentActionDefault7", so each scheduled notification gets its own
            // PendingIntent and Cancel can rebuild an equal intent to find it.
            return new Intent(AndroidApp.Context, typeof(CrossPlatformNotificationsBroadcastReceiver))
                .SetAction($"NotificationIntentAction{type.ToString()}{id.ToString()}");
        }

        /// <summary>
        /// Creates the broadcast actions intent.
        /// </summary>
        /// <returns>The broadcast actions intent.</returns>
        /// <param name="action">The action assigned.</param>
        static Intent CreateBroadcastActionIntent(string action)
        {
            // Intent is explicit to the receiver class, so the broadcast goes only to that
            // component.
            return new Intent(AndroidApp.Context, typeof(CrossPlatformNotificationsBroadcastReceiver))
                .SetAction(action);
        }
        #endregion

        #region Scheduling

        /// <summary>
        /// Schedule the specified localNotification.
        /// </summary>
        /// <param name="localNotification">Local notification.</param>
        public bool Schedule(BaseNotification localNotification)
        {
            var jIntent = CreateBroadcastSheduleIntent(localNotification.Id, localNotification.NotificationType);
            
            // The alarm intent carries the whole notification as its extra, so no other state is
            // needed when it fires.
            jIntent.PutExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey, localNotification.SerializeBaseNotification());

            // CancelCurrent voids any PendingIntent already made for the same type and Id, so
            // rescheduling replaces the previous alarm rather than adding a second one.
            var pendingIntent = PendingIntent.GetBroadcast(AndroidApp.Context,
                localNotification.Id,
                jIntent,
                PendingIntentFlags.CancelCurrent);

            // AlarmManager expects UTC wall-clock milliseconds since the Unix epoch.
            var scheduledTime = NotifyTimeInMilliseconds(localNotification.GetScheduledTime());

            var alarmManager = GetAlarmManager();
            // RtcWakeup reads the time as wall-clock UTC and wakes the device to deliver the
            // broadcast.
            alarmManager.Set(AlarmType.RtcWakeup, scheduledTime, pendingIntent);
            return true;
        }

        /// <summary>
        /// Cancel the specified id.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public override void Cancel(int id, NotificationType type)
        {
            //Pending Intent
            var jIntent = CreateBroadcastSheduleIntent(id, type);
            // Rebuilds the intent and PendingIntent with the same action and request code as
            // Schedule, which is how AlarmManager matches the alarm to cancel; with nothing
            // scheduled, the alarm cancel has no effect.
            var pendingIntent = PendingIntent.GetBroadcast(AndroidApp.Context,
                id,
                jIntent,
                PendingIntentFlags.CancelCurrent);

            //Cancel Alarm
            var alarmManager = GetAlarmManager();
            alarmManager.Cancel(pendingIntent);

            //Cancel Notification
            // Get the notification manager instance and
            NotificationManagerCompat notificationManager = GetNotificationManagerCompat();
            // Also removes an already posted notification, using the same tag and Id as Show.
            notificationManager.Cancel(type.ToString(), id);
        }


        /// <summary>
        /// Creates the local notification.
        /// </summary>
        /// <returns>The local notification.</returns>
        /// <param name="title">Title.</param>
        /// <param name="body">Body.</param>
        /// <param name="id">Identifier.</param>
        /// <param name="notifyTime">Notify time.</param>
        BaseNotification CreateLocalNotification(string title, string body, int id, DateTime notifyTime, NotificationType type = NotificationType.Default)
        {
            // The initializer sets NotificationType again after the constructor, so the type
            // argument, not Default, is what the notification ends up with.
            var notification = new BaseNotification(id, NotificationType.Default)
            {
                Title = title,
                Body = body,
                NotifyTime = notifyTime,
                NotificationType = type
            };

            if (NotificationIconId != 0)
            {
                // The id is written into Icon as decimal text, e.g. 42 becomes "42".
                notification.Icon = NotificationIconId.ToString();
            }

            return notification;
        }
        #endregion

        #region Utilities

        AlarmManager GetAlarmManager()
        {
            var alarmManager = AndroidApp.Context.GetSystemService(AndroidApp.AlarmService) as AlarmManager;
            return alarmManager;
        }


        long NotifyTimeInMilliseconds(DateTime notifyTime)
        {
            // A time of kind Utc is kept as is; Local and Unspecified times are treated as local
            // and converted.
            var utcTime = TimeZoneInfo.ConvertTimeToUtc(notifyTime);
            // Seconds from DateTime.MinValue to the Unix epoch, 62135596800.
            var epochDifference =
                (new DateTime(1970, 1, 1) - DateTime.MinValue).TotalSeconds;

            // Shifting back by that offset turns .NET ticks into ticks since the epoch, and 10000
            // ticks make one millisecond; a UTC time one second past the epoch gives 10,000,000
            // ticks and so 1000.
            var utcAlarmTimeInMillis = utcTime.AddSeconds(-epochDifference).Ticks / 10000;
            return utcAlarmTimeInMillis;
        }

        #endregion
        
        /// <summary>
        /// Handles the notification response, via the listener when one is set.
        /// </summary>
        /// <param name="response">Response (an intent).</param>
        public override bool HandleNotificationRecieved(object response)
        {
            // A registered Listener takes over completely; nothing below runs, and its result is
            // returned.
            if (Listener != null)
                return Listener.NotificationRecieved(response);

            if (response is Intent)
            {
                var intent = response as Intent;

                try
                {
                    // Intents without the serialized notification extra are not notification
                    // responses.
                    if (intent == null || !intent.HasExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey)) return false;

                    var baseNotification = GrossPlatformNotificationStore.DeserializeBaseNotification(intent.GetStringExtra(GrossPlatformNotificationStore.NotificationExtraInfoKey));
                    // The intent action names what fired: either an ActionType name or a custom
                    // action's own Action string set in CreatePlatformNotificationCompat.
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
                                // For a custom action, the matching entry supplies its ActionType;
                                // no match yields a default pair whose null Value throws, and a
                                // null Actions throws too, so both cases end in the catch as
                                // Unknown.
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
                            // Same tag and Id as the post in Show, so the right notification is
                            // removed.
                            notificationManager.Cancel(baseNotification.NotificationType.ToString(), baseNotification.Id);
                        }

                        // Saves the updated notification, with its trigger time and action, under
                        // LastTriggeredNotificationKey so it can be read after the event.
                        GrossPlatformNotificationStore.SetValue(GrossPlatformNotificationStore.LastTriggeredNotificationKey, baseNotification.SerializeAndSaveIfPersistentBaseNotification());

                        var notificationResponse = new CrossPlatformNotificationResponse
                        {
                            Id = baseNotification.IdAsString(),
                            Type = baseNotification.NotificationType,
                            ActionIdentifier = actionTypeName,
                            ActionTypeName = actionTypeName,
                            ActionType = baseNotification.LastTriggeredAction,
                            ReceivedTimeUtc = baseNotification.ReceivedTimeUtc
                        };

                        // Foreground actions bring up the app's launcher activity, started from
                        // the application context.
                        if (baseNotification.IsLastTriggeredActionForeground())
                        {
                            var applicationContext = AndroidApp.Context;
                            var launchIntent = CreateLaunchIntent(actionTypeName);
                            applicationContext.StartActivity(launchIntent);
                        }

                        // Subscribers must use the message name
                        // "CrossPlatformNotificationResponse" and sender type
                        // CrossPlatformNotificationResponse to receive it.
                        MessagingCenter.Send(notificationResponse, "CrossPlatformNotificationResponse");
                        return true;
                    }
                }
                catch (Exception e)
                {
                    // Any exception while decoding or handling is logged and reported as false.
                    Console.WriteLine("Failed handle notification response: {0}", e.Message);
                    return false;
                }
            }

            // Non-Intent responses and payloads that deserialize to null end here as false.
            return false;
        }
    }
}
