using Forum.Models.AppConfig;
using LannoLix.Common.Data;
using LannoLix.Common.Helpers;
using LannoLix.Common.Pages;
using LannoLix.Common.Resources;
using LannoLix.Common.Services;
using LannoLix.Portable;
using LannoLix.Portable.Views;
using LannoLix.Util.Helpers;
using Plugin.CrossNotifications.Abstractions;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LannoLix.Common
{
    /// <summary>
    /// The app's core: starts the app, loads and caches the app configuration (embedded, stored
    /// file, server) and holds the current venue. Its other parts hold the guide configuration,
    /// language, audience, games, map and navigation.
    /// </summary>
    public static partial class LannoLixImpl
    {
        static Assembly appAssembly;
        static readonly object messageSubscriber = new object();
        static Action<string, string> beaconRegionAction;
        static NotificationReceivedObserver notificationObserver;

        public static Application AppInstance { get; private set; }

        public static RootConfiguration RootConfiguration { get; private set; }

        public static BaseConfig CurrentAppConfig { get; private set; }

        public static BaseConfig GetCurrentAppConfig() => CurrentAppConfig;

        public static AppUpdateLocalization AppRequiresUpdate { get; private set; }

        public static TaskCompletionSource<bool> LoadAppConfigTaskSource { get; private set; }

        public static bool IsDeviceScreenSmall { get; private set; }

        public static bool AppIsInBackground { get; private set; }

        public static event PropertyChangedEventHandler AppIsInBackgroundChanged;

        public static event PropertyChangedEventHandler ForumUIPropertiesChanged;

        static bool isAppInitializePageLoaded;

        public static bool IsAppInitializePageLoaded
        {
            get => isAppInitializePageLoaded;
            set
            {
                isAppInitializePageLoaded = value;
                ForumUIPropertiesChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(IsAppInitializePageLoaded)));
            }
        }

        static bool isMainMenuSwipeGestureAwailable = true;

        public static bool IsMainMenuSwipeGestureAwailable
        {
            get => isMainMenuSwipeGestureAwailable;
            set
            {
                isMainMenuSwipeGestureAwailable = value;
                ForumUIPropertiesChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(IsMainMenuSwipeGestureAwailable)));
            }
        }

        static bool isAppInTestMode;

        /// <summary>
        /// Kept in memory and stored under the test-mode toggle key, so it lasts over restarts.
        /// </summary>
        public static bool IsAppInTestMode
        {
            get => isAppInTestMode;
            set
            {
                isAppInTestMode = value;
                Settings.SetBoolValue(Constants.SETTINGS_KEY_SET_TEST_MODE_TOGGLED, value);
            }
        }

        public static bool IsAudioHeadsetConnected
        {
            get => Settings.IsAudioHeadsetConnected;
            set => Settings.IsAudioHeadsetConnected = value;
        }

        public static bool PagesHasiOSSafeAreaOffset => Device.RuntimePlatform == Device.iOS;

        internal static string PackageName => DependencyService.Get<IAppDependencyService>()?.PackageName;

        /// <summary>
        /// Starts the app: registers the services, listens to the app's messages, shows the
        /// loading page and then the root page built from the stored or embedded configuration.
        /// The configuration from the server is asked for when the first page appears (LoadApp).
        /// </summary>
        public static void InitializeApp(Application app, Type appType)
        {
            AppInstance = app;
            appAssembly = appType?.GetTypeInfo().Assembly;
            Settings.ReplaceOldSettings();
            isAppInTestMode = Settings.GetBoolValue(Constants.SETTINGS_KEY_SET_TEST_MODE_TOGGLED);

            var appDependency = DependencyService.Get<IAppDependencyService>();
            if (appDependency != null)
                IsDeviceScreenSmall = appDependency.ScreenInfo.LargestScreenSize(true) < Constants.SmallScreenSizeLimit;

            DependencyService.Register<IPositionManager, PositionManager>();
            DependencyService.Register<IForumWebApiService, ForumWebApiService>();
            SubscribeMessages();

            app.MainPage = new LoadingPage(null);
            if (ApplyAppConfiguration(Task.Run(LoadLocalAppConfiguration).Result))
                ShowMainPage();
            else
                app.MainPage = new LoadingPage(null, loadApp: true);
        }

        public static void OnAppStart()
        {
            SetApplicationStateBackground(false);
            GeofenceHelper.Instance?.CheckGeofenceMonitoring();
        }

        public static void OnAppSleep()
        {
            if (Device.RuntimePlatform == Device.iOS)
                SetApplicationStateBackground(true);
            GeofenceHelper.Instance?.CheckGeofenceMonitoring(true);
        }

        public static void SetApplicationStateBackground(bool inBackground)
        {
            if (AppIsInBackground == inBackground)
                return;
            AppIsInBackground = inBackground;
            AppIsInBackgroundChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(AppIsInBackground)));
        }

        static void SubscribeMessages()
        {
            if (notificationObserver == null)
                CrossPlatformNotificationsReceiver.Subscribe(notificationObserver = new NotificationReceivedObserver());
            MessagingCenter.Unsubscribe<OnboardingPage>(messageSubscriber, Constants.MainPage);
            MessagingCenter.Unsubscribe<OnboardingPage>(messageSubscriber, Constants.MenuPage);
            MessagingCenter.Unsubscribe<CrossPlatformNotificationResponse>(messageSubscriber, "CrossPlatformNotificationResponse");

            // The intro shown at start is done: remember it and show the app.
            MessagingCenter.Subscribe<OnboardingPage>(messageSubscriber, Constants.MainPage, page =>
            {
                Settings.SetBoolValue(Constants.IsAppIntroShown, true);
                ShowMainPage(true);
            });
            // The intro opened from the menu is done: back to the menu.
            MessagingCenter.Subscribe<OnboardingPage>(messageSubscriber, Constants.MenuPage, page => ShowMenu(true));
            // A tapped notification: open what it points at, now or once the app has started (the menu checks then).
            MessagingCenter.Subscribe<CrossPlatformNotificationResponse>(messageSubscriber, "CrossPlatformNotificationResponse", response =>
            {
                if (response?.ExtraInfo != null && response.ExtraInfo.TryGetValue(Constants.DISPLAY_ID, out var displayId) && int.TryParse(displayId, out var id))
                    Settings.NearbyDisplayId = id;
                CheckNearbyContent = true;
                if (IsAppInitializePageLoaded)
                    LoadNearbyVenueAndCheckLastNotificationAction();
            });
        }

        /// <summary>
        /// The root page for the current configuration, or first the intro the organisation
        /// describes when it has not been shown yet.
        /// </summary>
        static void ShowMainPage(bool introDone = false)
        {
            if (AppInstance == null || CurrentAppConfig == null)
                return;
            if (AppInstance.MainPage is OnboardingPage && !introDone)
                return;
            if (!Settings.GetBoolValue(Constants.IsAppIntroShown))
            {
                var intro = AppConfigHelper.DeserializeConfigJsonData<Forum.Admin.Models.AppIntro>(
                    RootConfiguration?.AppLocalization?.IntroPage?.ContentConfig ?? RootConfiguration?.AppLocalization?.AppOnboardingJson) as Forum.Admin.Models.AppIntro;
                if (intro?.IntroItems?.Count > 0)
                {
                    AppInstance.MainPage = new OnboardingPage(OnboardingConfigHelper.GetOnboardingConfigFromIntroConfig(intro));
                    return;
                }
            }
            if (AppInstance.MainPage is RootPage rootPage)
            {
                rootPage.InitNewConfig(CurrentAppConfig);
                rootPage.UpdateMasterDetailsPages(CurrentAppConfig);
                return;
            }
            AppInstance.MainPage = new RootPage(CurrentAppConfig);
        }

        #region App configuration

        /// <summary>
        /// Loads the app configuration: the stored copy (else the embedded one), then the server's
        /// when it is newer, which is stored for the next start. A second call while one runs waits
        /// for it.
        /// </summary>
        public static Task LoadApp()
        {
            return LoadAppConfiguration(false);
        }

        static async Task LoadAppConfiguration(bool force)
        {
            var running = LoadAppConfigTaskSource;
            if (running != null && !running.Task.IsCompleted)
            {
                await running.Task;
                return;
            }
            var taskSource = LoadAppConfigTaskSource = new TaskCompletionSource<bool>();
            try
            {
                var local = await LoadLocalAppConfiguration();
                var changed = RootConfiguration == null || local != null && (local.Version != RootConfiguration.Version || local.LastModified != RootConfiguration.LastModified);
                if (changed && !ApplyAppConfiguration(local))
                    ShowDebugMessage("No stored or embedded app configuration", Constants.DEBUG_FLAGS.APP_CONFIG);

                if (RootConfiguration != null)
                {
                    // The server compares the app's own version code with the oldest it supports.
                    var appVersion = int.TryParse(Xamarin.Essentials.AppInfo.BuildString, out var versionCode) ? versionCode : (int?)null;
                    var response = await GetWebApiManager().GetAppConfigurationAsync(appVersion, force ? null : RootConfiguration.LastModified);
                    var remote = response.Success ? DeserializeAppConfiguration(response.Data as string) : null;
                    if (remote != null && ApplyAppConfiguration(remote))
                    {
                        changed = true;
                        await SaveFile(Constants.APP_CONFIGURATION_FILE, response.Data as string);
                    }
                    else if (!response.Success)
                        ShowDebugMessage($"App configuration: {response}", Constants.DEBUG_FLAGS.APP_CONFIG, false);
                }

                if (RootConfiguration == null)
                {
                    if (AppInstance?.MainPage is LoadingPage loadingPage)
                        loadingPage.SetError(TextRes.Dialog_Error_TITLE, TextRes.Dialog_Alert_App_Error_MESSAGE);
                }
                else if (changed || !(AppInstance?.MainPage is RootPage))
                    ShowMainPage();
                taskSource.TrySetResult(RootConfiguration != null);
            }
            catch (Exception e)
            {
                ShowDebugMessage($"LoadApp: {e.Message}", Constants.DEBUG_FLAGS.APP_ERROR, false);
                taskSource.TrySetResult(false);
            }
        }

        /// <summary>
        /// Reloads the app configuration and the venue's guide configuration from the server, or
        /// applies the given JSON (developer page), and rebuilds the pages.
        /// </summary>
        public static async Task UpdateCurrentAppConfiguration(CancellationToken token = default(CancellationToken), string json = null)
        {
            if (json == null)
            {
                await LoadAppConfiguration(true);
                // Test mode changes what the server shows: the venue's guide configuration is loaded again too.
                if (CurrentAppConfig is VenueConfiguration venue)
                    await LoadGuideConfiguration(venue.Id, token, nameof(UpdateCurrentAppConfiguration));
                return;
            }
            if (ApplyAppConfiguration(DeserializeAppConfiguration(json)) && !token.IsCancellationRequested)
            {
                await SaveFile(Constants.APP_CONFIGURATION_FILE, json);
                ShowMainPage();
            }
        }

        /// <summary>
        /// The stored copy when it is at least as new as the embedded one, else the embedded one.
        /// </summary>
        static async Task<AppConfiguration> LoadLocalAppConfiguration()
        {
            var embedded = DeserializeAppConfiguration(GetEmbeddedJsonAppSetup());
            var stored = DeserializeAppConfiguration(await LoadFile(Constants.APP_CONFIGURATION_FILE));
            if (stored != null && (embedded == null || stored.LastModified >= embedded.LastModified))
                return stored;
            return embedded;
        }

        static AppConfiguration DeserializeAppConfiguration(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? null : AppConfigHelper.DeserializeConfigJsonData<AppConfiguration>(json) as AppConfiguration;
        }

        /// <summary>
        /// Makes the root configuration and its venues from an app configuration, stores what other
        /// parts read from the settings, and keeps the current venue (or the one chosen last).
        /// </summary>
        internal static bool ApplyAppConfiguration(AppConfiguration appConfiguration)
        {
            var root = AppConfigHelper.AppConfigurationFromAppConfigResult(CultureInfo.CurrentUICulture.Name, appConfiguration);
            if (root == null)
                return false;

            RootConfiguration = root;
            Settings.SetStringValue(Constants.BASE_URL_KEY, root.BaseUrl);
            Settings.SetStringValue(Constants.Forum_Beaon_Region_Key, root.RegionIdentifier);
            Settings.SetStringValue(Constants.Forum_Beaon_UUID_Key, root.BeaconUUID);
            Settings.AppConfigVersion = root.Version;
            Settings.AppConfigLastUpdated = root.LastModified;
            Settings.IsOrganizationApp = root.VenueConfigurations?.Count > 1;
            AppRequiresUpdate = appConfiguration.AppUpdateLocalizations?.Count > 0
                ? AppConfigHelper.GetAppLocalization(new PlatformCulture(root.Locale), appConfiguration.AppUpdateLocalizations, true) as AppUpdateLocalization
                : null;
            beaconRegionAction?.Invoke(root.RegionIdentifier, root.BeaconUUID);

            var venues = root.VenueConfigurations;
            var venueId = CurrentAppConfig is VenueConfiguration current ? current.Id : Settings.AppConfigSelectedId;
            var venue = venues?.Count == 1 ? venues.First() : venues?.FirstOrDefault(v => venueId != null && v.Id == venueId);
            SelectAppConfig(venue ?? (BaseConfig)root);
            return true;
        }

        /// <summary>
        /// Switches the app to the venue (null: the organisation) and rebuilds the menu and pages.
        /// False when there is no such venue.
        /// </summary>
        public static bool ChangeAppConfig(int? venueId)
        {
            BaseConfig config = venueId == null
                ? RootConfiguration
                : RootConfiguration?.VenueConfigurations?.FirstOrDefault(v => v.Id == venueId);
            if (config == null)
                return false;

            SelectAppConfig(config);
            if (AppInstance?.MainPage is RootPage rootPage)
            {
                rootPage.InitNewConfig(config);
                rootPage.UpdateMasterDetailsPages(config);
            }
            return true;
        }

        /// <summary>
        /// Makes the configuration current; a venue gets its cached guide configuration (or none
        /// until it is loaded) and its stored language and audience.
        /// </summary>
        static void SelectAppConfig(BaseConfig config)
        {
            var venueChanged = CurrentAppConfig?.Id != config.Id || CurrentAppConfig == null;
            CurrentAppConfig = config;
            Settings.AppConfigSelectedId = config.Id;
            if (!venueChanged)
                return;

            GamesList = null;
            ActiveGame = null;
            SelectedDisplayMap = null;
            Forum.Models.Guide.Configuration guide = null;
            if (config is VenueConfiguration)
                guide = AppConfigHelper.DeserializeConfigJsonData<Forum.Models.Guide.Configuration>(GetGuideConfigurationResponse(CreateGuideConfigKey(config.Id))?.Data) as Forum.Models.Guide.Configuration;
            try
            {
                ApplyGuideConfiguration(guide);
            }
            catch (Exception e)
            {
                GuideConfiguration = null;
                ShowDebugMessage(e.Message, Constants.DEBUG_FLAGS.APP_CONFIG, false);
            }
        }

        public static bool IsOrganizationApp()
        {
            return RootConfiguration?.VenueConfigurations?.Count > 1;
        }

        /// <summary>
        /// A settings key of its own for the current venue (the organisation has none).
        /// </summary>
        public static string ConfigPreferenceKey(string key)
        {
            return Settings.SuffixPreferenceKey(key, CurrentAppConfig?.Id?.ToString());
        }

        /// <summary>
        /// A JSON resource of the app's assembly ("Resources." + file name); null when missing.
        /// </summary>
        public static string GetEmbeddedJsonAppSetup(string fileName = null)
        {
            var assembly = appAssembly;
            var resource = AppConfigHelper.GetConfigJsonResourceFile(fileName ?? Constants.APP_CONFIGURATION_FILE);
            var name = assembly?.GetManifestResourceNames().FirstOrDefault(n => n == resource || n.EndsWith("." + resource));
            if (name == null)
                return null;
            using (var stream = assembly.GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        #endregion

        #region Files

        static IFileHelper FileHelper => DependencyService.Get<IFileHelper>();

        static async Task<string> LoadFile(string fileName)
        {
            try
            {
                var files = FileHelper;
                return files != null && files.FileExists(fileName) ? await files.LoadTextFromFileAsync(fileName) : null;
            }
            catch (Exception e)
            {
                ShowDebugMessage($"{fileName}: {e.Message}", Constants.DEBUG_FLAGS.APP_ERROR, false);
                return null;
            }
        }

        static async Task SaveFile(string fileName, string text)
        {
            try
            {
                var files = FileHelper;
                if (files != null && !string.IsNullOrWhiteSpace(text))
                    await files.SaveTextToFileAsync(fileName, text);
            }
            catch (Exception e)
            {
                ShowDebugMessage($"{fileName}: {e.Message}", Constants.DEBUG_FLAGS.APP_ERROR, false);
            }
        }

        public static async Task<string> LoadJsonConfigFromCache(string fileName)
        {
            try
            {
                var files = FileHelper;
                return files != null && files.CacheExists(fileName) ? await files.LoadTextFromCacheAsync(fileName) : null;
            }
            catch (Exception e)
            {
                ShowDebugMessage($"{fileName}: {e.Message}", Constants.DEBUG_FLAGS.APP_ERROR, false);
                return null;
            }
        }

        static async Task SaveJsonConfigToCache(string fileName, string json)
        {
            try
            {
                var files = FileHelper;
                if (files != null)
                    await files.SaveTextToCacheAsync(fileName, json);
            }
            catch (Exception e)
            {
                ShowDebugMessage($"{fileName}: {e.Message}", Constants.DEBUG_FLAGS.APP_ERROR, false);
            }
        }

        #endregion
    }
}
