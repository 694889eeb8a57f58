/*
 * Static Android entry point for the shared LannoLix code. Init is meant to run at activity
 * startup: it sets up the animation, popup, image, Essentials, cached-image and web view
 * libraries. It then optionally starts App Center using settings read from the supplied bundle.
 * The remaining members forward to LannoLixImpl, which holds the beacon handling, debug messages,
 * background state and headset flag.
 */
using Android.Content;
using Android.OS;
using Lottie.Forms.Droid;
using Plugin.Beacon;
using Plugin.CrossNotifications;
using Rg.Plugins.Popup;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xam.Plugin.WebView.Droid;
using Xamarin.Essentials;
using Platform = Xamarin.Essentials.Platform;
using FFImageLoading;
using FFImageLoading.Config;
using FFImageLoading.Forms.Platform;
using Rox;
using LannoLix.Common;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace LannoLix.Common.Droid
{
    public static class LannoLixAndroid
    {
        public static void Init(Context activity = null, Bundle bundle = null, Assembly resourceAssembly = null)
        {
            AnimationViewRenderer.Init();
            Popup.Init(activity, bundle);
            // Placeholders are not transformed, and disk cache duration is not taken from HTTP
            // headers. The header and read timeouts are set to 10 and 30.
            ImageService.Instance.Initialize(new Configuration { TransformPlaceholders = false, TryToReadDiskCacheDurationFromHttpHeaders = false, HttpHeadersTimeout = 10, HttpReadTimeout = 30 });
            // The context is cast to an Activity, so a non-Activity context reaches Platform.Init
            // as null.
            Platform.Init(activity as Android.App.Activity, bundle);
            CachedImageRenderer.Init(false);
            var videoRenderer = new VideoRenderer();
            FormsWebViewRenderer.Initialize();
            // Any exception during App Center setup is swallowed, so a bad configuration leaves
            // the app running without telemetry.
            try
            {
                if (bundle != null && bundle.ContainsKey(APPCENTER_APP_ID))
                {
                    var appcenterid = bundle.GetString(APPCENTER_APP_ID);
                    // A value that parses as a GUID is rewritten in its canonical form. For
                    // example, a braced or uppercase id becomes lowercase and hyphenated without
                    // braces.
                    if (!string.IsNullOrEmpty(appcenterid) && Guid.TryParse(appcenterid, out Guid appcenteridout))
                        appcenterid = appcenteridout.ToString();
                    // GetBoolean gives false for a missing key, so crash reporting and analytics
                    // stay off unless enabled explicitly.
                    var appcenterenablecrash = bundle.GetBoolean(APPCENTER_ENABLE_CRASH);
                    var appcenterenableanalytics = bundle.GetBoolean(APPCENTER_ENABLE_ANALYTICS);
                    var appcenterenabledistribution = bundle.GetBoolean(APPCENTER_ENABLE_DISTRIBUTION);
                    if (!string.IsNullOrWhiteSpace(appcenterid))
                    {
                        // Starts both services, then turns each on or off according to its flag.
                        // The enable calls are not awaited.
                        AppCenter.Start(appcenterid, typeof(Crashes), typeof(Analytics));
                        Crashes.SetEnabledAsync(appcenterenablecrash);
                        Analytics.SetEnabledAsync(appcenterenableanalytics);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Bundle keys read by Init. Callers pass values under these names.
        /// </summary>
        public static string APPCENTER_APP_ID = "appcenter_app_id";
        public static string APPCENTER_ENABLE_CRASH = "appcenter_enable_crash";
        public static string APPCENTER_ENABLE_ANALYTICS = "appcenter_enable_analytics";
        public static string APPCENTER_ENABLE_DISTRIBUTION = "appcenter_enable_distribution";

        public static void InitializeBeaconManager(Action<string, string> action)
        {
            LannoLixImpl.InitializeBeaconManager(action);
        }
        public static void ShowNotification(string title, string message)
        {
            CrossPlatformNotifications.Current.Show(title, message, 0);
        }

        public static void ShowDebugMessage(string message)
        {
            LannoLixImpl.HandleNativeDebugMessage(message);
        }

        public static async Task<bool> HandleBackgroundBeaconRegionResult(string RegionName, string uuid, ushort? major, ushort? minor, bool entering)
        {
            // A null major or minor is passed through to the region unchanged.
            var region = new BeaconRegion(RegionName, uuid, major, minor);
            return await LannoLixImpl.HandleBeaconRegionResult(region, entering);
        }

        public static void SetApplicationStateBackground(bool AppIsInBackground)
        {
            // Forwards only when the state actually changes, so repeated reports of the same state
            // do nothing.
            if (AppIsInBackground != LannoLixImpl.AppIsInBackground)
                LannoLixImpl.SetApplicationStateBackground(AppIsInBackground);
        }
        public static void OnSystemUiVisibilityChanged()
        {
            LannoLixImpl.OnSystemUiVisibilityChanged();
        }
        /// <summary>
        /// Storage lives in LannoLixImpl, so reads and writes here share state with the shared
        /// code.
        /// </summary>
        public static bool IsAudioHeadsetConnected { get => LannoLixImpl.IsAudioHeadsetConnected; set => LannoLixImpl.IsAudioHeadsetConnected = value; }
    }
}
