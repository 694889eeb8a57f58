/*
 * Builds the side-menu header in code as a vertical stack. Every value in it comes by binding path
 * from the MenuHeader set as BindingContext. The icon is kept in a field so the owner can reach it
 * through GetMenuIconImage and set its source, while the other two images bind their own sources.
 * Each time the context changes, the top padding is recomputed.
 */
using FFImageLoading.Forms;
using LannoLix.Common.Resources;
using Xamarin.Forms;

namespace LannoLix.Portable.Views
{
    /// <summary>
    /// The side menu's header, bound to a MenuHeader: header image, logo, icon, title and
    /// subtitle on the header colour. The icon's source is set by the cell (GetMenuIconImage).
    /// </summary>
    public class MenuInfoView : ContentView
    {
        /// <summary>
        /// This is the only image without a source binding; its visibility follows
        /// MenuIconIsVisible.
        /// </summary>
        readonly CachedImage menuIcon = new CachedImage { HeightRequest = AppConfigResources.IconSize, WidthRequest = AppConfigResources.IconSize, HorizontalOptions = LayoutOptions.Start };

        public MenuInfoView()
        {
            this.SetBinding(BackgroundColorProperty, nameof(MenuHeader.ListHeaderColor));
            menuIcon.SetBinding(IsVisibleProperty, nameof(MenuHeader.MenuIconIsVisible));

            var title = new Label { FontSize = AppConfigResources.LargeFontSize, FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, nameof(MenuHeader.MenuTitle));
            title.SetBinding(Label.TextColorProperty, nameof(MenuHeader.ListHeaderTextColor));

            var subtitle = new Label { FontSize = AppConfigResources.SmallFontSize };
            subtitle.SetBinding(Label.TextProperty, nameof(MenuHeader.MenuSubtitle));
            subtitle.SetBinding(Label.TextColorProperty, nameof(MenuHeader.ListHeaderTextColor));

            // Children stack top to bottom in this order: header image, logo, icon, title,
            // subtitle.
            Content = new StackLayout
            {
                Padding = AppConfigResources.InfoStackPadding,
                Children = { BoundImage(nameof(MenuHeader.MenuImage)), BoundImage(nameof(MenuHeader.MenuLogo)), menuIcon, title, subtitle }
            };
        }

        static CachedImage BoundImage(string path)
        {
            var image = new CachedImage { Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Start };
            image.SetBinding(CachedImage.SourceProperty, path);
            // Visibility binds to a companion property named after the path plus "IsVisible", so
            // "MenuLogo" uses "MenuLogoIsVisible". If the context lacks that property, the image
            // keeps its default visibility.
            image.SetBinding(IsVisibleProperty, path + "IsVisible");
            return image;
        }

        public CachedImage GetMenuIconImage()
        {
            return menuIcon;
        }

        protected override void OnBindingContextChanged()
        {
            // A context that isn't a MenuHeader leaves the current padding unchanged. For a
            // MenuHeader, the top inset is 20 on iOS when UsesSafeArea is set; otherwise all
            // padding is zero.
            base.OnBindingContextChanged();
            // Headers that use the safe area keep the status bar free on iOS.
            if (BindingContext is MenuHeader header)
                Padding = header.UsesSafeArea && Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : new Thickness(0);
        }
    }
}
