/*
 * Base for platform receivers, with a static observer list shared by every subclass and instance.
 * Subclasses turn a raw platform object into a CrossPlatformNotificationResponse and pass it to
 * NotificationReceived, which fans it out to all subscribers.
 */
using System;
using System.Collections.Generic;

namespace Plugin.CrossNotifications.Abstractions
{
    public abstract class CrossPlatformNotificationsReceiver
    {
        private static readonly List<ICrossPlatformNotificationsObserver> Observers = new List<ICrossPlatformNotificationsObserver>();


        public abstract bool NotificationRecieved(object response);

        public static void Subscribe(ICrossPlatformNotificationsObserver observer)
        {
            if (observer == null) throw new ArgumentNullException("observer");
            // Subscribing the same observer twice is ignored.
            if (!Observers.Contains(observer)) Observers.Add(observer);
        }

        public static void UnSubscribe(ICrossPlatformNotificationsObserver observer)
        {
            if (observer == null) throw new ArgumentNullException("observer");
            if (Observers.Contains(observer)) Observers.Remove(observer);
        }

        protected static bool NotificationReceived(CrossPlatformNotificationResponse notification)
        {
            if (notification == null) throw new ArgumentNullException("notification");
            var returnValue = false;
            // Iterates a snapshot so observers may subscribe or unsubscribe while being called;
            // every observer runs, and the result is true if any one of them returned true.
            foreach (var observer in Observers.ToArray())
            {
                var temp = observer.NotificationReceived(notification);
                if (!returnValue) returnValue = temp;
            }
            return returnValue;
        }
    }
}
