/*
 * Page localization for a feed URL, preset to menu section 1, order 0.
 */
namespace Forum.Admin.Models
{
    public class Feed : PageLocalization
    {
        public Feed()
        {
            MenuSection = 1;
            Order = 0;
        }

        public string Url { get; set; }

        public bool ViewFeedInBrowser { get; set; }
        public bool ViewContentInBrowser { get; set; }
    }
}
