/*
 * Per-locale venue text that adds a start-guide button label and four page configs to
 * CommonLocalization; it is separate from the admin AppVenueLocalization.
 */
namespace Forum.Models.AppConfig
{
    public class AppVenueLocalization : CommonLocalization
    {
        public string StartGuideButtonLabel { get; set; }

        public PageConfig GuidesPage { get; set; }
        public PageConfig ExhibitionsPage { get; set; }
        public PageConfig NearbyDisplayPage { get; set; }
        public PageConfig GamesPage { get; set; }
    }
}
