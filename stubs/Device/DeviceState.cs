// Stand-in: the phone itself. Holds what the real device would report (granted permissions,
// Bluetooth and location services, the GPS position, the compass heading, a plugged headset,
// the battery); the launcher's commands and the tests set it, the plugin stand-ins read it.
using System;
using System.Collections.Concurrent;

namespace StandIn
{
    public static class DeviceState
    {
        static readonly ConcurrentDictionary<string, bool> permissions = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Whether the person grants the permission when asked (granted unless set otherwise).</summary>
        public static bool IsPermissionGranted(string permission) => !permissions.TryGetValue(permission, out var granted) || granted;

        public static void SetPermission(string permission, bool granted) => permissions[permission] = granted;

        public static bool IsBluetoothOn { get; set; } = true;

        public static bool IsLocationServiceOn { get; set; } = true;

        public static double? Latitude { get; private set; }

        public static double? Longitude { get; private set; }

        public static event EventHandler LocationChanged;

        public static void SetLocation(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            LocationChanged?.Invoke(null, EventArgs.Empty);
        }

        public static double Heading { get; private set; }

        public static event EventHandler HeadingChanged;

        public static void SetHeading(double heading)
        {
            Heading = heading;
            HeadingChanged?.Invoke(null, EventArgs.Empty);
        }

        public static bool IsHeadsetPlugged { get; private set; }

        public static event EventHandler HeadsetChanged;

        public static void SetHeadset(bool plugged)
        {
            IsHeadsetPlugged = plugged;
            HeadsetChanged?.Invoke(null, EventArgs.Empty);
        }

        public static double BatteryLevel { get; set; } = 1.0;

        public static bool IsPowerSaveModeOn { get; set; }

        /// <summary>Folder where the app's files and settings are kept between runs.</summary>
        public static string DataFolder { get; set; } =
            Environment.GetEnvironmentVariable("LANNOLIX_DATA") ??
            System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lannolix-device");
    }
}
