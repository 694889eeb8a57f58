using Forum.Models.AppConfig;

namespace LannoLix.Portable
{
    /// <summary>
    /// Settings shared by the organisation root and each venue; subclasses set their own defaults
    /// in their constructors.
    /// </summary>
    public class BaseConfig
    {
        public BaseConfig()
        {
        }

        public int? Id { get; set; }

        //Localization
        public string Locale { get; set; }

        public string AppTheme { get; set; }

        public string RegionIdentifier { get; set; }

        /// <summary>
        /// Distance threshold for treating a venue as nearby; RootConfiguration sets 1000 by
        /// default.
        /// </summary>
        public double NearbyVenueDistanceThreshold { get; set; }

        public string IconImage { get; set; }
        public string LogoImage { get; set; }

        public string FeatureImage { get; set; }

        public string ColorAccent { get; set; }
        public string ColorPrimary { get; set; }
        public string ColorPrimaryDark { get; set; }
        public string ColorPageBackground { get; set; }
        public string ColorNavigationBarTitle { get; set; }

        /// <summary>
        /// Defaults differ: true for venues, false for the root.
        /// </summary>
        public bool LoadStaticMenuItems { get; set; }

        /// <summary>
        /// gets/sets wether or not to use native android navbar.
        /// set to true, to show app content on phones with non standard
        /// screens. 6:8 
        /// 
        /// Note: this option is not configurable via backend config
        /// </summary>
        public bool FullScreenApp { get; set; }

        /// <summary>
        /// Typed as the common base; RootConfiguration and VenueConfiguration cast it to their own
        /// localization type and get null on a mismatch.
        /// </summary>
        public CommonLocalization Localization { get; set; }
    }

}
