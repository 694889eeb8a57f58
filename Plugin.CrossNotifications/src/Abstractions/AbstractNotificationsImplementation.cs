/*
 * Shared base for platform notification implementations: subclasses supply showing, cancelling and
 * handling of incoming notifications, while this class does the stored-notification lookups
 * through GrossPlatformNotificationStore and keeps the one registered receiver. Stored
 * notifications are addressed by keys built from a type and an id, so the persistence methods need
 * only those two values.
 */
using System;
using Plugin.CrossNotifications.Abstractions;
using Plugin.CrossNotifications.Abstractions.Helpers;

namespace Plugin.CrossNotifications.Abstractions
{
    public abstract class AbstractNotificationsImplementation : ICrossPlatformNotifications
    {
        /// <summary>
        /// Single receiver; each SetNotificationListener call replaces the previous one.
        /// </summary>
        protected CrossPlatformNotificationsReceiver Listener;

        public BaseNotification GetLastTriggeredNotification(bool remove = true)
        {
            var notoification = GrossPlatformNotificationStore.DeserializeAndRetunBaseNotificationData(CrossPlatformNotificationsConstants.LastTriggeredNotificationKey);
            // The stored entry is cleared only when one was found and remove is true, so
            // remove=false lets a later call read the same entry again.
            if(notoification!=null && remove)
            {
                GrossPlatformNotificationStore.ClearValue(CrossPlatformNotificationsConstants.LastTriggeredNotificationKey);
            }
            return notoification;
        }

        public abstract void Cancel(int id, NotificationType type);
        public abstract bool HandleNotificationRecieved(object o);
        public abstract bool Show(BaseNotification notification);
        public abstract bool Show(string title, string body, int id = 0);
        public abstract bool Show(string title, string body, int id, DateTime notifyTime);
        public abstract bool Show(string title, string body, int id, DateTime notifyTime, NotificationType type);

        public BaseNotification GetPersistantBaseNotification(int id, NotificationType type)
        {
            return new BaseNotification(id, type).GetPersistentBaseNotification();
        }

        public void RemovePersistantBaseNotification(int id,NotificationType type)
        {
            new BaseNotification(id, type).ClearPersistentBaseNotification();
            //Cancel the notification as well
            Cancel(id,type);
        }

        public void SetNotificationListener(CrossPlatformNotificationsReceiver listener)
        {
            Listener = listener;
        }
    }
}
