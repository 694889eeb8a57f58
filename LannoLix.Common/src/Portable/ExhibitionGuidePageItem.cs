using Forum.Models.AppConfig;
using Forum.Models.Guide;

namespace LannoLix.Portable
{
    /// <summary>
    /// A card in the guides list: the page info to open the guide with and, for a route, its
    /// exhibition (null for the free guide).
    /// </summary>
    public class ExhibitionGuidePageItem : ImageContentModel
    {
        public ExhibitionGuidePageItem(PageConfig pageInfo, Exhibition routeExhibition)
        {
            PageInfo = pageInfo;
            RouteExhibition = routeExhibition;
        }

        public PageConfig PageInfo { get; }

        public Exhibition RouteExhibition { get; }
    }
}
