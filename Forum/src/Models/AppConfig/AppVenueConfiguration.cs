/*
 * Per-venue app configuration: position and geo-location limits, beacon major, images, colours,
 * guide display switches, settings-screen options and per-locale text. Every property is nullable
 * or a reference type, so an unset value reads as null. Venue, by contrast, stores latitude and
 * longitude as plain doubles.
 */
using System.Collections.Generic;

namespace Forum.Models.AppConfig
{
    public class AppVenueConfiguration
    {
        public int? Id { get; set; }

        public bool? FollowUser { get; set; }

        public bool? AlwaysAllowContent { get; set; }

        public int? BeaconMajor { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public double? NearbyVenueDistanceThreshold { get; set; }
        public int? GeoLocationAccuracyInMeter { get; set; }
        public int? GeoLocationMaxDistanceInMeter { get; set; }
        public int? GeoLocationZoomDistanceInMeter { get; set; }

        public string IconImage { get; set; }
        public string LogoImage { get; set; }
        public string FeatureImage { get; set; }
        public string GuideIntroFrontPageImage { get; set; }
        public string GuideIntroDetailsPageImage { get; set; }

        public string AccentColor { get; set; }
        public string PrimaryColor { get; set; }
        public string PrimaryDarkColor { get; set; }

        public string PageBackgroundColor { get; set; }

        public string PageTitleColor { get; set; }

        /// <summary>
        /// Where Venue keeps one GuideLayout value, this type has separate booleans for card
        /// layout, dark theme and hidden title bar.
        /// </summary>
        public bool? GuideUseCardLayout { get; set; }
        public bool? GuideShowDarkTheme { get; set; }
        public bool? GuideHidePageTitleBar { get; set; }
        public bool? GuideShowOnboarding { get; set; }
        public bool? GuideShowModalDetailsPage { get; set; }
        public bool? GuideShowCarouselMapPage { get; set; }
        public bool? GuideShowCarouselExplorePage { get; set; }
        public bool? GuideShowExhibitionsAction { get; set; }
        public bool? GuideShowMapAction { get; set; }
        public bool? GuideShowInfoAction { get; set; }

        /// <summary>
        /// These four settings options pair with four of the guide switches above: card layout,
        /// dark theme, hidden title bar and onboarding.
        /// </summary>
        public bool? SettingsShowGuideUseCardLayoutOption { get; set; }
        public bool? SettingsShowGuideUseDarkThemeOption { get; set; }
        public bool? SettingsShowGuideHideTitlebarOption { get; set; }
        public bool? SettingsShowGuideOnboardingOption { get; set; }

        /// <summary>
        /// These are Forum.Models.AppConfig.AppVenueLocalization objects, not the admin class of
        /// the same name.
        /// </summary>
        public IList<AppVenueLocalization> Localizations { get; set; }
    }
}
