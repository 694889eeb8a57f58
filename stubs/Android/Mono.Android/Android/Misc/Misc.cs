// Stand-in for the smaller Android namespaces the app names: Android.Locations (the GPS provider
// is on when StandIn.DeviceState's location service is), Android.Net.Uri, Android.Provider.Settings,
// Android.Webkit, Android.Manifest, Android.Resource, Android.Widget and Android.Nfc.
using System;

namespace Android.Locations
{
    /// <summary>
    /// Each class gives fixed answers or stores what it is given, with no platform service behind
    /// it.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        /// <summary>
        /// Every provider name gets the same answer; Android answers per provider.
        /// </summary>
        public bool IsProviderEnabled(string provider) => StandIn.DeviceState.IsLocationServiceOn;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Webkit
{
    using Android.Content;

    public interface IValueCallback : Runtime.IJavaObject
    {
        void OnReceiveValue(object value);
    }

    public class WebView : Java.Lang.Object
    {
        public static bool WebContentsDebuggingEnabled { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled) => WebContentsDebuggingEnabled = enabled;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public abstract class FileChooserParams : Java.Lang.Object
        {
            /// <summary>The chosen file's uri when the chooser answered OK with data, else null.</summary>
            public static Android.Net.Uri[] ParseResult(int resultCode, Intent data)
            {
                return resultCode == (int)App.Result.Ok && data?.Data != null ? new[] { data.Data } : null;
            }
        }
    }

    public static class GeolocationPermissions
    {
        public interface ICallback : Runtime.IJavaObject
        {
            void Invoke(string origin, bool allow, bool retain);
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    public static class Resource
    {
        public static class Drawable
        {
            public const int IcDialogAlert = 0x01080027;
            public const int IcDialogInfo = 0x0108009b;
        }
    }
}

namespace Android.Widget
{
    /// <summary>Only imported by the app.</summary>
    public class Toast : Java.Lang.Object
    {
    }
}

namespace Android.Nfc
{
    /// <summary>Only imported by the app; the phone has no NFC.</summary>
    public sealed class NfcAdapter : Java.Lang.Object
    {
    }
}
