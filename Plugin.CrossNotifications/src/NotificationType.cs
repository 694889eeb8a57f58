/*
 * Kinds of notification; each value's name forms the start of the storage key for a notification
 * of that kind.
 */
namespace Plugin.CrossNotifications
{
    public enum NotificationType
    {
        Default=0,
        Push=1,
        Geofence=2,
        Beacon=3,
        Debug=4,
        Error=5,
        Silent=6,
        CheckedIn=7,
        Geotag=8,
    }
}
