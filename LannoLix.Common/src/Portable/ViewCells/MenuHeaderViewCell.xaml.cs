/*
 * A Xamarin.Forms cell that, when its binding context is a MenuHeader and its view is a
 * MenuInfoView, sets an explicit row height on iOS and reloads the menu icon. Height depends on
 * title length, subtitle presence, device idiom, small-screen flag and icon visibility.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoLix.Portable.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuHeaderViewCell : ViewCell
    {
        public MenuHeaderViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            if (base.BindingContext is MenuHeader menuHeader && base.View is Views.MenuInfoView menuInfoView)
            {
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    // Converting a null length gives 0, so a missing title counts as empty.
                    short titleLenght = Convert.ToInt16(menuHeader.MenuTitle?.Length);
                    // Any non-empty subtitle adds 10 to the chosen height.
                    int extraSpace = Convert.ToInt16(menuHeader.MenuSubtitle?.Length) > 0 ? 10 : 0;
                    int height = 50;

                    if (titleLenght > 60)
                    {
                        // Example: a 65-character title with a subtitle on a phone gives 130 + 10
                        // = 140.
                        height = Device.Idiom.Equals(TargetIdiom.Tablet) ? 76 + extraSpace : 130 + extraSpace;
                    }
                    else if (titleLenght > 40)
                    {
                        height = Device.Idiom.Equals(TargetIdiom.Tablet) ? 52 + extraSpace : 84 + extraSpace;
                    }
                    else if (titleLenght > 20 || LannoLix.Common.LannoLixImpl.IsDeviceScreenSmall)
                    {
                        // On a tablet this keeps the 50 default plus the subtitle space.
                        height = Device.Idiom.Equals(TargetIdiom.Tablet) ? height + extraSpace : 68 + extraSpace;
                    }

                    // A short title with no subtitle and no icon ends at 50 - 50 = 0.
                    if (!menuHeader.MenuIconIsVisible) height -= 50; // Menu Icon Height

                    base.Height = height;
                }

                var menuIconImage = menuInfoView.GetMenuIconImage();
                if (menuIconImage != null)
                {
                    // Clearing first means an icon from an earlier binding context is not kept
                    // when the new MenuIcon is blank.
                    menuIconImage.Source = null;
                    if (!string.IsNullOrWhiteSpace(menuHeader.MenuIcon))
                    {
                        menuIconImage.Source = menuHeader.MenuIcon;
                    }
                }
            }

            base.OnBindingContextChanged();
        }
    }
}
