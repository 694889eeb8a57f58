/*
 * Hosts the Xamarin.Forms app on Android. On creation it picks a theme from a string resource,
 * initializes Forms and the shared Android library with App Center settings packed into the
 * bundle, and then loads the portable App. Lifecycle changes are passed on to LannoLixAndroid and
 * the headset manager. File-chooser results and location permission results go back to the webview
 * callbacks, and back presses go to the popup plugin. System UI visibility changes and focus gains
 * queue a delayed message on a static handler, which calls
 * LannoLixAndroid.OnSystemUiVisibilityChanged only while the activity is still reachable.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using LannoLix.Common.Droid;
using LannoLix.Portable;
using Plugin.Permissions;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace LannoLix.Droid
{
    [Activity(Theme = "@style/LaunchTheme", 
        MainLauncher = true, LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity, Android.Views.View.IOnSystemUiVisibilityChangeListener, Xam.Plugin.WebView.Droid.IFileChooserCallback,
        Xam.Plugin.WebView.Droid.IGeoLocationCallback
    {
        /// <summary>
        /// Request code shared by SendIntent and OnActivityResult, so a result is handled only when
        /// both see the same value.
        /// </summary>
        public int FILE_CHOOSER_RESULT_CODE = 1;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first OnResume always passes the 500 ms check.
        /// </summary>
        private DateTime lastResume;
        /// <summary>
        /// Lifecycle calls closer together than this are ignored. For example, a pause 200 ms after
        /// a resume leaves the app in foreground state.
        /// </summary>
        private const int MIN_RESUME_DIFF_MS = 500;

        /// <summary>
        /// Static, but replaced on every OnCreate; it holds only a weak reference to the activity.
        /// </summary>
        private static OnSystemUiVisibilityChangedHandler mHideHandler;
        /// <summary>
        /// Previous visibility flags, kept so the next callback can work out which bits changed.
        /// </summary>
        private StatusBarVisibility mLastSystemUiVis;

        private AudioHeadsetManager headsetManager = new AudioHeadsetManager();

        protected override void OnCreate(Bundle bundle)
        {
            // The theme name is matched by substring. "light" is checked before "dark", so a name
            // containing both takes the light branch. Within a branch, "app" picks the variant
            // with an action bar; for example, "dark_app" gives AppTheme_Common_Dark with
            // ToolbarDark. Any other name falls back to the no-action-bar theme.
            if (Resources.GetString(Resource.String.app_theme).Contains("light"))
            {
                if (Resources.GetString(Resource.String.app_theme).Contains("app"))
                {
                    SetTheme(Resource.Style.AppTheme_Common);
                }
                else
                {
                    SetTheme(Resource.Style.AppTheme_Common_No_Actionbar);
                }
                ToolbarResource = Resource.Layout.Toolbar;
                TabLayoutResource = Resource.Layout.Tabbar;
            }
            else if (Resources.GetString(Resource.String.app_theme).Contains("dark"))
            {
                if (Resources.GetString(Resource.String.app_theme).Contains("app"))
                {
                    SetTheme(Resource.Style.AppTheme_Common_Dark);
                }
                else
                {
                    SetTheme(Resource.Style.AppTheme_Common_No_Actionbar);
                }
                ToolbarResource = Resource.Layout.ToolbarDark;
                TabLayoutResource = Resource.Layout.Tabbar;
            }
            else
            {
                SetTheme(Resource.Style.AppTheme_Common_No_Actionbar);
                ToolbarResource = Resource.Layout.Toolbar;
                TabLayoutResource = Resource.Layout.Tabbar;
            }

            // The theme and toolbar resources are set before base.OnCreate, because Android
            // applies a theme only if it is set before views are created.
            base.OnCreate(bundle);

            // Forms flags must be set before Forms.Init to take effect.
            Forms.SetFlags(new string[] { "CarouselView_Experimental", "IndicatorView_Experimental" });

            Forms.Init(this, bundle);

            // Initialize AppCenter
            try
            {
                // Bundle is null on a fresh start; a new one is made so the App Center settings
                // can always be passed to LannoLixAndroid.Init below.
                if (bundle == null)
                {
                    bundle = new Bundle();
                }

                // If any resource lookup throws, the exception is swallowed and Init gets the
                // bundle with only the keys put so far.
                bundle.PutString(LannoLixAndroid.APPCENTER_APP_ID, Resources.GetString(Resource.String.app_secret));
                bundle.PutBoolean(LannoLixAndroid.APPCENTER_ENABLE_CRASH, Resources.GetBoolean(Resource.Boolean.app_center_enable_crashes));
                bundle.PutBoolean(LannoLixAndroid.APPCENTER_ENABLE_ANALYTICS, Resources.GetBoolean(Resource.Boolean.app_center_enable_analytics));
                bundle.PutBoolean(LannoLixAndroid.APPCENTER_ENABLE_DISTRIBUTION, Resources.GetBoolean(Resource.Boolean.app_center_enable_distribution));
            }
            catch (Exception e)
            {
            }

            FFImageLoading.Transformations.CropTransformation crop = new FFImageLoading.Transformations.CropTransformation();
            FFImageLoading.Transformations.BlurredTransformation blur = new FFImageLoading.Transformations.BlurredTransformation();
            FFImageLoading.Transformations.TintTransformation tint = new FFImageLoading.Transformations.TintTransformation();

            // Gets the bundle that now carries the App Center keys, even on a fresh start.
            LannoLixAndroid.Init(this, bundle);

            LoadApplication(new LannoLix.Portable.App());

            Window.DecorView.SetOnSystemUiVisibilityChangeListener(this);
            mHideHandler = new OnSystemUiVisibilityChangedHandler(this);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                // The Permissions plugin is told first, so its own pending requests complete
                // before the webview is answered.
                PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

                if (permissions.Contains(Android.Manifest.Permission.AccessFineLocation))
                {
                    bool allowedGeolocation = false;
                    // Only grantResults[0] is read, so location is treated as the first permission
                    // in the request. An empty array throws, and the catch below swallows it.
                    if (grantResults[0] == Android.Content.PM.Permission.Granted)
                    {
                        allowedGeolocation = true;
                    }
                    if (geolocationCallback != null)
                    {
                        geolocationCallback.Invoke(geolocationOrigin, allowedGeolocation, false);       // Give or deny location access to webview
                    }
                }
            }
            catch(Exception e)
            {
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        private void UnregisterManagers()
        {
            headsetManager.Stop(this);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Runs only if more than 500 ms have passed since the last recorded resume. For
            // example, with lastResume at t=0, a resume at t=300 ms is skipped and lastResume
            // stays at 0.
            if ((DateTime.Now - lastResume).TotalMilliseconds > MIN_RESUME_DIFF_MS)     // Fix for Android onResume's for dialogs, keyboard
            {
                LannoLixAndroid.SetApplicationStateBackground(false);
                headsetManager.Start(this);

                lastResume = DateTime.Now;
            }

            // Every resume clears all of the app's notifications, whether or not the debounce
            // check passed.
            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CancelAll();
        }

        protected override void OnPause()
        {
            // Uses the same window as OnResume: a pause within 500 ms of a recorded resume keeps
            // foreground state and leaves the headset manager running.
            if ((DateTime.Now - lastResume).TotalMilliseconds > MIN_RESUME_DIFF_MS)     // Fix for Android onResume's for dialogs, keyboard
            {
                LannoLixAndroid.SetApplicationStateBackground(true);
                UnregisterManagers();
            }

            base.OnPause();
        }

        protected override void OnDestroy()
        {
            // Stops the headset manager without any check, even if OnPause already stopped it.
            UnregisterManagers();

            base.OnDestroy();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == FILE_CHOOSER_RESULT_CODE)
            {
                if (Callback != null)
                {
                    // Turns the result code and intent into URIs; a cancelled chooser yields null.
                    // Callback is then cleared so each chooser request gets exactly one answer.
                    Android.Net.Uri[] uri = Android.Webkit.WebChromeClient.FileChooserParams.ParseResult((int)resultCode, data);
                    Callback.OnReceiveValue(uri);

                    Callback = null;
                }
            }
        }

        public override void OnBackPressed()
        {
            // https://github.com/rotorgames/Rg.Plugins.Popup
            if (Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed))
            {
                // SendBackPressed runs base.OnBackPressed itself when no popup is open; this
                // branch only pops the top popup when the stack holds at least one page.
                if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    // Close popup if back button pressed on Android
                    PopupNavigation.Instance.PopAsync();
                }
            }
        }

        // Status bar = time / notifications
        // Navigation bar = 3 or 2 buttons below
        //
        // Fixes issue on Android back button not showing status/nav bars after leaving app (when new popup shown)
        public void OnSystemUiVisibilityChange([GeneratedEnum] StatusBarVisibility visibility)
        {
            // XOR keeps only the bits that changed. If HideNavigation was set and is now cleared,
            // diff has that bit and visibility lacks it, so a refresh is queued.
            StatusBarVisibility diff = mLastSystemUiVis ^ visibility;
            mLastSystemUiVis = visibility;
            if ((diff.HasFlag(StatusBarVisibility.HideNavigation)) && (!visibility.HasFlag(StatusBarVisibility.HideNavigation)))
            {
                // Removing pending what=0 messages first collapses repeated triggers into one
                // message, 300 ms after the latest trigger.
                mHideHandler.RemoveMessages(0);
                mHideHandler.SendEmptyMessageDelayed(0, 300);
            }
        }

        // Fixes issue on Android back button not showing status/nav bars after leaving app (when new popup shown)
        // Enforces popup to never leave navigation bar at bottom when hidden
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            if (hasFocus)
            {
                // Focus gain uses the same debounce; focus loss only cancels a pending message.
                mHideHandler.RemoveMessages(0);
                mHideHandler.SendEmptyMessageDelayed(0, 300);
            }
            else
            {
                mHideHandler.RemoveMessages(0);
            }
        }

        /// <summary>
        /// Set by the webview plugin before SendIntent. Only this class reads it, and it is null
        /// once a result has been delivered.
        /// </summary>
        public Android.Webkit.IValueCallback Callback 
        { 
            private get; 
            set; 
        }

        public void SendIntent(Intent fileChooserIntent)
        {
            StartActivityForResult(fileChooserIntent, FILE_CHOOSER_RESULT_CODE);
        }

        string geolocationOrigin;
        Android.Webkit.GeolocationPermissions.ICallback geolocationCallback;
        /// <summary>
        /// Write-only explicit interface members. The webview stores the origin and callback here,
        /// and OnRequestPermissionsResult uses them later.
        /// </summary>
        string Xam.Plugin.WebView.Droid.IGeoLocationCallback.GeolocationOrigin
        {
            set { geolocationOrigin = value; }
        }
        Android.Webkit.GeolocationPermissions.ICallback Xam.Plugin.WebView.Droid.IGeoLocationCallback.GeolocationCallback
        {
            set { geolocationCallback = value; }
        }
    }

    /// <summary>
    /// Delivers the delayed visibility messages queued by MainActivity and forwards what=0 to
    /// LannoLixAndroid.
    /// </summary>
    class OnSystemUiVisibilityChangedHandler : Handler
    {
        /// <summary>
        /// A weak reference, so the static handler does not keep a destroyed activity alive.
        /// </summary>
        public System.WeakReference weakParent;
        Activity Parent 
        { 
            get 
            { 
                if((weakParent == null) || (!weakParent.IsAlive))
                {
                    return null;
                }

                return weakParent.Target as Activity; 
            } 
        }

        public OnSystemUiVisibilityChangedHandler(Activity activity)
        {
            weakParent = new System.WeakReference(activity);
        }

        public override void HandleMessage(Message msg)
        {
            // Messages are dropped once the activity has been collected, and any message other
            // than 0 is ignored.
            if((Parent != null) && (msg.What == 0))
            {
                LannoLixAndroid.OnSystemUiVisibilityChanged();
            }
        }
    }
}
