/*
 * Turns a BaseNotification into XML text and back through one shared XmlSerializer, and reads,
 * writes and removes that text in a private preferences file named "Plugin.CrossNotifications".
 * SerializeAndSaveIfPersistentBaseNotification joins the two halves: it always returns the XML,
 * but stores it under the notification's IdAsString key only when IsPersistent is set.
 * DeserializeAndRetunBaseNotificationData reads a key back through the string extension, so a
 * missing key gives null. Every write opens a new editor and commits it before returning.
 */
using System.IO;
using System.Xml.Serialization;
using Android.Content;
using AndroidApp = Android.App.Application;

namespace Plugin.CrossNotifications.Abstractions.Helpers
{
    /// <summary>
    /// Keeps notifications as XML in the app's shared preferences: the persistent ones under
    /// "{Type}{Id}" and the last triggered one under LastTriggeredNotificationKey.
    /// </summary>
    public static class GrossPlatformNotificationStore
    {
        public const string NotificationExtraInfoKey = CrossPlatformNotificationsConstants.NotificationExtraInfoKey;
        public const string LastTriggeredNotificationKey = CrossPlatformNotificationsConstants.LastTriggeredNotificationKey;

        const string PreferencesName = "Plugin.CrossNotifications";
        /// <summary>
        /// ReceivedTimeUtc is left out: its setter is internal, which XmlSerializer refuses.
        /// </summary>
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(BaseNotification), IgnoreReceivedTime());

        static XmlAttributeOverrides IgnoreReceivedTime()
        {
            var overrides = new XmlAttributeOverrides();
            overrides.Add(typeof(BaseNotification), nameof(BaseNotification.ReceivedTimeUtc), new XmlAttributes { XmlIgnore = true });
            return overrides;
        }

        /// <summary>
        /// Fetched again on every use rather than cached, so each call goes through the current
        /// application context.
        /// </summary>
        static ISharedPreferences Preferences => AndroidApp.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);

        public static string SerializeLocalNotification(BaseNotification notification)
        {
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, notification);
                // The XML declaration in this text names UTF-16, because a StringWriter reports
                // UTF-16 as its encoding to the serializer.
                return writer.ToString();
            }
        }

        /// <summary>
        /// Null for null or empty text.
        /// </summary>
        public static BaseNotification DeserializeBaseNotification(this string serialized)
        {
            if (string.IsNullOrEmpty(serialized))
                return null;
            using (var reader = new StringReader(serialized))
            {
                // Non-empty text that is not well-formed XML of this shape makes Deserialize throw
                // InvalidOperationException rather than return null.
                return (BaseNotification)serializer.Deserialize(reader);
            }
        }

        public static string SerializeAndSaveIfPersistentBaseNotification(BaseNotification notification)
        {
            var serialized = SerializeLocalNotification(notification);
            // Non-persistent notifications still come back serialized for the caller; only
            // persistent ones are written to preferences.
            if (notification.IsPersistent)
                SetValue(notification.IdAsString(), serialized);
            return serialized;
        }

        /// <summary>
        /// Null when nothing is stored under the key.
        /// </summary>
        public static BaseNotification DeserializeAndRetunBaseNotificationData(string key)
        {
            return Preferences.GetString(key, null).DeserializeBaseNotification();
        }

        public static void SetValue(string key, string value)
        {
            Preferences.Edit().PutString(key, value).Commit();
        }

        public static void ClearValue(string key)
        {
            Preferences.Edit().Remove(key).Commit();
        }
    }
}
