/*
 * Text, colours, images and menu placement for one localized page; Feed and BottomPageLocalization
 * derive from it.
 */
namespace Forum.Admin.Models
{
    public class PageLocalization
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string ContentTitle { get; set; }
        public string ContentSubtitle { get; set; }
        public string ContentDescription { get; set; }
        public string MenuTitle { get; set; }
        public Image LogoImage { get; set; }
        public Image BackgroundImage { get; set; }
        public string BackgroundImageOverlayColour { get; set; }
        public string BackgroundColour { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Null unless set. The Feed constructor sets section 1 and the BottomPageLocalization
        /// constructor sets section 2, both at order 0.
        /// </summary>
        public int? MenuSection { get; set; }
        public int? Order { get; set; }
    }
}
