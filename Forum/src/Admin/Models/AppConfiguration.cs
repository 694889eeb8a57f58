/*
 * Describes one customer's app: its name and package, iOS and Android identifiers, and App Center,
 * HockeyApp and VSTS ids split by platform and by prod or test. It also holds child lists of
 * builds, app-level localizations and per-venue localizations. Each child points back through an
 * App property that is kept out of JSON, so serializing an app walks down its lists without
 * looping.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    [JsonObject]
    public class AppConfiguration
    {
        /// <summary>
        /// Only the two localization lists start empty; Builds is left null until assigned, so code
        /// reading it must expect null.
        /// </summary>
        public AppConfiguration()
        {
            Localizations = new List<AppLocalization>();
            VenueLocalizations = new List<AppVenueLocalization>();
        }

        public int Id { get; set; }
        public int CustomerId { get; set; }
        /// <summary>
        /// Excluded from JSON so that serializing a customer's Apps list does not loop back to the
        /// customer.
        /// </summary>
        [JsonIgnore]
        public Customer Customer { get; set; }

        public string Name { get; set; }
        public string PackageName { get; set; }

        /// <summary>
        /// When the JSON has no DefaultLocale, Newtonsoft leaves this initial value in place.
        /// </summary>
        public string DefaultLocale { get; set; } = "en";

        public string IOSBundleId { get; set; }
        public string IOSVersionCode { get; set; }
        public string IOSVersionName { get; set; }

        public string AndroidPackageName { get; set; }
        public string AndroidVersionCode { get; set; }
        public string AndroidVersionName { get; set; }

        public string AppCenterOrgName { get; set; }
        public string AppCenterIdProdAndroid { get; set; }
        public string AppCenterIdProdiOS { get; set; }

        public string AppCenterAppNameAndroid { get; set; }
        public string AppCenterAppNameiOS { get; set; }

        public string HockeyAppIdProdAndroid { get; set; }
        public string HockeyAppIdProdiOS { get; set; }

        public string HockeyAppIdTestAndroid { get; set; }
        public string HockeyAppIdTestiOS { get; set; }

        public string VSTSBuildIdProdAndroid { get; set; }
        public string VSTSBuildIdProdiOS { get; set; }

        public string VSTSBuildIdTestAndroid { get; set; }
        public string VSTSBuildIdTestiOS { get; set; }

        public string VSDevOpsAppCenterOrgName { get; set; }
        public string VSDevOpsAppCenterAppNameAndroid { get; set; }
        public string VSDevOpsAppCenterAppNameiOS { get; set; }

        public IList<AppBuildConfiguration> Builds { get; set; }
        public IList<AppLocalization> Localizations { get; set; }
        public IList<AppVenueLocalization> VenueLocalizations { get; set; }
        public bool BackgroundAudio { get; set; }
    }
}
