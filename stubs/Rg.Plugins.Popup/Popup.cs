// Stand-in for Rg.Plugins.Popup.Popup (Android part) and Rg.Plugins.Popup.Extensions: start-up
// with the activity, the back button reaching the top popup, and PushPopupAsync on INavigation.
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static Context Context { get; private set; }

        public static void Init(Context context, Bundle bundle)
        {
            Context = context;
        }

        /// <summary>
        /// Gives the back button to the popup on top: returns true when a popup is shown and did
        /// not keep the press for itself (the caller then closes it); with no popup the activity's
        /// own back handling runs and false is returned.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count == 0)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            return !popups[popups.Count - 1].SendBackButtonPressed();
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);
    }
}
