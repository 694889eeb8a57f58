// Stand-in for Xamarin.Essentials: opening addresses (Launcher, Browser), the app's version
// (AppInfo), the device (DeviceInfo), runtime permissions (Permissions) and the Android start-up
// call (Platform.Init). Opened addresses are kept for the host to show; permissions are answered
// by StandIn.DeviceState.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using StandIn;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// The app's package: the assembly of the activity given to Init.
        /// </summary>
        internal static Assembly AppAssembly { get; private set; }

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            if (activity != null)
                AppAssembly = activity.GetType().Assembly;
        }
    }

    public static class Launcher
    {
        static readonly List<Uri> opened = new List<Uri>();

        /// <summary>
        /// Every address handed to another app so far.
        /// </summary>
        public static IReadOnlyList<Uri> OpenedUris => opened;

        /// <summary>
        /// An absolute address with a scheme can be opened.
        /// </summary>
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri != null && uri.IsAbsoluteUri);

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri)
                throw new ArgumentException("An absolute address is needed", nameof(uri));
            lock (opened)
                opened.Add(uri);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        static readonly List<Uri> opened = new List<Uri>();

        /// <summary>
        /// Every address opened in the browser so far.
        /// </summary>
        public static IReadOnlyList<Uri> OpenedUris => opened;

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri)
                throw new ArgumentException("An absolute address is needed", nameof(uri));
            lock (opened)
                opened.Add(uri);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The app's version, as the manifest of its package says (versionName, versionCode); without
    /// one, the version of the app's assembly.
    /// </summary>
    public static class AppInfo
    {
        public static string VersionString => ManifestValue("versionName") ?? AssemblyVersion.ToString(2);

        public static string BuildString => ManifestValue("versionCode") ?? AssemblyVersion.Build.ToString();

        static Assembly App => Platform.AppAssembly ?? Assembly.GetEntryAssembly();

        static Version AssemblyVersion => App?.GetName().Version ?? new Version(1, 0, 0, 0);

        static string ManifestValue(string name)
        {
            using (var stream = Platform.AppAssembly?.GetManifestResourceStream("AndroidManifest.xml"))
            {
                if (stream == null)
                    return null;
                XNamespace android = "http://schemas.android.com/apk/res/android";
                return (string)XDocument.Load(stream).Root.Attribute(android + name);
            }
        }
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public enum DeviceIdiom
    {
        Unknown,
        Phone,
        Tablet
    }

    public enum DevicePlatform
    {
        Unknown,
        Android,
        iOS
    }

    /// <summary>
    /// The stand-in device: a virtual Android phone on the host's system.
    /// </summary>
    public static class DeviceInfo
    {
        public static DeviceType DeviceType => DeviceType.Virtual;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Manufacturer => "StandIn";

        public static string Model => "Headless " + Environment.OSVersion.Platform;

        public static Version Version => Environment.OSVersion.Version;

        public static string VersionString => Version.ToString();
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        /// <summary>
        /// A runtime permission, answered by the device under its name.
        /// </summary>
        public abstract class BasePermission
        {
            protected abstract string DeviceName { get; }

            public virtual Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(DeviceState.IsPermissionGranted(DeviceName) ? PermissionStatus.Granted : PermissionStatus.Denied);

            /// <summary>
            /// The person answers as the device says.
            /// </summary>
            public virtual Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class LocationWhenInUse : BasePermission
        {
            protected override string DeviceName => "Location";
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();
    }
}
