using Forum.Models.GameApi;
using Forum.Models.Guide;
using Forum.Positioning;
using LannoLix.Common.Data;
using LannoLix.Common.Data.Queries;
using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LannoLix.Common
{
    /// <summary>
    /// The guide configuration of the current venue (loaded, cached per venue), its language and
    /// audience, games, maps, positioning parameters and the web API.
    /// </summary>
    public static partial class LannoLixImpl
    {
        static readonly Dictionary<string, ForumWebApiResponse> guideConfigurationResponses = new Dictionary<string, ForumWebApiResponse>();

        static ForumWebApiManager webApiManager;

        /// <summary>
        /// Cancels the guide configuration load that is running (set by the pages that start one).
        /// </summary>
        public static CancellationTokenSource loadingGuideConfigurationTask;

        public static event PropertyChangedEventHandler ForumConfigurationChanged;

        public static event PropertyChangedEventHandler GamesChanged;

        public static event PropertyChangedEventHandler InternetConnectionChanged;

        public static event PropertyChangedEventHandler UserPositionChanged;

        static Configuration guideConfiguration;

        public static Configuration GuideConfiguration
        {
            get => guideConfiguration;
            set
            {
                guideConfiguration = value;
                ForumConfigurationChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(GuideConfiguration)));
            }
        }

        public static Language ContentLanguage { get; set; }

        public static Audience ContentAudience { get; set; }

        public static Exhibition SelectedGuideExhibition { get; private set; }

        public static DisplayMap SelectedDisplayMap { get; set; }

        public static IList<DisplayMap> DisplayMapsList { get; set; }

        static ICollection<Game> gamesList;

        public static ICollection<Game> GamesList
        {
            get => gamesList;
            set
            {
                gamesList = value;
                GamesChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(GamesList)));
            }
        }

        static Game activeGame;

        public static Game ActiveGame
        {
            get => activeGame;
            set
            {
                activeGame = value;
                GamesChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(ActiveGame)));
            }
        }

        static Plugin.Geolocator.Abstractions.Position currentUserPosition;

        public static Plugin.Geolocator.Abstractions.Position CurrentUserPosition
        {
            get => currentUserPosition;
            set
            {
                currentUserPosition = value;
                UserPositionChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(UserPositionChanged)));
            }
        }

        #region Positioning parameters (RSSI calibration map and scan periods)

        /// <summary>
        /// RSSI measured between the beacons; none unless a calibration map is given.
        /// </summary>
        public static Graph<StatisticalValue> BeaconDistances { get; set; }
        public static int NumberOfBeaconsInPositioning { get; set; } = 3;
        public static int DimensionsInPositioning { get; set; } = 2;
        public static double SmoothingWeight { get; set; } = 0.3;
        public static double MinimumRelativeDistance { get; set; } = 0.2;
        public static int StaleCount { get; set; } = 5;
        public static int ForegroundScanInterval { get; set; } = 1000;
        public static int ForegroundWaitTime { get; set; } = 0;

        #endregion

        #region Guide configuration

        /// <summary>
        /// Subscribes the handler until the guide configuration is there and returns true (the
        /// caller waits); false when it is already loaded (the caller goes on now).
        /// </summary>
        public static bool RegisterConfigurationChangedHandler(PropertyChangedEventHandler handler)
        {
            ForumConfigurationChanged -= handler;
            if (GuideConfiguration != null)
                return false;
            ForumConfigurationChanged += handler;
            return true;
        }

        public static void UnregisterConfigurationChangedHandler(PropertyChangedEventHandler handler)
        {
            ForumConfigurationChanged -= handler;
        }

        public static string CreateGuideConfigKey(int? venueId)
        {
            return "GuideConfiguration" + venueId;
        }

        public static string GetCurrentGuideConfigKey()
        {
            return CreateGuideConfigKey(CurrentAppConfig?.Id);
        }

        /// <summary>
        /// The last response for the key: Data is the configuration JSON, or null after a failure
        /// (the AppStatus tells why).
        /// </summary>
        public static ForumWebApiResponse GetGuideConfigurationResponse(string key)
        {
            lock (guideConfigurationResponses)
                return guideConfigurationResponses.TryGetValue(key, out var response) ? response : null;
        }

        public static void ClearGuideConfigurationResponses()
        {
            lock (guideConfigurationResponses)
                guideConfigurationResponses.Clear();
        }

        /// <summary>
        /// Loads the venue's guide configuration from the server (the cached file when that fails)
        /// and, for the current venue, makes it current with its language and audience. Null when
        /// there is none; the response stays for DisplayStatusDialogAsync.
        /// </summary>
        public static async Task<Configuration> LoadGuideConfiguration(int? venueId, CancellationToken token, string caller)
        {
            var config = await FetchGuideConfiguration(venueId, token, caller);
            if (config != null && venueId == CurrentAppConfig?.Id)
                ApplyGuideConfiguration(config);
            return config;
        }

        /// <summary>
        /// The guide configuration of every venue (all GPS locations), for background geofences.
        /// </summary>
        public static Task<Configuration> GetConfigurationForAllVenues(string caller, CancellationToken token)
        {
            return FetchGuideConfiguration(null, token, caller);
        }

        static async Task<Configuration> FetchGuideConfiguration(int? venueId, CancellationToken token, string caller)
        {
            var key = CreateGuideConfigKey(venueId);
            var screen = DependencyService.Get<IAppDependencyService>()?.ScreenInfo;
            var response = await GetWebApiManager().GetGuideConfiguration(new GetGuideConfigurationQuery
            {
                VenueId = venueId,
                PhoneModel = Settings.PhoneModel,
                AppLocaleCode = Settings.DeviceLanguageSelectedIsoCode,
                DeviceLocaleCode = string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name) ? null : CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
                MinScreenSize = screen?.SmallestScreenSize(true),
                MaxScreenSize = screen?.LargestScreenSize(true)
            });
            token.ThrowIfCancellationRequested();

            if (response.Success && response.Data is string json)
                await SaveJsonConfigToCache(key + ".json", json);
            else
            {
                ShowDebugMessage($"{caller}: {response}", Constants.DEBUG_FLAGS.API, false);
                var cached = await LoadJsonConfigFromCache(key + ".json");
                if (!string.IsNullOrWhiteSpace(cached))
                    response = new ForumWebApiResponse { Success = true, Data = cached, AppStatus = LannoLixStatus.OK, DebugMessage = response.DebugMessage };
            }

            var config = AppConfigHelper.DeserializeConfigJsonData<Configuration>(response.Data) as Configuration;
            if (response.Success && config == null)
            {
                response.Success = false;
                response.AppStatus = LannoLixStatus.JsonParsingFailed;
            }
            lock (guideConfigurationResponses)
                guideConfigurationResponses[key] = response;
            return config;
        }

        /// <summary>
        /// Sets the language and audience from the configuration (throws when it has no
        /// languages), the route when it is the single guide choice (else none), and then the configuration itself, whose
        /// resources (games, geofences) are then loaded.
        /// </summary>
        internal static void ApplyGuideConfiguration(Configuration config)
        {
            ContentLanguage = null;
            ContentAudience = null;
            if (config != null)
                AppConfigHelper.SetLanguagesAndAudienceFromConfig(config, TextRes.ResourceManager);
            SelectedGuideExhibition = IsThereOnlyOneGuideSelection(config) ? config.RouteExhbitions?.FirstOrDefault() : null;
            GuideConfiguration = config;
            if (config != null)
                InitMainAppConfig();
        }

        /// <summary>
        /// Resources the venue needs once its guide configuration is there: games and geofences.
        /// </summary>
        public static async void InitMainAppConfig()
        {
            try
            {
                if (GeofenceHelper.Instance is GeofenceHelper geofences && GuideConfiguration?.GpsLocations != null)
                {
                    foreach (var gps in GuideConfiguration.GpsLocations.Where(g => !string.IsNullOrWhiteSpace(g.Name)))
                        geofences.AddGeofence(gps.Name, gps.Latitude, gps.Longitude, gps.RadiusInMeter, gps.Name);
                    geofences.CheckGeofenceMonitoring();
                }
                await GameHelper.UpdateGameData();
            }
            catch (Exception e)
            {
                ShowDebugMessage($"InitMainAppConfig: {e.Message}", Constants.DEBUG_FLAGS.APP_ERROR, false);
            }
        }

        public static bool IsLanguageSelectionAvailable()
        {
            return GuideConfiguration?.Languages?.Count() > 1;
        }

        public static bool IsAudienceSelectionAvailable()
        {
            return GuideConfiguration?.Audiences?.Count() > 1;
        }

        public static bool IsThereOnlyOneGuideSelection()
        {
            return IsThereOnlyOneGuideSelection(GuideConfiguration);
        }

        static bool IsThereOnlyOneGuideSelection(Configuration config)
        {
            return config != null && (config.FreeExhbitions?.Any() == true ? 1 : 0) + (config.RouteExhbitions?.Count() ?? 0) == 1;
        }

        /// <summary>
        /// Games need a venue with a games page and a guide that has games; test mode may say
        /// otherwise.
        /// </summary>
        public static bool IsGamesAvailable()
        {
            var available = CurrentAppConfig is VenueConfiguration venue && venue.VenueLocalization?.GamesPage != null
                && GuideConfiguration?.GamesAreAvailable == true;
            return IsAppInTestMode ? Settings.GetBoolValue(Constants.OnAppTestModeGamesAvaialable, available) : available;
        }

        #endregion

        #region Web API and connection

        public static ForumWebApiManager GetWebApiManager()
        {
            return webApiManager ?? (webApiManager = new ForumWebApiManager(DependencyService.Get<IForumWebApiService>() ?? new ForumWebApiService()));
        }

        /// <summary>
        /// Sends a request relative to the root configuration's BaseUrl; Data is T, or the raw
        /// string when deserialize is false.
        /// </summary>
        public static Task<ForumWebApiResponse> CallWebApiRequest<T>(HttpRequestMessage request, CancellationToken? token, bool deserialize = true)
        {
            return GetWebApiManager().Service.WebApiRequestAsync<T>(request, token, deserialize);
        }

        public static bool IsConnectedToInternet { get; private set; } = true;

        public static bool CheckIfConnectedToInternet()
        {
            var connected = NetworkInterface.GetIsNetworkAvailable();
            if (connected != IsConnectedToInternet)
            {
                IsConnectedToInternet = connected;
                InternetConnectionChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(IsConnectedToInternet)));
            }
            return connected;
        }

        #endregion
    }
}
