/*
 * Header section of the menu, filled from a PageConfig's page-info fields. A null config yields
 * empty texts and the resource fallback colors. The visibility flags follow from which texts are
 * non-blank.
 */
using Forum.Models.AppConfig;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    public class MenuHeader : MenuSection
    {
		public MenuHeader() : base (MenuSectionType.Header)
		{
        }

		public MenuHeader(PageConfig config) : base (MenuSectionType.Header)
		{
			Populate(config);
		}

		public void Populate(PageConfig config)
		{
			// Each text falls back to an empty string, so the matching visibility flag is false
			// rather than reading a null.
			MenuTitle = config?.PageInfoTitle ?? string.Empty;
            MenuSubtitle = config?.PageInfoSubtitle ?? string.Empty;
            MenuIcon = config?.PageInfoIcon ?? string.Empty;
            MenuLogo = config?.PageInfoLogo ?? string.Empty;
            // Always cleared here, so MenuImageIsVisible is false after Populate.
            MenuImage = string.Empty;

			// The header color comes first because the text color is contrast-checked against it.
			// The text color uses the config value or the navigation bar title resource.
			ListHeaderColor = ColorHelper.ColorValidateHexColorAndAlpha(config?.PageInfoColor, Common.Resources.AppConfigResources.ColorPrimaryDark);
			ListHeaderTextColor = ColorHelper.ValidateBackgroundColorContrast(ColorHelper.ColorValidateHexColorAndAlpha(config?.PageInfoTextColor, Common.Resources.AppConfigResources.ColorNavigationBarTitle), ListHeaderColor);
		}

		/// <summary>
		/// Property initializers run before the constructor body, so Populate overrides these
		/// defaults.
		/// </summary>
		public Color ListHeaderColor { get; set; } = ColorHelper.DefaultPlatformColor();

		public Color ListHeaderTextColor { get; set; } = Color.White;

		public string MenuTitle { get; set; }

        public string MenuSubtitle { get; set; }

        public string MenuIcon { get; set; }

        public string MenuLogo { get; set; }

        public string MenuImage { get; set; }

        public bool MenuLogoIsVisible => !string.IsNullOrWhiteSpace(MenuLogo);

        public bool MenuImageIsVisible => !string.IsNullOrWhiteSpace(MenuImage);

        public bool MenuIconIsVisible => !string.IsNullOrWhiteSpace(MenuIcon);

        public bool UsesSafeArea { get; set; }
	}
}
