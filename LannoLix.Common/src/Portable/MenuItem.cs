/*
 * One menu entry. The first constructor fills title, icon and priority from given values or
 * AppConfigHelper defaults for the page type. The second reads them from the PageConfig's
 * MenuItemConfig. SetConfig is called afterwards with the list background color to resolve text
 * and icon colors, and may replace title, order and icon from the same config. Selected and
 * SafeSpaceMargin go through SetProperty for binding updates.
 */
using System.Collections.Generic;
using LannoLix.Common.Helpers;
using LannoLix.Util.Helpers;
using Forum.Models.AppConfig;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace LannoLix.Portable
{
	public class MenuItem : BaseModel
	{
		public MenuItem(int id, PageContentType pageType, string title = null, string icon = null)
		{
			Id = id;
			ContentType = pageType;
			// A blank title uses the page type's default; a given title is trimmed.
			Title = !string.IsNullOrWhiteSpace(title) ? title.Trim() : AppConfigHelper.GetDefaultPageTitle(pageType);
			Icon = !string.IsNullOrWhiteSpace(icon) ? icon : AppConfigHelper.GetDefaultPageIcon(pageType);
            Priority = AppConfigHelper.GetDefaultMenuItemPriority(pageType);
		}

		public MenuItem(int id, PageContentType pageType, PageConfig pageInfo, string description = null)
		{
			Id = id;
			ContentType = pageType;
            PageInfo = pageInfo;
			// Without menu config the title is the enum name, the icon may be null, and the
			// priority is the enum default.
			Title = PageInfo?.MenuItemConfig?.Title ?? pageType.ToString();
            Icon = PageInfo?.MenuItemConfig?.Icon;
            Priority = PageInfo?.MenuItemConfig?.Priority ?? default(MenuItemPriority);

            // A description is kept only when it is non-blank and not already contained in the
            // configured title. HasDescription is true only for titles of 16 characters or fewer.
            // For example, "Events" (6) shows it, while a 20-character title keeps Description but
            // hides it.
            if (!string.IsNullOrWhiteSpace(description) && !(PageInfo?.MenuItemConfig?.Title?.Contains(description) ?? false))
			{
				Description = description;
				HasDescription = Title.Length <= 16;
			}
		}

		public void SetConfig(Color MenuListColor, string defaultTitleColor = "", string defaultIconColor = "")
		{
			var menuItemconfig = PageInfo?.MenuItemConfig;
			// Resolution order is the config TitleColor, then defaultTitleColor, then the theme
			// foreground for MenuListColor. The winning color is then contrast-validated against
			// MenuListColor.
			TextColor = ColorHelper.ValidateBackgroundColorContrast(ColorHelper.ColorValidateHexColorAndAlpha(menuItemconfig?.TitleColor,
													ColorHelper.ColorValidateHexColorAndAlpha(defaultTitleColor,
													ColorHelper.GetThemeBasedForegroundColor(MenuListColor))), MenuListColor);

			// Replaces the constructor's title with the trimmed configured one.
			if (!string.IsNullOrEmpty(menuItemconfig?.Title))
				Title = menuItemconfig.Title.Trim();

            // Order is assigned only when config exists; a non-positive configured order falls
            // back to Id. For example, Order 0 with Id 3 gives 3. Without config, Order stays at
            // its current value.
            if (menuItemconfig != null)
                Order = menuItemconfig.Order > 0 ? menuItemconfig.Order : Id;
            
            if (!string.IsNullOrEmpty(menuItemconfig?.Icon))
				Icon = menuItemconfig.Icon;
			
			// Only embedded icons get an IconColor and a tint. For other icons both properties
			// keep their previous values. If color resolution throws, the exception is swallowed
			// and they stay unchanged.
			if (!string.IsNullOrEmpty(Icon) && ImageHelper.IsEmbeddedIconSource(Icon))
			{
                try
                {
                    //if there is icon check for icon color
                    IconColor = ColorHelper.ValidateBackgroundColorContrast(ColorHelper.ColorValidateHexColorAndAlpha(
                            menuItemconfig?.IconColor,
                            ColorHelper.ColorValidateHexColorAndAlpha(defaultIconColor, 
                                                                        ColorHelper.GetThemeBasedForegroundColor(MenuListColor))), MenuListColor);

                    // If the icon is predefined (embedded) - TintTransformation it to have "IconColor"
                    IconTransformations = new List<ITransformation>() {
									new TintTransformation {
										// Uses the IconColor just computed, so the tint matches
										// the contrast-checked color.
										HexColor = ColorHelper.GetHexColorString(IconColor, false),
										EnableSolidColor = true 
									}
								};
                }
                catch
                {
                }
			}
		}

        public PageConfig PageInfo { get; set; }
        public List<ITransformation> IconTransformations { get; set; }

		private bool selected;

        public Color IconColor { get; set; }

        public PageContentType ContentType { get; set; }

        public int Order { get; set; }

        public bool IgnoreSelection { get; set; }

        public bool HasDescription { get; set; }

        public bool Selected
        {
            get { return selected; }
            set
            {
                SetProperty(ref selected, value);
            }
        }

        /// <summary>
        /// Only the constructors set this.
        /// </summary>
        public MenuItemPriority Priority { get; private set; }

        private double safeSpaceMargin = 0;
        public double SafeSpaceMargin
        {
            get { return safeSpaceMargin; }
            set
            {
                SetProperty(ref safeSpaceMargin, value);
            }
        }

        public void UpdateSafeSpace(bool hasSafeSpace, bool isLandscape)
        {
            // The margin is 36 only with both a safe area and landscape. A landscape device
            // without a safe area gets 0.
            SafeSpaceMargin = hasSafeSpace && isLandscape ? 36 : 0;
        }
    }
}
