using Forum.Models.AppConfig;

namespace LannoLix.Portable
{
    public class VenueConfiguration : BaseConfig
    {
        public VenueConfiguration()
        {

            // Defaults apply to every venue created with this constructor; values loaded
            // afterwards overwrite them, so unset fields keep these rather than zero or false.
            GeoLocationAccuracyInMeter = 1;
            // 5000 m of allowed distance with 1 m accuracy, and the map zooms to the user within
            // 100 m.
            GeoLocationMaxDistanceInMeter = 5000;
            GeoLocationZoomDistanceInMeter = 100;

            GuideUseCardLayout = true;
            GuideShowDarkTheme = true;
            GuideShowOnboarding = true;
            GuideShowCarouselExplorePage = true;

            // The exhibitions, map and info actions start hidden while the layout, theme,
            // onboarding and vibration options start on.
            GuideShowExhibitionsAction = false;
            GuideShowMapAction = false;
            GuideShowInfoAction = false;
            GuideVibrateOnNewContent = true;
            GuideHidePageTitleBar = true;
            GuideShowModalDetailsPage = true;

            // These flags decide whether the user may change the matching guide options in
            // settings.
            SettingsShowGuideUseCardLayoutOption = true;
            SettingsShowGuideUseDarkThemeOption = true;
            SettingsShowGuideHideTitlebarOption = true;
            SettingsShowGuideOnboardingOption = true;

            FollowUser = true;
            AlwaysAllowContent = true;

            // Venues load static menu items by default, the opposite of the root configuration.
            LoadStaticMenuItems = true;
        }

        public int? BeaconMajor { get; set; }

        /// <summary>
        /// Last know latitude
        /// </summary>
        public double Latitude { get; set; }
        /// <summary>
        /// Last know longitude
        /// </summary>
        public double Longitude { get; set; }
        /// <summary>
        /// To let a venue app know when a user is nearby, set the accuracy in meter and max distance in meter in 
        /// order to activate the content.
        /// </summary>
        public int GeoLocationAccuracyInMeter { get; set; }
        //The max distance the user can be away in meter and still see content. If 0, the user need to be at the location in order to activate the content
        public int GeoLocationMaxDistanceInMeter { get; set; }
        //The distance the user need to be in meter in order to zoom in to the map and focus on the users location 
        public int GeoLocationZoomDistanceInMeter { get; set; }

        //intro page
        public string GuideIntroFrontPageImage { get; set; }
        public string GuideIntroDetailsPageImage { get; set; }

        public bool GuideUseCardLayout { get; set; }
        public bool GuideShowDarkTheme { get; set; }
        public bool GuideHidePageTitleBar { get; set; }

        public bool GuideShowOnboarding { get; set; }
        public bool GuideShowModalDetailsPage { get; set; }
        public bool GuideShowCarouselExplorePage { get; set; }

        public bool GuideShowExhibitionsAction { get; set; }
        public bool GuideShowMapAction { get; set; }
        public bool GuideShowInfoAction { get; set; }
        public bool GuideVibrateOnNewContent { get; set; }

        //App settings options
        public bool SettingsShowGuideUseCardLayoutOption { get; set; }
        public bool SettingsShowGuideUseDarkThemeOption { get; set; }
        public bool SettingsShowGuideHideTitlebarOption { get; set; }
        public bool SettingsShowGuideOnboardingOption { get; set; }

        //Geo location
        public bool FollowUser { get; set; }
        public bool AlwaysAllowContent { get; set; }

        /// <summary>
        /// Holds only when Localization is an AppVenueLocalization; any other instance or a null
        /// Localization makes this return null rather than throw.
        /// </summary>
        public AppVenueLocalization VenueLocalization
            => Localization as AppVenueLocalization;
    }
}
