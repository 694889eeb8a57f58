/*
 * Holds one locale's text, images, pages and feeds for a whole app, linked to its AppConfiguration
 * by AppConfigurationId. Serializing it writes the pages, feeds and AppIntro in full but skips the
 * App back-reference.
 */
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    [JsonObject]
    public class AppLocalization
    {
        public int Id { get; set; }
        public int AppConfigurationId { get; set; }
        /// <summary>
        /// Skipped in JSON because AppConfiguration.Localizations contains this object, and
        /// serializing the app would otherwise recurse.
        /// </summary>
        [JsonIgnore]
        public AppConfiguration App { get; set; }

        public string Locale { get; set; }
        public string AppName { get; set; }

        public Image IconImage { get; set; }
        public Image LaunchImage { get; set; }
        public Image FeatureImage { get; set; }
        public Image LogoImage { get; set; }
        public Image MarketingImage { get; set; }

        /// <summary>
        /// VenuesPage is a plain PageLocalization whose MenuSection and Order start null. The
        /// About, Intro and Settings pages are BottomPageLocalization objects that start in section
        /// 2 at order 0, and each Feed starts in section 1 at order 0.
        /// </summary>
        public PageLocalization VenuesPage { get; set; }
        public BottomPageLocalization AboutPage { get; set; }
        public BottomPageLocalization IntroPage { get; set; }
        /// <summary>
        /// The feed arrays have no initializer and stay null until set, so null and an empty array
        /// are different states.
        /// </summary>
        public Feed[] RssFeeds { get; set; }
        public Feed[] PodcastFeeds { get; set; }
        public Feed[] TwitterFeeds { get; set; }
        public BottomPageLocalization SettingsPage { get; set; }

        public string MainMenuTitle { get; set; }
        public string MainMenuShortDescription { get; set; }

        public string HomepageUrl { get; set; }

        public string MainPageTitle { get; set; }
        public string MainPageSubtitle { get; set; }
        public string MainPageText { get; set; }

        public string GuideStartButtonLabel { get; set; }

        public string CompanyInfoText { get; set; }
        public string SocialInfoText { get; set; }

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
        /// Serialized together with its items; AppIntroItem ignores its AppIntro back-reference in
        /// JSON, so this does not loop.
        /// </summary>
        public AppIntro AppIntro { get; set; }
    }
}
