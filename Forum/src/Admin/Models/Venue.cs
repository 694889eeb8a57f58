/*
 * Describes one venue of a customer: location, beacon major, brand colours, tri-state display
 * switches, guide layout and per-app localizations. The Customer back-reference is skipped in
 * JSON, so serializing a customer's Venues list does not loop.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    [JsonObject]
    public class Venue
    {
        /// <summary>
        /// Unlike the Customer constructor, this one creates no list, so AppLocalizations stays
        /// null until assigned.
        /// </summary>
        public Venue()
        {
        }

        public int Id { get; set; }
        public int CustomerId { get; set; }
        [JsonIgnore]
        public Customer Customer { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a venue can have no beacon major.
        /// </summary>
        public int? BeaconMajor { get; set; }
        public string HomepageUrl { get; set; }
        public int NumberOfGps { get; set; }
        /// <summary>
        /// Latitude and Longitude are plain doubles, so an unset venue reads as 0, 0 rather than
        /// null.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string ColourAccent { get; set; }
        public string ColourNavigationBarTitle { get; set; }
        public string ColourPrimary { get; set; }
        public string ColourPrimaryDark { get; set; }
        public string ColourWindowBackground { get; set; }
        public string ColourMenuBackground { get; set; }
        public string ColourMenuFooter { get; set; }
        /// <summary>
        /// Each switch is a nullable bool, so null keeps "not set" apart from false.
        /// </summary>
        public bool? ShowNearbyMessage { get; set; }
        public bool? ShowNearbyMessageSettingIsVisible { get; set; }
        public bool? ShowEnterMessage { get; set; }
        public bool? ShowEnterMessageSettingIsVisible { get; set; }
        public bool? ShowExitMessage { get; set; }
        public bool? ShowGuideIntro { get; set; }
        public bool? ShowGuideDetails { get; set; }
        public bool? ShowGuideIntroSettingIsVisible { get; set; }
        public bool? ShowGuideLayoutSettingIsVisible { get; set; }
        public bool? ShowThemeSettingIsVisible { get; set; }
        public bool? ShowTitlebarSettingIsVisible { get; set; }
        public bool? ShowExplorePage { get; set; }
        public bool? ShowMapPage { get; set; }
        public bool? MapFollowUser { get; set; }
        public bool? ShowGuideExhibitionsAction { get; set; }
        public bool? ShowGuideMapAction { get; set; }
        public bool? ShowGuideInfoAction { get; set; }
        public bool? VibrateOnContent { get; set; }
        public bool? VibrateOnContentSettingIsVisible { get; set; }
        public bool? AlwaysAllowContent { get; set; }

        /// <summary>
        /// Read and written through Forum.Models.EnumFlagsJsonConverter instead of Newtonsoft's
        /// default enum handling; an unset value is 0, which matches no GuideLayout member.
        /// </summary>
        [JsonConverter(typeof(Forum.Models.EnumFlagsJsonConverter))]
        public GuideLayout GuideLayout { get; set; }

        public IList<AppVenueLocalization> AppLocalizations { get; set; }
    }
}
