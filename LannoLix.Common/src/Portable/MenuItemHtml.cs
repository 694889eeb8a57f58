using Forum.Models.Guide;

namespace LannoLix.Portable
{
    /// <summary>
    /// A menu row for a static HTML page from the server. Two rows are equal when they show the
    /// same page.
    /// </summary>
    public class MenuItemHtml : MenuItem
    {
        public MenuItemHtml(int id, Page page, string description) : base(id, PageContentType.Html, page?.ShortTitle)
        {
            StaticPage = page;
            if (!string.IsNullOrWhiteSpace(description))
                Description = description;
        }

        public Page StaticPage { get; }

        public override bool Equals(object obj)
        {
            return obj is MenuItemHtml other && other.StaticPage?.Id == StaticPage?.Id;
        }

        public override int GetHashCode()
        {
            return StaticPage?.Id ?? 0;
        }
    }
}
