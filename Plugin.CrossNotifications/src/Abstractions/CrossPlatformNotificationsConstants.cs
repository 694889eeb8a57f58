/*
 * Holds the fixed string keys and message names shared between the plugin's parts, plus a default
 * notification id.
 */
namespace Plugin.CrossNotifications.Abstractions
{
    public static class CrossPlatformNotificationsConstants
    {
        public const string NotificationExtraInfoKey = "NotificationExtraInfoKey";
        public const string NotificationIdKey = "NotificationIdKey";
        public const string NotificationCategoryKey = "NotificationCategoryKey";
        /// <summary>
        /// Store key under which the last triggered notification is read, and optionally cleared,
        /// by GetLastTriggeredNotification.
        /// </summary>
        public const string LastTriggeredNotificationKey = "LastTriggeredNotificationKey";
        
        public const string NotificationResponseMessage = "CrossPlatformNotificationResponse";
        public const string NotificationMessage = "CrossPlatformNotificationMessage";
        public const string NotificationIntentAction = "NotificationIntentAction";

        public const int NotificationDefaultId = 42;


    }
}
