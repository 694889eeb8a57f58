/*
 * A page that passes its appearing, disappearing and back-navigation events on to its content view
 * when that view implements IVpContentViewHelper, and otherwise behaves as a plain ContentPage.
 */
using Xamarin.Forms;
using LannoLix.Common.Helpers;

namespace LannoLix.Common.Controls
{
    public class VpContentPage : ContentPage, IVpContentPageHelper
    {
        protected override void OnDisappearing()
        {
            // On disappearing, the view is told before the base handler runs; on appearing, it is
            // told after.
            if (Content is IVpContentViewHelper viewAppearingHandler)
            {
                viewAppearingHandler.OnViewDisappearing();
            }

            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Content is IVpContentViewHelper viewAppearingHandler)
            {
                viewAppearingHandler.OnViewAppearing();
            }
        }

        public bool OnNavigateBack()
        {
            if (Content is IVpContentViewHelper viewAppearingHandler)
            {
                return viewAppearingHandler.OnNavigateBack();
            }

            // True is returned whenever the content has no IVpContentViewHelper to ask.
            return true;
        }

        public void SetContentView(View contentView)
        {
            Content = contentView;
        }
    }
}
