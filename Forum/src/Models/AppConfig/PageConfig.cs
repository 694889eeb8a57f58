/*
 * Settings for one page in the app configuration: title, icon and colours, a menu item config, an
 * info panel, error and loading text, and page-specific content in ContentConfig, which accepts
 * any object.
 */
namespace Forum.Models.AppConfig
{
    public class PageConfig
    {
        public string PageTitle { get; set; }
        public string PageIcon { get; set; }
        public string PageBackgroundColor { get; set; }
        public string PageFooterColor { get; set; }

        public MenuItemConfig MenuItemConfig { get; set; }

        public string PageInfoHeroImage { get; set; }
        public string PageInfoColor { get; set; }
        public string PageInfoIcon { get; set; }
        public string PageInfoLogo { get; set; }
        public string PageInfoTitle { get; set; }
        public string PageInfoSubtitle { get; set; }
        public string PageInfoDescription { get; set; }
        public string PageInfoTextColor { get; set; }

        public string PageErrorTitle { get; set; }
        public string PageErrorMessage { get; set; }
        public string PageLoadingMessage { get; set; }

        // Specifics

        public object ContentConfig { get; set; }
        public string ContentUrl { get; set; }
        /// <summary>
        /// Both browser switches are plain bools, so they start false, unlike the nullable switches
        /// in the venue configuration.
        /// </summary>
        public bool OpenContentUrlInBrowser { get; set; }

        public bool OpenContentLinksInBrowser { get; set; }
    }
}
