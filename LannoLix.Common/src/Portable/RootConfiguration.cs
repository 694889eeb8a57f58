/*
 * Extends the shared base settings with top-level app data: version, base URL and the list of
 * per-venue configurations.
 */
using Forum.Models.AppConfig;
using System;
using System.Collections.Generic;

namespace LannoLix.Portable
{
    public class RootConfiguration : BaseConfig
    {
        public RootConfiguration(string localCode)
        {
            //Localization
            Locale = localCode;
            NearbyVenueDistanceThreshold = 1000;
            FullScreenApp = true;
            LoadStaticMenuItems = false;
        }

        public int Version { get; set; }
        public DateTime? LastModified { get; set; }
        public string BeaconUUID { get; set; }
        public string BaseUrl { get; set; }
        public IList<VenueConfiguration> VenueConfigurations { get; set; }
        /// <summary>
        /// Yields null when Localization is unset or is not an AppOrgLocalization, since the as
        /// cast fails quietly.
        /// </summary>
        public AppOrgLocalization AppLocalization
            => Localization as AppOrgLocalization;
    }
}
