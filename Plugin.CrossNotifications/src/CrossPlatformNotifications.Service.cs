/*
 * Background IntentService that forwards intents carrying a notification extra to
 * CrossPlatformNotifications.Current.HandleNotificationRecieved, with each OnHandleIntent run on a
 * worker thread, one intent at a time.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;

namespace Plugin.CrossNotifications
{
    [global::Android.App.Service]
    public class CrossPlatformNotificationsIntentService : IntentService
    {
        /// <summary>
        /// IntentService uses this name for its worker thread.
        /// </summary>
        public CrossPlatformNotificationsIntentService() : base("NotificationsIntentService")
        {

        }

      
        protected override void OnHandleIntent(Intent intent)
        {
           
            System.Console.WriteLine("perform some long running work");

            if (intent.HasExtra("NotificationExtraInfoKey"))
            {
                CrossPlatformNotifications.Current.HandleNotificationRecieved(intent);
            }


            System.Console.WriteLine("work complete");
        }
    }
}
