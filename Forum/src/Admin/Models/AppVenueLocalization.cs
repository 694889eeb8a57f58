/*
 * Holds one locale's text, images, pages and feeds for a single venue inside an app, linked by
 * AppConfigurationId and VenueId. Compared with AppLocalization, it adds guide intro images,
 * exhibitions and games text, and guide, exhibitions, nearby-display and games pages. It has no
 * launch or marketing image, no intro page and no AppIntro.
 */
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    [JsonObject]
    public class AppVenueLocalization
    {
        public int Id { get; set; }

        public int AppConfigurationId { get; set; }
        /// <summary>
        /// Both back-references are skipped in JSON. AppConfiguration.VenueLocalizations and
        /// Venue.AppLocalizations each hold these objects, so following either reference would
        /// recurse.
        /// </summary>
        [JsonIgnore]
        public AppConfiguration App { get; set; }

        public int VenueId { get; set; }
        [JsonIgnore]
        public Venue Venue { get; set; }

        public string Locale { get; set; }
        public string AppName { get; set; }
        /// <summary>
        /// IconImage and the other Image properties stay null until set; each Image carries its own
        /// URL, background colour and anchor.
        /// </summary>
        public Image IconImage { get; set; }

        public Image FeatureImage { get; set; }
        public Image LogoImage { get; set; }
        public Image GuideIntroMainImage { get; set; }
        public Image GuideIntroDetailsImage { get; set; }

        public string MainMenuTitle { get; set; }
        public string MainMenuShortDescription { get; set; }

        public string MainPageTitle { get; set; }

        public string MainPageSubtitle { get; set; }

        public string MainPageText { get; set; }

        public string GuideStartButtonLabel { get; set; }

        public string ExhibitionsPageTitle { get; set; }
        public string ExhibitionsPageSubtitle { get; set; }
        public string ExhibitionsPageText { get; set; }

        public string GamesPageTitle { get; set; }
        public string GamesPageSubtitle { get; set; }
        public string GamesPageText { get; set; }

        public string CompanyInfoText { get; set; }
        public string SocialInfoText { get; set; }

        public string HomepageUrl { get; set; }

        public string FacebookUrl { get; set; }
        public string FacebookTitle { get; set; }

        public string FlickrUrl { get; set; }
        public string FlickrTitle { get; set; }

        public string InstagramUrl { get; set; }
        public string InstagramTitle { get; set; }

        public string LinkedInUrl { get; set; }
        public string LinkedInTitle { get; set; }

        public string PinterestUrl { get; set; }
        public string PinterestTitle { get; set; }

        public string TwitterUrl { get; set; }
        public string TwitterTitle { get; set; }

        public string YoutubeUrl { get; set; }
        public string YoutubeTitle { get; set; }

        public string NearbyTitle { get; set; }
        public string NearbyMessage { get; set; }
        public string EnterTitle { get; set; }
        public string EnterMessage { get; set; }
        public string ExitTitle { get; set; }
        public string ExitMessage { get; set; }

        /// <summary>
        /// GuidePage, ExhibitionsPage, NearbyDisplayPage and GamesPage are plain PageLocalization
        /// objects with null MenuSection and Order until set. AboutPage and SettingsPage start in
        /// menu section 2, and feeds start in section 1.
        /// </summary>
        public PageLocalization GuidePage { get; set; }
        public PageLocalization ExhibitionsPage { get; set; }
        public BottomPageLocalization AboutPage { get; set; }

        /// <summary>
        /// All three feed arrays, including TwitterFeeds further down, stay null until assigned.
        /// </summary>
        public Feed[] RssFeeds { get; set; }
        public Feed[] PodcastFeeds { get; set; }

        public BottomPageLocalization SettingsPage { get; set; }
        public PageLocalization NearbyDisplayPage { get; set; }
        public Feed[] TwitterFeeds { get; set; }
        public PageLocalization GamesPage { get; set; }
    }
}
