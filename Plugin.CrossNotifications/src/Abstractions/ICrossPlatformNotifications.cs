using System;

namespace Plugin.CrossNotifications.Abstractions
{
    /// <summary>
    /// Interface for ICrossPlatformNotifications
    /// </summary>
    public interface ICrossPlatformNotifications
    {        
        /// <summary>
        /// Send a notification message
        /// iOS: Does prompt user to allow when not authorized yet.
        /// Android: Must have permissions

        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="body">Body</param>
        /// <param name="id">Id for quick cancel, if already exists it replaces notification</param>
        /// <returns>true if notification was scheduled, false if not authoirzed or wrong</returns>
        bool Show(string title, string body, int id = 0);

        /// <summary>
        /// Send a notification message
        /// iOS: Does prompt user to allow when not authorized yet.
        /// Android: Must have permissions

        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="body">Body</param>
        /// <param name="id">Id for quick cancel, if already exists it replaces notification</param>
        /// <param name="notifyTime">Need notification in future? Set Time.</param>
        /// <returns>true if notification was scheduled, false if not authoirzed or wrong</returns>
        bool Show(string title, string body, int id, DateTime notifyTime);

        /// <summary>
        /// Send a notification message
        /// iOS: Does prompt user to allow when not authorized yet.
        /// Android: Must have permissions

        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="body">Body</param>
        /// <param name="id">Id for quick cancel, if already exists it replaces notification</param>
        /// <param name="notifyTime">Need notification in future? Set Time.</param>
        /// <param name="type">Different types of notification for each platform eg. if type = push android handles it himself while ios needs to use the intent</param>
        /// <returns>true if notification was scheduled, false if not authoirzed or wrong</returns>
        bool Show(string title, string body, int id, DateTime notifyTime, NotificationType type);

        /// <summary>
        /// Shows a local notification
        /// </summary>
        /// <param name="notification"></param>
        /// <returns>successful or not</returns>
        bool Show(BaseNotification notification);
              
        /// <summary>
        /// Cancel a specific scheduled notification
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>        
        void Cancel(int id,NotificationType type);

        /// <summary>
        /// Add Single Listener
        /// </summary>
        /// <param name="listener">A new listener will overwrite the previously registered listener</param>
        void SetNotificationListener(CrossPlatformNotificationsReceiver listener);

        /// <summary>
        /// Handle Notifications that where received some other way
        /// Native Push Notifications for android
        /// Any kind of Local Notifications for iOS
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        bool HandleNotificationRecieved(object o);
        
        /// <summary>
        /// Gets a persisted BaseNotification
        /// See BaseNotification saved by id and type
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        BaseNotification GetPersistantBaseNotification(int id, NotificationType type);

        /// <summary>
        /// Gets the last triggered notification with their IDs
        /// Usefull when app is started from opening the notificaiton or action was triggered from the notificaiton
        /// </summary>
        /// <param name="remove">Whether to remove it from the store so that its not fetched again</param>
        BaseNotification GetLastTriggeredNotification(bool remove=true);

        /// <summary>
        /// Remove a notification from persist store by id and type.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        void RemovePersistantBaseNotification(int id,NotificationType type = NotificationType.Default);
    }

    /// <summary>
    /// Responds when an notification is received
    /// </summary>
    public interface ICrossPlatformNotificationsObserver
    {
        /// <summary>
        /// observer will return true if this notification was consumed/handled, no more processing is done
        /// observer will return false if it wasnt able to process it. Processing continues
        /// </summary>
        /// <param name="notification"></param>
        /// <returns></returns>
        bool NotificationReceived(CrossPlatformNotificationResponse notification);
    }
}
