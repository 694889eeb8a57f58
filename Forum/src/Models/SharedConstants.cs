/*
 * Collects constants shared across the app: relative client API request paths, JavaScript call
 * strings for the web view, integer message and status codes exchanged with the web client, color
 * thresholds and text length limits. Every Request* path begins with the same client API prefix.
 * The integer codes sit in separate ranges: 100 to 500 page status, 1001 to 1005 game, 2001
 * dialog, 3001 to 3002 API requests, 4000 loaded, 5000 to 5001 game task data, 6001 to 6005 media.
 * Because the ranges don't overlap, one integer identifies its kind.
 */
namespace Forum.Models {
    public static class SharedConstants {
        public const string DefaultFallbackLanguageCode = "en";

        /// <summary>
        /// 5000 ms is a five second timeout.
        /// </summary>
        public const int REQUEST_TIMEOUT_MS = 5000;
        /// <summary>
        /// The Request* paths repeat this prefix as literals, while GetSharedContentUrl is built
        /// from it.
        /// </summary>
        public const string API = "api/Client/";
        public const string RequestGetStaticPages = "api/Client/GetStaticPages"; 
        public const string RequestGetGames = "api/Client/GetGames";
        public const string RequestPostAddSharedLinkToContent = "api/Client/AddSharedLinkToContent";
        public const string RequestPostStopGame = "api/Client/StopGame";
        public const string RequestPostStartGame = "api/Client/StartGame";
        public const string RequestPostUseGameTaskHint = "api/Client/UseGameTaskHint";        
        public const string RequestGetAppConfiguration = "api/Client/GetAppConfiguration";
        public const string RequestGetGuideConfiguration = "api/Client/GetGuideConfiguration";
        public const string RequestGetExhibitions = "api/Client/GetExhibitions";
        public const string RequestGetExhibitionItem = "api/Client/GetExhibitionItem";
        public const string RequestGetBeacons = "api/Client/GetBeacons";
        public const string RequestGetMaps = "api/Client/GetMaps";
        public const string RequestPostReportClientLocation = "api/Client/ReportClientLocation";
        public const string RequestPostReportBatteryStatus = "api/Client/ReportBatteryStatus";
        
        public const string InstallAppUrlSegment = "installapp";

        public const string DO_ON_DEVICE_CALLBACK = "doOnDevice";
        public const string JS_MEDIA_PLAYBACK_STOP = "stopPlayback()";
        public const string JS_MEDIA_PLAYBACK_START = "startPlayback()";
        public const string JS_MEDIA_PLAYBACK_PAUSE = "pausePlayback()";
        public const string JS_MEDIA_EXIT_FULLSCREEN = "exitFullscreen()";
        public const string JS_MEDIA_REQUEST_SENSOR_PERMISSION = "requestSensorPermission()";
        /// <summary>
        /// The two placeholders are filled unquoted, so string.Format with 2001 and false gives
        /// doOnWebClient(2001,false), and a string argument must carry its own JavaScript quotes.
        /// </summary>
        public const string DO_ON_WEB_CLIENT_CALLBACK = "doOnWebClient({0},{1})";
        /// <summary>
        /// As text "false" it drops into the unquoted placeholder as a JavaScript boolean literal.
        /// </summary>
        public const string WebClientDefaultActionValue = "false";

        public const string GAME_TASK_HINT_IS_USED = "HintIsUsed";

        public const int WebPageContentLoaded = 4000; // can be used to detect end of loading and the showing of the spinner

        public const int SetGameTaskInitialData = 5000;
        public const int ShowUserGameTaskResult = 5001;

        public const int WebPageStatusLoading = 100;
        public const int WebPageStatusReady = 200;
        public const int WebPageStatusReload = 300;
        public const int WebPageStatusError = 400;
        public const int WebPageStatusNetwork = 500;

        // dependent upon src/js/forum/GameTask.js do not change without retesting in Content Web client
        public const int GameStatusTaskCanceled = 1001;
        public const int GameStatusTaskSolved = 1002;
        public const int GameStatusTaskDone = 1003;
        public const int GameStatusTaskHint = 1004;
        public const int GameStatusDone = 1005;


        public const int WebPageShowDialog = 2001;

        public const int WebPageApiGetRequest = 3001;
        public const int WebPageApiPostRequest = 3002;

        /// <summary>
        /// Private base value: the media states are offsets 1 to 5, giving 6001 for error through
        /// 6005 for stopped.
        /// </summary>
        private const int MediaState = 6000;
        public const int MediaStateError = MediaState + 1;
        public const int MediaStateBuffering = MediaState + 2;
        public const int MediaStatePlaying = MediaState + 3;
        public const int MediaStatePaused = MediaState + 4;
        public const int MediaStateStopped = MediaState + 5;

        public const double Color_Alpha_Threshold = 0.7;

        // luminance threshold photometric or digital ITU-R BT.709 has been determined empirically
        // see https://en.wikipedia.org/wiki/Relative_luminance
        public const double Color_Luminance_Threshold = 0.69;
        /// <summary>
        /// These weights sum to 1.0 (0.2126 + 0.7152 + 0.0722), so channels scaled to 0 to 1 give a
        /// luminance in 0 to 1 that compares directly with Color_Luminance_Threshold.
        /// </summary>
        public const double Luminance_Threshold_Red_Color = 0.2126;
        public const double Luminance_Threshold_Green_Color = 0.7152;
        public const double Luminance_Threshold_Blue_Color = 0.0722;

        /// <summary>
        /// Concatenation yields "api/Client/GetSharedContent?id={0}", so string.Format with id 42
        /// gives "api/Client/GetSharedContent?id=42".
        /// </summary>
        public const string GetSharedContentUrl = API + "GetSharedContent?id={0}";

        /// <summary>
        /// Text length limits: exhibition long titles (30) allow more than short titles (20).
        /// </summary>
        public const int MaxTextLengthExhibitionDescription = 200;
        public const int MaxTextLengthExhibitionShortTitle = 20;
        public const int MaxTextLengthExhibitionLongTitle = 30;
        public const int MaxTextLengthContentDescription = 60;
        public const int MaxTextLengthContentTitle = 30;
    }
}
