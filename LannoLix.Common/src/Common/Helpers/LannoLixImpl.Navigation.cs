using Forum.Models.AppConfig;
using Forum.Models.Guide;
using LannoLix.BeaconGuide;
using LannoLix.Common.Data;
using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Models;
using LannoLix.Portable;
using LannoLix.Portable.Controls;
using LannoLix.Portable.Views;
using LannoLix.Util.Helpers;
using Plugin.Beacon;
using Plugin.CrossNotifications;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Popups.Models;
using Popups.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Page = Xamarin.Forms.Page;

namespace LannoLix.Common
{
    /// <summary>
    /// Navigation, dialogs, monitoring checks, nearby content, notifications, background beacons
    /// and debug messages.
    /// </summary>
    public static partial class LannoLixImpl
    {
        #region Navigation

        /// <summary>
        /// Pushes the page on the navigation of parent (a modal navigation page when parent has no
        /// stack and useNavigationPage is set), with the back title and navigation bar asked for.
        /// </summary>
        public static async Task NavigateToPageAsync(Page parent, Page page, string backButtonTitle = null, bool animated = true, bool useNavigationPage = false, bool showNavigationBar = true)
        {
            if (parent == null || page == null)
                return;
            NavigationPage.SetHasNavigationBar(page, showNavigationBar);
            LannoLixNavigationPage.SetBackButtonTitle(parent, page, backButtonTitle);
            if (parent is NavigationPage || parent.Navigation.NavigationStack.Count > 0)
                await parent.Navigation.PushAsync(page, animated);
            else if (useNavigationPage && (AppInstance?.MainPage as RootPage)?.PageStyle is PageStyleModel style)
                await parent.Navigation.PushModalAsync(new LannoLixNavigationPage(page, style, backButtonTitle, !showNavigationBar), animated);
            else
                await parent.Navigation.PushModalAsync(page, animated);
        }

        /// <summary>
        /// Pushes the page on the current detail page of the root page.
        /// </summary>
        public static Task NavigateToPageAsync(Page page, string backButtonTitle, bool animated, bool useNavigationPage, bool showNavigationBar)
        {
            return NavigateToPageAsync((AppInstance?.MainPage as RootPage)?.Detail, page, backButtonTitle, animated, useNavigationPage, showNavigationBar);
        }

        public static async Task NavigateCloseTopPageAsync()
        {
            var navigation = ((AppInstance?.MainPage as RootPage)?.Detail ?? AppInstance?.MainPage)?.Navigation;
            if (navigation == null)
                return;
            if (navigation.ModalStack.Count > 0)
                await navigation.PopModalAsync();
            else if (navigation.NavigationStack.Count > 1)
                await navigation.PopAsync();
        }

        /// <summary>
        /// Opens the guide of the current venue on parent's navigation.
        /// </summary>
        public static async Task OpenGuide(Page parent, PageConfig guidesPageInfo, string guideAction, Exhibition exhibition = null)
        {
            if (!(CurrentAppConfig is VenueConfiguration venue))
                return;
            // The route chosen, or none for the free guide.
            SelectedGuideExhibition = exhibition;
            // The guide's map: the venue's map for the exhibition (the only one, or none).
            var maps = await DisplayMapHelper.UpdateDisplayeMaps(null, ContentLanguage?.Id, ContentAudience?.Id, exhibition?.Id, true);
            // A route is guided on its own map: without it the guide is not opened, and the user may try again.
            if (exhibition != null && maps?.Count != 1)
            {
                var result = await DisplayStatusDialogAsync(new ForumWebApiResponse { AppStatus = maps == null ? LannoLixStatus.NotReachable : LannoLixStatus.RequestFailed });
                if (result.Retry)
                    await OpenGuide(parent, guidesPageInfo, guideAction, exhibition);
                return;
            }
            await NavigateToPageAsync(parent, new GuideCarouselPage(venue, guidesPageInfo, guideAction, exhibition), null, true, true, false);
            // The guide opens on the detail's stack, under a modal guide landing page: close it.
            if (parent?.Navigation.ModalStack.LastOrDefault() is Pages.SingleGuidePage)
                await parent.Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// Opens or closes the menu; true when that changed it.
        /// </summary>
        public static bool ShowMenu(bool show)
        {
            if (!(AppInstance?.MainPage is RootPage rootPage) || rootPage.IsPresented == show)
                return false;
            rootPage.IsPresented = show;
            return true;
        }

        /// <summary>
        /// Whether the address is an absolute one on the base URL's host and port; the web views
        /// keep only such links and hand the others to the device.
        /// </summary>
        public static bool IsOnBaseUrlHost(string url, string baseUrl)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Authority.Equals(new Uri(baseUrl).Authority, StringComparison.OrdinalIgnoreCase);
        }

        public static bool OpenUrlInBrowser(Uri url)
        {
            return OpenUrlInBrowser(url?.ToString());
        }

        public static bool OpenUrlInBrowser(string url)
        {
            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
                return false;
            Device.BeginInvokeOnMainThread(async () => await Xamarin.Essentials.Browser.OpenAsync(uri));
            return true;
        }

        public static void PageHasiOSSafeAreaOffset(Page page)
        {
            page?.On<iOS>().SetUseSafeArea(PagesHasiOSSafeAreaOffset);
        }

        public static void OnSystemUiVisibilityChanged()
        {
            var appDependency = DependencyService.Get<IAppDependencyService>();
            if (RootConfiguration?.FullScreenApp == true && appDependency != null)
            {
                appDependency.HideStatusBar();
                appDependency.HideNavigationBar();
            }
        }

        /// <summary>
        /// A loading popup in the colours of the current configuration.
        /// </summary>
        public static LoadingPopupPage GetConfigThemedLoadingPage(string message)
        {
            var config = CurrentAppConfig ?? RootConfiguration;
            return DialogUtils.LoadingScreenPopup(message, config?.ColorNavigationBarTitle ?? "", config?.ColorPrimary ?? "", 0.8, config?.ColorAccent ?? "");
        }

        /// <summary>
        /// Shows what went wrong with a failed request; the user may ask to try again (Retry).
        /// </summary>
        public static async Task<ForumWebApiResponse> DisplayStatusDialogAsync(ForumWebApiResponse response)
        {
            if (response == null || response.Success)
                return response;

            var message = TextRes.Dialog_Alert_App_Error_MESSAGE;
            var canRetry = false;
            switch (response.AppStatus)
            {
                case LannoLixStatus.NoConnection:
                case LannoLixStatus.NotReachable:
                case LannoLixStatus.ConnectionTimeout:
                    message = TextRes.Dialog_Alert_No_Connection_MESSAGE;
                    canRetry = true;
                    break;
                case LannoLixStatus.RequestCanceled:
                    return response;
            }
            if (IsAppInTestMode)
                message += "\n" + response;

            var choice = await DialogUtils.DisplayAlert(TextRes.Dialog_Error_TITLE, message, canRetry ? TextRes.Label_TryAgain : TextRes.Label_OK, canRetry ? TextRes.Label_CANCEL : "");
            response.Retry = canRetry && choice == SelectionType.Positive;
            return response;
        }

        public static bool IsCheckingMonitoringService { get; private set; }

        /// <summary>
        /// Asks the user to turn on what the venue's guide needs: Bluetooth for beacons, the
        /// location service and permission for GPS displays, and power save off.
        /// </summary>
        public static async Task CheckMonitoringServices(Page page)
        {
            var device = DependencyService.Get<IAppDependencyService>();
            if (IsCheckingMonitoringService || device == null || !(CurrentAppConfig is VenueConfiguration))
                return;
            IsCheckingMonitoringService = true;
            try
            {
                if (GuideConfiguration?.Beacons?.Any() == true && !device.IsBluetoothEnabled(false))
                    await PopupNavigation.Instance.PushAsync(DialogUtils.BluetoothRequiredDialog());
                else if (GuideConfiguration?.GpsLocations?.Any() == true && !device.IsGPSLocationEnabled(false))
                    await PopupNavigation.Instance.PushAsync(DialogUtils.EnableLocationDialog());
                else if (GuideConfiguration != null && await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) != PermissionStatus.Granted)
                    await PopupNavigation.Instance.PushAsync(DialogUtils.OpenAppSettingsDialog(TextRes.Dialog_Permission_TITLE, TextRes.Dialog_Permission_Denied_MESSAGE));
                else if (device.IsPowerSaveModeEnabled())
                    await DialogUtils.DisplayAlert(TextRes.Dialog_Alert_TITLE, Device.RuntimePlatform == Device.iOS ? TextRes.Dialog_Alert_TurnOffPowerSaveMessageiOS : TextRes.Dialog_Alert_TurnOffPowerSaveMessageAndroid);
            }
            catch (Exception e)
            {
                ShowDebugMessage($"CheckMonitoringServices: {e.Message}", Constants.DEBUG_FLAGS.APP_ERROR, false);
            }
            finally
            {
                IsCheckingMonitoringService = false;
            }
        }

        #endregion

        #region Nearby content and notifications

        public static bool CheckNearbyContent { get; set; }

        public static CancellationTokenSource LoadNearbyVenueAndCheckLastNotificationTask { get; set; }

        /// <summary>
        /// The nearest venue within its distance threshold of the user's position, else the venue
        /// stored as nearby; null when none.
        /// </summary>
        public static async Task<VenueConfiguration> GetNearbyAppConfig(CancellationToken token)
        {
            var venues = RootConfiguration?.VenueConfigurations;
            if (venues == null || !venues.Any())
                return null;
            var position = CurrentUserPosition;
            try
            {
                if (position == null)
                    position = await Plugin.Geolocator.CrossGeolocator.Current.GetLastKnownLocationAsync();
            }
            catch (Exception e)
            {
                ShowDebugMessage($"Position: {e.Message}", Constants.DEBUG_FLAGS.Geofence, false);
            }
            token.ThrowIfCancellationRequested();

            if (position != null)
            {
                var nearest = venues
                    .Select(v => new { Venue = v, Distance = DistanceInMeters(position.Latitude, position.Longitude, v.Latitude, v.Longitude) })
                    .Where(v => v.Distance <= v.Venue.NearbyVenueDistanceThreshold)
                    .OrderBy(v => v.Distance)
                    .FirstOrDefault();
                if (nearest != null)
                    return nearest.Venue;
            }
            return Settings.NearbyVenueId is int venueId ? venues.FirstOrDefault(v => v.Id == venueId) : null;
        }

        static double DistanceInMeters(double lat1, double lon1, double lat2, double lon2)
        {
            const double radius = 6371000d;
            double rad(double degrees) => degrees * Math.PI / 180d;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
            return 2 * radius * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>
        /// Stores the venue and display the user is near (null clears them) for the next check.
        /// </summary>
        public static void UpdateNearbyCheck(int? venueId, int? displayId)
        {
            Settings.NearbyVenueId = venueId;
            Settings.NearbyDisplayId = displayId;
            CheckNearbyContent = venueId != null;
        }

        /// <summary>
        /// After a tapped notification or a stored nearby display: switches to its venue and opens
        /// the guide (when the user wants that) or shows the display's content.
        /// </summary>
        public static void LoadNearbyVenueAndCheckLastNotificationAction()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var notification = CrossPlatformNotifications.Current?.GetLastTriggeredNotification();
                    if (notification == null && !CheckNearbyContent)
                        return;
                    CheckNearbyContent = false;

                    var venueId = Settings.NearbyVenueId;
                    if (venueId != null && CurrentAppConfig?.Id != venueId)
                    {
                        if (GetGuideConfigurationResponse(CreateGuideConfigKey(venueId))?.Data == null)
                            await FetchGuideConfiguration(venueId, CancellationToken.None, "nearby venue");
                        if (!ChangeAppConfig(venueId))
                            return;
                    }
                    // After a venue change or the app's start the menu puts the venue's first page on
                    // the detail stack (RootPage waits 270 ms in it); the guide opens on that page, not under it.
                    await Task.Delay(500);

                    if (notification != null && Settings.GetBoolValue(Constants.SETTINGS_KEY_OPEN_GUIDE_ON_NOTIFICATION, true))
                        await DisplayContentHelper.ShowGuidePage(notification.NotificationType == NotificationType.Beacon ? Constants.GUIDE_ACTION_BEACON : Constants.GUIDE_ACTION_GEO);
                    else if (GuideConfiguration?.GpsLocations?.FirstOrDefault(g => g.Id == Settings.NearbyDisplayId) is GpsLocation gps)
                    {
                        // The popup shows the display's item: it is loaded first.
                        var display = new GuideDisplay(gps);
                        if (await BeaconGuide.Helpers.GuideContentHelper.GetExhibitionItemContent(display, ContentLanguage.Id, ContentAudience?.Id) != null)
                            DisplayContentHelper.ShowContentPopup(display, ContentLanguage, ContentAudience);
                    }
                }
                catch (Exception e)
                {
                    ShowDebugMessage($"Nearby check: {e.Message}", Constants.DEBUG_FLAGS.APP_ERROR, false);
                }
            });
        }

        /// <summary>
        /// The "you are near" notification for a GPS display, when nearby notifications are on.
        /// </summary>
        public static Task ShowNotification(GuideDisplay display)
        {
            if (Settings.GetBoolValue(Constants.SETTINGS_KEY_GUIDE_NEARBY_NOTIFICATION, true))
            {
                var texts = AppConfigHelper.GetConfigNotificationTextsFromVenueId(RootConfiguration, true, Settings.NearbyVenueId);
                CrossPlatformNotifications.Current?.Show(new BaseNotification(Constants.NOTIFICATION_ID_GEOFENCE, NotificationType.Geofence)
                    .SetTitle(texts.Item1).SetBody(texts.Item2).SetIcon(GetNotificationIcon(NotificationType.Geofence))
                    .AddExtra(Constants.DISPLAY_ID, display?.Id?.ToString() ?? ""));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the display's notification; with showExit the venue's goodbye is shown.
        /// </summary>
        public static void HideNotification(GuideDisplay display, bool showExit)
        {
            CrossPlatformNotifications.Current?.Cancel(Constants.NOTIFICATION_ID_GEOFENCE, NotificationType.Geofence);
            if (showExit && Settings.GetBoolValue(Constants.SETTINGS_KEY_GUIDE_NEARBY_NOTIFICATION, true))
            {
                var texts = AppConfigHelper.GetConfigNotificationTextsFromVenueId(RootConfiguration, false, Settings.NearbyVenueId);
                CrossPlatformNotifications.Current?.Show(new BaseNotification(Constants.NOTIFICATION_ID_GEOFENCE, NotificationType.Geofence)
                    .SetTitle(texts.Item1).SetBody(texts.Item2).SetIcon(GetNotificationIcon(NotificationType.Geofence)));
            }
        }

        /// <summary>
        /// The app icon; errors keep the system's alert icon.
        /// </summary>
        public static string GetNotificationIcon(NotificationType type)
        {
            return type == NotificationType.Error ? null : AppConfigHelper.GetPlatformAppIcon();
        }

        #endregion

        #region Beacons

        /// <summary>
        /// The platform monitors this region in the background: it is told now (from the stored
        /// values) and again whenever an app configuration is applied.
        /// </summary>
        public static void InitializeBeaconManager(Action<string, string> action)
        {
            beaconRegionAction = action;
            action?.Invoke(RootConfiguration?.RegionIdentifier ?? Settings.GetStringValue(Constants.Forum_Beaon_Region_Key, Constants.FORUM_BEACON_REGION_NAME),
                RootConfiguration?.BeaconUUID ?? Settings.GetStringValue(Constants.Forum_Beaon_UUID_Key, Constants.FORUM_BEACON_REGION_UUID));
        }

        public static BeaconRegion GetBeaconRangingRegion()
        {
            return new BeaconRegion(RootConfiguration?.RegionIdentifier ?? Constants.FORUM_BEACON_REGION_NAME,
                RootConfiguration?.BeaconUUID ?? Constants.FORUM_BEACON_REGION_UUID,
                (CurrentAppConfig as VenueConfiguration)?.BeaconMajor is int major ? (ushort?)major : null, null);
        }

        /// <summary>
        /// A background region enter or exit: the venue's welcome or goodbye notification, and
        /// the venue kept as nearby while the user is there.
        /// </summary>
        public static async Task<bool> HandleBeaconRegionResult(BeaconRegion region, bool entering)
        {
            if (RootConfiguration == null)
                ApplyAppConfiguration(await LoadLocalAppConfiguration());
            // The background region takes any major: the beacons heard now tell the venue entered,
            // and the venue kept as nearby is the one left.
            var major = region?.Major;
            if (major == null && entering && region != null)
            {
                await CrossBeaconManager.Instance.Initialize();
                major = (await CrossBeaconManager.Instance.FetchNearbyBeacons(region, true)).OrderByDescending(b => b.Rssi).FirstOrDefault()?.Major;
            }
            var venue = major == null && !entering ? AppConfigHelper.GetVenueConfigFromVenueId(Settings.NearbyVenueId) : AppConfigHelper.GetVenueConfigFromVenueMajor(major);
            if (venue == null && major != null)
                return false;

            CrossPlatformNotifications.Current?.Cancel(Constants.NOTIFICATION_ID_BEACON, NotificationType.Beacon);
            if (entering)
                UpdateNearbyCheck(venue?.Id, null);
            else if (Settings.NearbyVenueId == venue?.Id)
                UpdateNearbyCheck(null, null);

            if (Settings.GetBoolValue(Constants.SETTINGS_KEY_GUIDE_NEARBY_NOTIFICATION, true))
            {
                var texts = AppConfigHelper.GetConfigNotificationTextsFromVenueId(RootConfiguration, entering, venue?.Id);
                CrossPlatformNotifications.Current?.Show(new BaseNotification(Constants.NOTIFICATION_ID_BEACON, NotificationType.Beacon)
                    .SetTitle(texts.Item1).SetBody(texts.Item2).SetIcon(GetNotificationIcon(NotificationType.Beacon)));
            }
            return true;
        }

        #endregion

        #region Debug messages

        static Constants.DEBUG_FLAGS DebugFlags
        {
            get => (Constants.DEBUG_FLAGS)Settings.GetIntValue(Constants.DebugFlagsKey, 0);
            set => Settings.SetIntValue(Constants.DebugFlagsKey, (int)value);
        }

        public static void AddDebugFlag(Constants.DEBUG_FLAGS flag)
        {
            DebugFlags |= flag;
        }

        public static void RemoveDebugFlag(Constants.DEBUG_FLAGS flag)
        {
            DebugFlags &= ~flag;
        }

        /// <summary>
        /// Logs the message; in test mode, when one of its flags is switched on, it is also shown
        /// on screen (unless showOnScreen is false).
        /// </summary>
        public static void ShowDebugMessage(string message, Constants.DEBUG_FLAGS debugFlags = Constants.DEBUG_FLAGS.NONE, bool showOnScreen = true)
        {
            System.Diagnostics.Debug.WriteLine($"[{debugFlags}] {message}");
            if (showOnScreen && IsAppInTestMode && (debugFlags & DebugFlags) != 0 && AppInstance != null)
                DialogUtils.ShowStatusMessage(message, Color.DarkSlateGray);
        }

        public static void HandleNativeDebugMessage(string message)
        {
            ShowDebugMessage(message, Constants.DEBUG_FLAGS.NATIVE);
        }

        public static void TrackEventMessage(string what)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(what);
            ShowDebugMessage(what, Constants.DEBUG_FLAGS.ANALYTICS, false);
        }

        #endregion
    }
}
