using System.Collections.Generic;

namespace Forum.Models.AppConfig
{
    /// <summary>
    /// Texts and pages shared by the organisation and venue localizations. A page left null has no
    /// settings in this locale.
    /// </summary>
    public class CommonLocalization : Localization
    {
        public string Name { get; set; }

        public string SocialInfoText { get; set; }
        public IList<SocialSite> SocialSites { get; set; }

        public string EnterTitle { get; set; }
        public string EnterMessage { get; set; }
        public string ExitTitle { get; set; }
        public string ExitMessage { get; set; }
        public string NearbyTitle { get; set; }
        public string NearbyMessage { get; set; }

        public PageConfig MainMenuPage { get; set; }
        public PageConfig AboutPage { get; set; }
        public PageConfig IntroPage { get; set; }
        public PageConfig SettingsPage { get; set; }

        public IList<PageConfig> RssFeedPages { get; set; }
        public IList<PageConfig> PodcastFeedPages { get; set; }
        public IList<PageConfig> TwitterFeedPages { get; set; }
    }
}
