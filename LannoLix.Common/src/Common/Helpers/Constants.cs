/*
 * Holds the app-wide string keys, file names, ids and debug flags as members of one static class
 * with no methods. Tap-action, settings-key and page-message strings are const, so their text is
 * compiled into each caller and can serve as switch case labels; most other members are static
 * readonly and are read at run time. Callers match one another only by equal text, never by the
 * member names. The DEBUG_FLAGS bit set combines debug categories, and the only member any code
 * can reassign is NO_BEACONS_RANGED_COUNT.
 */
using System;
using Forum.Models;
using Xamarin.Forms;

namespace LannoLix.Common.Helpers
{
    public static class Constants
    {

        #region Tap action constants

        /// <summary>
        /// Because these are const, a changed value reaches another assembly only after that
        /// assembly is rebuilt; a static readonly field would be read at run time instead.
        /// </summary>
        public const string TAP_ACTION_INFO_DIALOG = "TapActionInfoDialog";
        public const string TAP_ACTION_LANGUAGE_DIALOG = "TapActionLanguageDialog";
        public const string TAP_ACTION_AUDIENCE_DIALOG = "TapActionAudienceDialog";
        public const string TAP_ACTION_CONTENT_LANGUAGE_DIALOG = "TapActionContentLanguageDialog";
        public const string TAP_ACTION_CONTENT_AUDIENCE_DIALOG = "TapActionContentAudienceDialog";
        public const string TAP_ACTION_INFO_PAGE = "TapActionInfoPage";
        public const string TAP_ACTION_EXHIBITION_PAGE = "TapActionExhibitionPage";
        public const string TAP_ACTION_MAP_PAGE = "TapActionMapPage";
        public const string TAP_ACTION_OPEN_GUIDE_PAGE = "TapActionOpenGuidePage";
        public const string TAP_ACTION_CHECK_CONFIGURATION = "TapActionCheckConfiguration";
        public const string TAP_ACTION_GOTO_APP_STORE = "TapActionGoToAppStore";
        public const string TAP_ACTION_CLOSE_GUIDE_PAGE = "TapActionCloseGuidePage";

        //Gameplay callback context

        public const string TAP_ACTION_NAV_NEXT_PAGE = "TapActionNavNextPage";
        /// <summary>
        /// Code that matches a tap action compares this text, so each entry needs text that no
        /// other constant here uses; two equal strings could not be told apart.
        /// </summary>
        public const string TAP_ACTION_NAV_PREV_PAGE = "TapActionNavPrevPage";
        public const string TAP_ACTION_NAV_FIRST_PAGE = "TapActionNavFirstPage";
        public const string TAP_ACTION_NAV_LAST_PAGE = "TapActionNavLastPage";
        public const string TAP_ACTION_NAV_OPEN_PAGE = "TapActionNavOpenPage";
        public const string TAP_ACTION_NAV_GOTO_MAP_PAGE = "TapActionNavGoToMapPage";
        public const string TAP_ACTION_NAV_GOTO_GAME_TASK_PAGE = "TapActionNavGoToGameTaskPage";
        public const string TAP_ACTION_GAME_TASK_RESULT = "TapActionGameTaskResult";
        public const string TAP_ACTION_GAME_UPDATE_RESULT = "TapActionGameUpdateResult";
        public const string TAP_ACTION_NAV_GOTO_GAME_PAGE = "TapActionNavGoToGamePage";
        public const string TAP_ACTION_GAME_SELECTION_DIALOG = "TapActionGameSelectionDialog";
        public const string TAP_ACTION_CHECK_GAME_SELECTION = "TapActionCheckGameSelection";
        public const string TAP_ACTION_GAME_TOGGLE_PLAY = "TapActionGameTogglePlay";
        /// <summary>
        /// The text says Gameplay where the name says GAME_TASK, as does the next constant; code
        /// that matches raw strings has to use the text.
        /// </summary>
        public const string TAP_ACTION_NAV_CLOSE_GAME_TASK_PAGE = "TapActionNavCloseGameplayPage";
        public const string TAP_ACTION_NAV_SKIPPED_GAME_TASK_PAGE = "TapActionNavSkippedGameplayPage";

        //Page actionbar tap actions

        public const string TAP_ACTION_MEDIA_PAUSE = "TapActionMediaPause";
        public const string TAP_ACTION_MEDIA_PLAY = "TapActionMediaPlay";
        public const string TAP_ACTION_MEDIA_FULLSCREEN = "TapActionMediaFullscreen";
        public const string TAP_ACTION_SHARE_CONTENT = "TapActionShareContent";

        #endregion

        #region Settings page keys

        /// <summary>
        /// A key is matched only by its exact text, so editing the text, not the member name, means
        /// entries written under the old text are no longer found.
        /// </summary>
        public const string SETTINGS_KEY_GUIDE_NEARBY_NOTIFICATION = "GuideNearbyNotificationsKey";
        public const string SETTINGS_KEY_GUIDE_CONTENT_VIBRATE = "GuideVibrateNotificationsKey";
        public const string SETTINGS_KEY_OPEN_GUIDE_ON_NOTIFICATION = "GuideOpenNotificationsKey";
        public const string SETTINGS_KEY_LANGUAGE_SELECTED_IMAGE = "LanguageSelectedImageKey";
        public const string SETTINGS_KEY_AUDIENCE_SELECTED_IMAGE = "AudienceSelectedImageKey";
        public const string SETTINGS_KEY_GUIDE_BACKGROUND_PLAYBACK = "GuideBackgroundPlaybackKey";
        public const string SETTINGS_KEY_LANGUAGE_SELECTED_ID = "LanguageSelectedIdKey";
        public const string SETTINGS_KEY_AUDIENCE_SELECTED_ID = "AudienceSelectedIdKey";
        /// <summary>
        /// Same text as SETTINGS_KEY_LANGUAGE_SELECTED_ID, and the next line does the same for
        /// audience, so reads and writes through either name reach one entry.
        /// </summary>
        public const string LANGUAGE_SELECTED_ID_KEY = SETTINGS_KEY_LANGUAGE_SELECTED_ID;
        public const string AUDIENCE_SELECTED_ID_KEY = SETTINGS_KEY_AUDIENCE_SELECTED_ID;
        public const string SETTINGS_KEY_SET_TEST_MODE_TOGGLED = "TestModeToggledKey";
        /// <summary>
        /// Match this text exactly as spelled, here and in the next key; any other spelling is a
        /// different key.
        /// </summary>
        public const string SETTINGS_KEY_GAME_SHOW_START_DIALOG = "ToogleGameplayStartDialogKey";
        public const string SETTINGS_KEY_GAME_SHOW_STOP_DIALOG = "ToogleGameplayStopDialogKey";
        public const string SETTINGS_KEY_RESET_PLAY_GAME_DIALOG = "ResetPlayGameDialogKey";
        public const string SETTINGS_KEY_CLEAR_CONTENT_LANGUAGE = "ClearContentLanguageKey";
        public const string SETTINGS_KEY_CLEAR_CONTENT_AUDIENCE = "ClearContentAudienceKey";

        #endregion

        #region Page message keys

        /// <summary>
        /// Floating navigation and the loading state each have separate show and hide messages,
        /// while the action bar has a single toggle message.
        /// </summary>
        public const string HIDE_FLOATING_NAVIGATION = "Hide_Floating_Navigation";
        public const string SHOW_FLOATING_NAVIGATION = "Show_Floating_Navigation";
        public const string TOGGLE_PAGE_ACTIONBAR = "Toggle_Page_Actionbar";
        public const string SHOW_PAGE_IS_LOADING = "Show_Page_Is_Loading";
        public const string HIDE_PAGE_IS_LOADING = "Hide_Page_Is_Loading";

        /// <summary>
        /// Two-letter ISO 639-1 code for English; unlike the surrounding keys it is a value to
        /// compare against, not a message name.
        /// </summary>
        public const string EnglishLanguageCode = "en";

        #endregion


        #region Page extras context ket
        /**
        * Page extra context keys
        */
        public static readonly string IsAppIntroShown = "IsAppIntroShown";
        public static readonly string IsUserLoggedIn = "IsUserLoggedIn";
        public static readonly string IsFullScreenGuide = "IsFullscreenGuide";
        /// <summary>
        /// Its text differs from SETTINGS_KEY_SET_TEST_MODE_TOGGLED's, so the two name separate
        /// entries.
        /// </summary>
        public static readonly string IsAppInTestMode = "IsAppInTestModeKey";
        /// <summary>
        /// Same text as APP_CONFIGURATION_FILE further down; both members name one file.
        /// </summary>
        public static readonly string APP_CONFIG_JSON_FILE = "AppConfiguration.json";
        public static readonly string KEY_GuideWarmupTime = "GUIDE_WARMUP_TIME";
        public static readonly string KEY_PositionManagerStatusCheckTime =
            "PositionManagerStatusCheckTimeKey";
        public static readonly string Forum_Beaon_UUID_Key = "ForumBeaonUuidKey";
        public static readonly string Forum_Beaon_Region_Key = "ForumBeaonRegionKey";

        //Page names

        public static readonly string MainPage = "MainPage";
        /// <summary>
        /// Each text in this group equals its member name, so nameof(Constants.MainPage) gives the
        /// same string as Constants.MainPage.
        /// </summary>
        public static readonly string LoginPage = "LoginPage";
        public static readonly string IntroPage = "IntroPage";
        public static readonly string GuidePage = "GuidePage";
        public static readonly string MenuPage = "MenuPage";
        public static readonly string NotificationPermission =
            "NotificationPermission";


        // GEO and Beacon status keys
        public static readonly string GUIDE_EXTRA_ACTION_KEY = "GuideExtraActionKey";
        public static readonly string GUIDE_ACTION_INIT = "GuideInit";
        public static readonly string GUIDE_ACTION_GEO = "GuideGeo";
        public static readonly string GUIDE_ACTION_BEACON = "GuideBeacon";

        #endregion

        #region Settings plugin keys

        //Configuration JSON update keys
        public static readonly string OnGuideStyleConfigSetKey = "OnGuideStyleConfigSetKey";
        public static readonly string OnGuideActionsConfigSetKey = "OnGuideActionsConfigSetKey";
        public static readonly string OnSettingsPageConfigSetKey = "OnSettingsPageConfigSetKey";
        /// <summary>
        /// Unlike its neighbours, whose text equals their member name, this text starts lowercase
        /// and differs from the name; ordinary string comparison is case-sensitive, so it must be
        /// used as written.
        /// </summary>
        public static readonly string SETTINGS_CONFIG_UPDATED_VERSION = "settingsConfigUpdatedVersionKey";
        public static readonly string OnGuideUseCardLayoutKey = "OnGuideUseCardLayoutKey";
        public static readonly string OnGuideUseImageAsBackgroundKey = "OnGuideUseImageAsBackgroundKey";
        public static readonly string OnGuideUseDarkThemeKey = "OnGuideUseDarkThemeKey";
        public static readonly string OnGuideShowIntroKey = "OnGuideShowIntroKey";

        #endregion

        #region UI constants

        //image files constants saved to local cot  
        public static readonly string IMAGE_GUIDE_MAIN = "guide_main_page.png";

        //page header background
        public static readonly string IMAGE_GUIDE_DETAILS = "guide_details_page.png";

        //Android icon mipmaps
        public static readonly string ICON_APP_ANDROID = "appicon.png";

        //iOS Launch Image
        public static readonly string ICON_APP_IOS = "AppIconImage";

        //Android Splash Logo drawable
        public static readonly string BACKGROUND_IMAGE_ANDROID = "background.png";

        //iOS Launch Image
        public static readonly string BACKGROUND_IMAGE_IOS = "LaunchImages";

        //Platform icons
        public static readonly string ICON_MAIN_MENU_IOS = "ic_menu.png";

        //Guide details page actionbar
        public static readonly string ICON_OPEN_IN_BROWSER_ANDROID_LIGHT = "ic_open_in_browser_light.png";

        //Guide details page actionbar
        public static readonly string ICON_OPEN_IN_BROWSER_ANDROID_DARK = "ic_open_in_browser_dark.png";

        //Guide details page actionbar
        public static readonly string ICON_OPEN_IN_BROWSER_IOS = "ic_open_in_browser.png";

        //Guide details page actionbar
        public static readonly string ICON_SHARE_IOS = "ic_share.png";

        /// <summary>
        /// Each pair names its light file with a _light suffix and its dark file with none, e.g.
        /// ic_audience_light.png and ic_audience.png.
        /// </summary>
        public static readonly string PLATFORM_ICON_AUDIENCE_LIGHT = "ic_audience_light.png";

        public static readonly string PLATFORM_ICON_AUDIENCE_DARK = "ic_audience.png";

        public static readonly string PLATFORM_ICON_LANGUAGE_LIGHT = "ic_language_light.png";

        public static readonly string PLATFORM_ICON_LANGUAGE_DARK = "ic_language.png";

        public static readonly string PLATFORM_ICON_MORE_LIGHT = "ic_more_light.png";

        public static readonly string PLATFORM_ICON_MORE_DARK = "ic_more.png";

        //Guide details page actionbar
        public static readonly string ICON_SHARE_ANDROID_LIGHT = "ic_share_light.png";

        //Guide details page actionbar
        public static readonly string ICON_SHARE_ANDROID_DARK = "ic_share_dark.png";

        //Map layer images
        public static readonly string ICON_MAP_BEACON_MARKER = "ic_map_marker_red.png";
        /// <summary>
        /// Marker colour is carried in the file name: red for beacons, green for geofences.
        /// </summary>
        public static readonly string ICON_MAP_GEOFENCE_MARKER = "ic_map_marker_green.png";
        public static readonly string ICON_MAP_USER_MARKER = "ic_map_user_marker.png";
        public static readonly string ICON_MAP_USER_DIRECTION_MARKER = "ic_map_user_direction_marker.png";
        // Zones created by guests are drawn purple.
        public static readonly string ICON_MAP_GUEST_MARKER = "ic_map_marker_purple.png";

        // Page action slot of the map page's follow-user button (the middle one).
        public const int TAP_ACTION_INDEX_TOGGLE_MAP_FOLLOW_USER = 2;

        // Days small icons (language, audience) stay in the image cache when preloaded.
        public const int FFIMAGE_LOAD_MAX_RETRY_SHORT = 1;

        //Other image size constants
        public const double SmallScreenSizeLimit = 640d;
        #endregion

        public static readonly string APP_CONFIGURATION_FILE = "AppConfiguration.json";

        #region Display keys

        /// <summary>
        /// These texts follow no shared pattern (snake_case, run-together, camelCase), so take them
        /// from these members instead of retyping them.
        /// </summary>
        public static readonly string BASE_URL_KEY = "base_url_key";
        public static readonly string DISPLAY_CONTENT_ID = "displaykontentkey";
        public static readonly string DISPLAY_ID = "displayIdKey";

        #endregion

        #region Uri

        /// <summary>
        /// Ends with a slash, so a status id is appended directly with no separator added.
        /// </summary>
        public static readonly string URL_TWITTER_STATUS_PAGE =
            "https://mobile.twitter.com/SCREEN_NAME/status/";
        public static readonly string URL_DEVELOPER_HOME_PAGE = "http://developer.example/";
        #endregion

        #region LannoLix beacon region unique ID

        //Same as in app.config for use in core library in a portable way w/o context config
        public static readonly string FORUM_BEACON_REGION_UUID =
            "921ebaaa-52ab-4fe5-bf00-aac13806630b";

        //Same as in app.config for use in core library in a portable way w/o context config
        public static readonly string FORUM_BEACON_REGION_NAME = "Forum";

        public static readonly int FORUM_BEACON_REGION_MAJOR = 0;

        #endregion


        #region Image size utility constants

        /// <summary>
        /// Both begin with '?', so each forms the whole query string when appended to an image
        /// path: photo.jpg becomes photo.jpg?w=600&amp;mode=shrink. List images ask for width 600,
        /// item icons for 120.
        /// </summary>
        public static readonly string PARAM_LIST_IMAGE_SIZE = "?w=600&mode=shrink";
        public static readonly string PARAM_LIST_ITEM_ICON_SIZE = "?w=120&mode=shrink";
        #endregion


        #region DEBUG SWITCH KEYS

        /**
         * GEOFENCE AND BEACON on screen dialogs for debug
         */
        public static readonly string OnBeaconsDebugDialogsKey = "OnBeaconsDebugDialogsKey";
        /// <summary>
        /// Every key text in this debug group equals its member name.
        /// </summary>
        public static readonly string OnGeofencesDebugDialogsKey =
            "OnGeofencesDebugDialogsKey";
        public static readonly string OnAccuracyInMeterEnteredKey =
            "OnAccuracyInMeterEnteredKey";
        public static readonly string OnGeoRadiusInMeterEnteredKey =
            "OnGeoRadiusInMeterEnteredKey";
        public static readonly string OnMaxDistanceInMeterEnteredKey =
            "OnMaxDistanceInMeterEnteredKey";
        public static readonly string OnMinDistanceInMeterEnteredKey =
            "OnMinDistanceInMeterEnteredKey";

        public static readonly string OnDebugDialogsKey = "OnDebugDialogsKey";
        public static readonly string DevOpsDialogsKey = "DevOpsDialogsKey";

        /// <summary>
        /// [Flags] marks the members as bits to combine with | and test with &amp; or HasFlag; each
        /// member holds at most one bit except NONE and the two All values.
        /// </summary>
        [Flags]
        public enum DEBUG_FLAGS : int
        {
            /// <summary>
            /// Zero: HasFlag(NONE) is true for every value, so test for no flags with == NONE.
            /// </summary>
            NONE = 0 << 0,
            /// <summary>
            /// Shifts start at 1, so value 1 (bit 0) has no name; BEACON is 2 and WARNING, 1
            /// &lt;&lt; 15, is 32768.
            /// </summary>
            BEACON = 1 << 1,
            GEOFENCE = 1 << 2,
            LIFECYCLE = 1 << 3,
            EXCEPTION = 1 << 4,
            ANALYTICS = 1 << 5,
            WEBVIEW_JS = 1 << 6,
            NATIVE = 1 << 7,
            MAP = 1 << 8,
            GUIDE = 1 << 9,
            CONFIG = 1 << 10,
            NOTIFICATION = 1 << 11,
            NETWORK = 1 << 12,
            VENUE = 1 << 13,
            VIEW = 1 << 14,
            WARNING = 1 << 15,
            /// <summary>
            /// Sets every named bit from BEACON to WARNING: 2 + 4 + ... + 32768 = 65534 (0xFFFE),
            /// leaving bit 0 clear. A new flag stays outside All until it is added to this list.
            /// </summary>
            All = GEOFENCE | BEACON | NETWORK | WEBVIEW_JS | VENUE |
            ANALYTICS | GUIDE | CONFIG | EXCEPTION | LIFECYCLE |
            NOTIFICATION | MAP | NATIVE | VIEW | WARNING,

            // Other names the callers use for the flags above.
            Geofence = GEOFENCE,
            /// <summary>
            /// Aliases reuse an existing bit, so they add nothing and cannot be told apart from it
            /// at run time, and ToString on such a value may print either name. Six names,
            /// EXCEPTION included, share one bit, so turning on any one turns on all.
            /// </summary>
            API = NETWORK,
            APP_CONFIG = CONFIG,
            APP_ERROR = EXCEPTION,
            ERROR = EXCEPTION,
            LOG_LEVEL_ERROR = EXCEPTION,
            DEBUG_FLAGS_EXCEPTIONS = EXCEPTION,
            DEBUG_RELEASE = EXCEPTION,
            ALERTS = NATIVE,
            BGUIDE_MAP = MAP,
            BGUIDE_CURRENT_DISPLAY = GUIDE,
            DEBUG_WEBVIEW = WEBVIEW_JS,
            DEBUG_CALLBACTION = WEBVIEW_JS,
            DEBUG_FLAGS_VIEW = VIEW,
            TRACE_VPCARD = VIEW,
            /// <summary>
            /// Equal to All, 65534.
            /// </summary>
            Test_ALL = All
        }


        public static readonly string DebugFlagsKey = "debugFlagsKey";

        /**
         * UI interactions button overrides for debugging
         */

        public static readonly string OnAppTestModeGuideShowModalDetailsPage =
            "OnAppTestModeGuideShowModalDetailsPage";
        public static readonly string OnAppTestModeGamesAvaialable =
            "OnAppTestModeGamesAvaialable";
        /// <summary>
        /// The text does not equal the member name, unlike every other key in this group.
        /// </summary>
        public static readonly string OnAppTestModeGamePlayEmbedded =
            "OnTestModeGamePlayEmbeddedKey";
        public static readonly string OnAppTestModeShowGuideMap
            = "OnAppTestModeShowGuideMap";
        public static readonly string OnAppTestModeGuideMapFollowUser
            = "OnAppTestModeGuideMapFollowUser";
        public static readonly string OnAppTestModeGuideMapPanningAllowed
            = "OnAppTestModeGuideMapPanningAllowed";

        public static readonly string OnAppTestModeGuideAlwaysAllowContent =
            "OnAppTestModeGuideAlwaysAllowContent";


        //Media playback mode local setting overrides
        public static readonly string OnAppTestModeShow360Embedded
            = "OnAppTestModeShow360Embedded";
        #endregion

        #region Notification Contants
        /// <summary>
        /// Ids are offsets from this private base, giving 1001 for beacons and 1002 for geofences;
        /// a new notification takes the next offset so ids stay distinct.
        /// </summary>
        private static readonly int NOTIFICATION_ID_BASE = 1000;
        public static readonly int NOTIFICATION_ID_BEACON = NOTIFICATION_ID_BASE + 1;
        public static readonly int NOTIFICATION_ID_GEOFENCE = NOTIFICATION_ID_BASE + 2;
        #endregion


        #region Reference animation resource name
        /// <summary>
        /// Animation resources are named with the .json extension included.
        /// </summary>
        public static readonly string ANIMATION_EXPLORE_NEARBY = "anim_explore_nearby.json";

        public static readonly string ANIMATION_UPDATE = "anim_update.json";

        public static readonly string ANIMATION_SWIPE_LEFT = "anim_swipe_left.json";
        #endregion


        /// <summary>
        /// Neither const nor readonly: any code can reassign it, and every reader in the process
        /// sees the new value. Starts at 10.
        /// </summary>
        public static int NO_BEACONS_RANGED_COUNT = 10;
    }
}
