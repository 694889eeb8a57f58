/*
 * Guide screen view model that starts as the Main view with a Consumable page and empty map data.
 * Its content type is read through from the attached display content.
 */
using LannoLix.Common.BeaconGuide.Models;
using LannoLix.Models;
using Forum.Models;

namespace LannoLix.Portable
{
    public class GuideViewItem : VPLayoutViewModel
    {
        public GuideViewItem() : base()
        {
            ViewType = GuideViewType.Main;
            PageType = GuidePageType.Consumable;
            MapData = new GuideMapData();
        }

        public GuideDisplayContent DisplayContent { get; set; }

        public GuideMapData MapData { get; set; }

        public Common.Models.GameData GameData { get; set; }

        public GuideViewType ViewType { get; set; }

        public GuidePageType PageType { get; set; }

        public ContentType ContentType
        {
			// Falls back to the enum's default value when DisplayContent or its Content is null.
			get { return DisplayContent?.Content?.Type ?? default(ContentType); }
        }
    }
}
