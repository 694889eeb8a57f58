/*
 * Implements the shared app-dependency interface on Android, mostly as thin wrappers over the
 * activity tracked by the current-activity plugin or over the application context. The window
 * methods read the current window flags or decor-view visibility bits, change only their own bits,
 * write the result back so other bits survive, and branch on API level; each hide/show pair clears
 * exactly what its partner sets. The settings-page requests build intents, start them only when a
 * handler resolves, and report whether one was started. The Bluetooth and GPS checks call these
 * requests when asked to turn a feature on. Device queries cover orientation, power saving, screen
 * metrics and package name.
 */
using System;
using System.Net.NetworkInformation;
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Locations;
using Android.Net;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.OS;
using Plugin.Geofence;
using Plugin.Geofence.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using LannoLix.Common.Helpers;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(LannoLix.Common.Droid.Helpers.AppDependencyImplementation))]
namespace LannoLix.Common.Droid.Helpers
{
    /// <summary>
    /// The assembly-level Dependency attribute registers this type with the Xamarin.Forms
    /// DependencyService, so shared code reaches it through IAppDependencyService without
    /// referencing Android types.
    /// </summary>
    internal class AppDependencyImplementation : IAppDependencyService
    {
        public void HideStatusBar()
        {
            // The Activity is dereferenced directly, so this throws if the plugin has no current
            // activity.
            var activity = CrossCurrentActivity.Current.Activity;
            var _window = activity.Window;
            // Below API 16 the older window-attribute fullscreen flag is set instead of the
            // decor-view bit; the attributes must be assigned back for the window to apply the
            // change.
            if ((int)Build.VERSION.SdkInt < 16)
            {
                var attrs = _window.Attributes;
                attrs.Flags |= WindowManagerFlags.Fullscreen;
                _window.Attributes = attrs;
            }
            else
            {
                var uiOptions = _window.DecorView.SystemUiVisibility;

                // Cast to int so the SystemUiFlags bit can be OR-ed into the StatusBarVisibility
                // value, keeping any bits already set, such as navigation hiding.
                var flags = (int)uiOptions;

                flags |= (int)SystemUiFlags.Fullscreen;

                _window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }


        }

        public void ShowStatusBar()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            var _window = activity.Window;
            if ((int)Build.VERSION.SdkInt < 16)
            {
                var attrs = _window.Attributes;
                attrs.Flags &= ~WindowManagerFlags.Fullscreen;
                _window.Attributes = attrs;
            }
            else
            {
                var uiOptions = _window.DecorView.SystemUiVisibility;

                var flags = (int)uiOptions;

                // Only the fullscreen bit is cleared, so a navigation bar hidden by
                // HideNavigationBar stays hidden.
                flags &= ~(int)SystemUiFlags.Fullscreen;

                _window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }
        }

        public void HideNavigationBar()
        {

            if ((int)Build.VERSION.SdkInt >= 16)
            {

                var _window = CrossCurrentActivity.Current.Activity.Window;
                var uiOptions = _window.DecorView.SystemUiVisibility;

                var flags = (int)uiOptions;

                // The layout flags keep content laid out as if the bars were hidden, so the view
                // does not jump when they reappear; ImmersiveSticky lets a swipe reveal the bars
                // briefly before they hide again.
                flags |= (int)(
                    SystemUiFlags.LayoutStable
                    | SystemUiFlags.LayoutHideNavigation  //Hide and Resize the screen to accomodate everything other than Navigation Bar  
                    | SystemUiFlags.LayoutFullscreen  //Continue to use full screen without resizing  
                    | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation
                    | SystemUiFlags.Immersive
                    | SystemUiFlags.ImmersiveSticky);

                _window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }
            else
            {
                // Below API 16 only the status bar is hidden.
                HideStatusBar();
            }

        }

        public void ShowNavigationBar()
        {

            if ((int)Build.VERSION.SdkInt >= 16)
            {

                var _window = CrossCurrentActivity.Current.Activity.Window;
                var uiOptions = _window.DecorView.SystemUiVisibility;

                var flags = (int)uiOptions;

                // Clears the same set that HideNavigationBar sets, Fullscreen included, so this
                // also brings back the status bar.
                flags &= ~(int)(
                    SystemUiFlags.LayoutStable
                    | SystemUiFlags.LayoutHideNavigation
                    | SystemUiFlags.LayoutFullscreen
                    | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation
                    | SystemUiFlags.Immersive
                    | SystemUiFlags.ImmersiveSticky);

                _window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }
            else
            {
                ShowStatusBar();
            }
        }

        public void SetNavigationBarColor(Color color)
        {
            // Below API 21 nothing changes; from 21 on, the navigation bar and the status bar get
            // the same color.
            if ((int)Build.VERSION.SdkInt >= 21) // 21 equals Android Lollipop
            {
                CrossCurrentActivity.Current.Activity.Window.SetNavigationBarColor(color.ToAndroid());
                CrossCurrentActivity.Current.Activity.Window.SetStatusBarColor(color.ToAndroid());
            }
        }

        public void KeepScreenOn()
        {
            var window = CrossCurrentActivity.Current.Activity.Window;
            var attributes = window.Attributes;
            // While this flag is set the screen stays on as long as this window is visible;
            // ResetKeepScreenOn clears only this flag.
            attributes.Flags |= WindowManagerFlags.KeepScreenOn;
            window.Attributes = attributes;
        }

        public void ResetKeepScreenOn()
        {
            var window = CrossCurrentActivity.Current.Activity.Window;
            var attributes = window.Attributes;
            attributes.Flags &= ~WindowManagerFlags.KeepScreenOn;
            window.Attributes = attributes;
        }

        public DeviceOrientations GetOrientation()
        {
            Context context = Android.App.Application.Context;
            // Undefined is returned only when there is no application context; any configuration
            // other than Landscape is reported as Portrait.
            if (context == null)
                return DeviceOrientations.Undefined;
            // Rotation is measured from the display's natural orientation, so the configuration
            // orientation is used, which already accounts for it.
            if (context.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
                return DeviceOrientations.Landscape;
            else
                return DeviceOrientations.Portrait;
        }

        public bool IsPowerSaveModeEnabled()
        {
            Context context = Android.App.Application.Context;
            if (context == null)
                return false;
            PowerManager pm = (PowerManager)context.GetSystemService(Context.PowerService);
            // The API check comes first, so IsPowerSaveMode is never read below API 21, where
            // false is returned.
            if ((int)Build.VERSION.SdkInt >= 21 && pm.IsPowerSaveMode)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when an intent resolved and was started, not when the user actually
        /// exempts the app.
        /// </summary>
        public bool RequestIgnoreBatteryOptimalization()
        {
            Activity activity = CrossCurrentActivity.Current.Activity;
            if (activity != null)
            {
                Intent intent = new Intent();
                intent.AddCategory("android.intent.category.DEFAULT");
                intent.SetData(Android.Net.Uri.Parse("package:" + activity.PackageName));
                // These flags start the settings screen in a fresh task that is kept out of
                // history and out of the recents list.
                intent.AddFlags(ActivityFlags.NewTask);
                intent.AddFlags(ActivityFlags.ClearTask);
                intent.AddFlags(ActivityFlags.NoHistory);
                intent.AddFlags(ActivityFlags.ExcludeFromRecents);

                // From API 23 the optimization list is tried first, falling back to the per-app
                // request action if nothing handles it; on 22 the battery saver screen is used;
                // below 22 no action is set and the resolve check decides.
                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    intent.SetAction(Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
                    if (intent.ResolveActivity(activity.PackageManager) == null)
                        intent.SetAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
                }
                else if ((int)Build.VERSION.SdkInt >= 22)
                {
                    intent.SetAction("android.settings.BATTERY_SAVER_SETTINGS");

                }

                if (intent.ResolveActivity(activity.PackageManager) != null)
                {
                    activity.StartActivity(intent);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reports true whenever a current activity exists, without checking that a location
        /// settings screen resolves as RequestLocationSettingsPage does.
        /// </summary>
        public bool CanRequestLocationSettingsPage()
        {
            Activity activity = CrossCurrentActivity.Current.Activity;
            if (activity != null)
            {
                return true;
            }
            return false;
        }

        public bool RequestLocationSettingsPage()
        {
            Activity activity = CrossCurrentActivity.Current.Activity;
            if (activity != null)
            {
                Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                // The resolve check prevents an ActivityNotFoundException when no app handles the
                // action; a new intent with the same action is then started.
                if (intent.ResolveActivity(activity.PackageManager) != null)
                {
                    activity.StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
                    return true;
                }
            }
            return false;
        }

        public bool RequestBluetoothSettingsPage()
        {
            Activity activity = CrossCurrentActivity.Current.Activity;
            if (activity != null)
            {
                // ActionRequestEnable opens the system prompt that asks the user to turn Bluetooth
                // on, not a full settings page.
                Intent intent = new Intent(BluetoothAdapter.ActionRequestEnable);
                if (intent.ResolveActivity(activity.PackageManager) != null)
                {
                    activity.StartActivity(new Intent(BluetoothAdapter.ActionRequestEnable));
                    return true;
                }
            }
            return false;
        }

        public bool IsBluetoothEnabled(bool turnOn)
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            // When the default adapter is null, the adapter is looked up through the Bluetooth
            // system service; with no adapter at all, Bluetooth counts as disabled.
            if (adapter == null && (int)Build.VERSION.SdkInt >= 17 && Android.App.Application.Context != null)
            {
                var manager = (BluetoothManager)Android.App.Application.Context.GetSystemService(Context.BluetoothService);
                adapter = manager.Adapter;
            }

            var isEnabled = adapter != null ? adapter.IsEnabled : false;

            // The prompt is only shown; the value returned is the state before it, so callers must
            // check again afterwards.
            if (!isEnabled && turnOn)
            {
                this.RequestBluetoothSettingsPage();
            }
            return isEnabled;
        }

        public bool IsGPSLocationEnabled(bool turnOn)
        {
            Context context = Android.App.Application.Context;
            // Without an application context GPS is reported as enabled and no settings page is
            // requested.
            if (context == null)
                return true;

            global::Android.Locations.LocationManager locMan = (global::Android.Locations.LocationManager)context.GetSystemService(Context.LocationService);

            bool gpsEnabled = false;
            // Any exception from the provider query is swallowed and GPS is then treated as
            // disabled.
            try { gpsEnabled = locMan.IsProviderEnabled(LocationManager.GpsProvider); } catch { }

            // The settings page is only opened; the value returned is still the state before it.
            if (!gpsEnabled & turnOn)
                this.RequestLocationSettingsPage();

            return gpsEnabled;
        }
        /// <summary>
        /// Android has no check here; the callback runs synchronously with true before this method
        /// returns.
        /// </summary>
        public void iOSCheckNotificationPermission(Action<bool> callback)
        {            
            callback(true);
        }

        public DeviceScreenInfo ScreenInfo
        {
            get
            {
                Context context = Android.App.Application.Context;
                if (context == null)
                {
                    // Without an application context the system resources' metrics are used, with
                    // zeros for any value that is missing.
                    DisplayMetrics scDisplayMetrics = Android.Content.Res.Resources.System.DisplayMetrics;
                    return new DeviceScreenInfo(scDisplayMetrics?.WidthPixels ?? 0, scDisplayMetrics?.HeightPixels ?? 0, scDisplayMetrics?.Density ?? 0);
                }

                DisplayMetrics displayMetrics = new DisplayMetrics();
                global::Android.Views.IWindowManager windowManager = context.GetSystemService(Context.WindowService).JavaCast<global::Android.Views.IWindowManager>();
                // GetRealMetrics reports the full display size, including areas covered by system
                // bars; Density is the dp-to-pixel scale, so 2.0 means 100 dp spans 200 px.
                windowManager.DefaultDisplay.GetRealMetrics(displayMetrics);

                return new DeviceScreenInfo(displayMetrics?.WidthPixels ?? 0, displayMetrics?.HeightPixels ?? 0, displayMetrics?.Density ?? 0);

            }
        }

        public string PackageName 
        {
            get { return Android.App.Application.Context.PackageName; }
        }

        public void EnableWebViewDebugging()
        {
            // Applies process-wide to every WebView in the app, making their contents inspectable
            // by remote debugging tools.
            Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);            
        }

        public static void Init()
        {

        }

        public void EnableUILightMode()
        {
            
        }

        public void EnableUIDarkMode()
        {
            
        }
    }
}
