/*
 * A NavigationPage that takes its bar and background colours from a PageStyleModel and can hide
 * its own navigation bar and back button. Both constructors apply the colours through Init. The
 * static SetBackButtonTitle helper sets back-button titles on iOS only and does nothing on other
 * platforms.
 */
using Xamarin.Forms;

namespace LannoLix.Portable.Controls
{
    public class LannoLixNavigationPage : NavigationPage
    {
        /// <summary>
        /// When backButtonTitle is given, it is set on root, which is the page whose title appears
        /// on the back button of pages pushed above it.
        /// </summary>
        public LannoLixNavigationPage(Page root, PageStyleModel model, string backButtonTitle = null, bool hideNav = false) : base(root)
        {
            Init(model);
            if (backButtonTitle != null)
                SetBackButtonTitle(root, null, backButtonTitle);
            if (hideNav)
            {
                // Both attached properties are set on this NavigationPage itself, not on root.
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }

        /// <summary>
        /// No root page is pushed here; only the colours are applied.
        /// </summary>
        public LannoLixNavigationPage(PageStyleModel pm)
        {
            Init(pm);
        }

        /// <summary>
        /// The model is dereferenced, so it must not be null.
        /// </summary>
        public void Init(PageStyleModel model)
        {
            BarBackgroundColor = model.BarBackgroundColor;
            BarTextColor = model.BarTextColor;
            BackgroundColor = model.BackgroundColor;
        }

        /// <summary>
        /// The helper does nothing when backButtonTitle is null, and it sets the title only on
        /// whichever of fromPage and toPage is non-null.
        /// </summary>
        public static void SetBackButtonTitle(Page fromPage, Page toPage = null, string backButtonTitle = null)
        {
            // Only show back button title on iOS.
            if (!Device.RuntimePlatform.Equals("iOS"))
                return;

            if (fromPage != null && backButtonTitle != null)
            {
                Xamarin.Forms.NavigationPage.SetBackButtonTitle(fromPage, backButtonTitle);
            }

            // The title set in fromPage.SetBackButtonTitle doesn't take effect directly to sub page.
            if (toPage != null && backButtonTitle != null)
            {
                Xamarin.Forms.NavigationPage.SetBackButtonTitle(toPage, backButtonTitle);
            }
        }
    }
}
