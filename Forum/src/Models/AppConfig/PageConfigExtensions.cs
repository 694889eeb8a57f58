/*
 * Lets a page configuration be filled in by one chain of calls, where each call changes at most
 * one field of the same PageConfig and passes it on. Every call accepts a null page, so a chain
 * started on a page that doesn't exist runs to the end and yields null instead of throwing.
 */
namespace Forum.Models.AppConfig
{
    /// <summary>
    /// Chained setters for building a PageConfig. Each sets one value and returns the page; a null
    /// value keeps what the page has, and a null page (one that isn't configured) stays null.
    /// </summary>
    public static class PageConfigExtensions
    {
        public static PageConfig SetLogo(this PageConfig page, string logo)
        {
            if (page != null && logo != null) page.PageInfoLogo = logo;
            return page;
        }

        public static PageConfig SetHeroImage(this PageConfig page, string heroImage)
        {
            if (page != null && heroImage != null) page.PageInfoHeroImage = heroImage;
            return page;
        }

        public static PageConfig SetInfoTitle(this PageConfig page, string title)
        {
            if (page != null && title != null) page.PageInfoTitle = title;
            return page;
        }

        public static PageConfig SetInfoSubtitle(this PageConfig page, string subtitle)
        {
            if (page != null && subtitle != null) page.PageInfoSubtitle = subtitle;
            return page;
        }

        public static PageConfig SetInfoDescription(this PageConfig page, string description)
        {
            if (page != null && description != null) page.PageInfoDescription = description;
            return page;
        }

        /// <summary>
        /// The content configuration is an untyped object, so any non-null value replaces the
        /// current one whatever its type.
        /// </summary>
        public static PageConfig SetContentConfig(this PageConfig page, object contentConfig)
        {
            if (page != null && contentConfig != null) page.ContentConfig = contentConfig;
            return page;
        }

        public static PageConfig SetContentUrl(this PageConfig page, string contentUrl)
        {
            if (page != null && contentUrl != null) page.ContentUrl = contentUrl;
            return page;
        }

        /// <summary>
        /// A bool can't be null, so unlike the string setters this always overwrites the flag when
        /// the page exists; passing false clears a flag set earlier in the chain.
        /// </summary>
        public static PageConfig SetOpenContentUrlInBrowser(this PageConfig page, bool openInBrowser)
        {
            if (page != null) page.OpenContentUrlInBrowser = openInBrowser;
            return page;
        }

        public static PageConfig SetOpenContentLinksInBrowser(this PageConfig page, bool openInBrowser)
        {
            if (page != null) page.OpenContentLinksInBrowser = openInBrowser;
            return page;
        }
    }
}
