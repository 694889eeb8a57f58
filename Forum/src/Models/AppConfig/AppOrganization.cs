/*
 * Top-level app configuration for an organization: base URL, beacon and region settings, images
 * and colours, and lists of localizations and venue configurations. Images here are plain strings
 * rather than the admin Image objects.
 */
using System.Collections.Generic;

namespace Forum.Models.AppConfig
{
    public class AppOrganization
    {
        public string BaseUrl { get; set; }

        public string BeaconUUID { get; set; }
        public bool? FullScreenApp { get; set; }

        public string RegionIdentifier { get; set; }

        public double? NearbyVenueDistanceThreshold { get; set; }

        public string IconImage { get; set; }

        public string LogoImage { get; set; }

        public string FeatureImage { get; set; }

        public string AccentColor { get; set; }

        public string PrimaryColor { get; set; }

        public string PrimaryDarkColor { get; set; }

        public string PageBackgroundColor { get; set; }

        public string PageTitleColor { get; set; }


        /// <summary>
        /// Both lists stay null until assigned.
        /// </summary>
        public IList<AppOrgLocalization> Localizations { get; set; }
        public IList<AppVenueConfiguration> VenueConfigurations { get; set; }
    }
}
