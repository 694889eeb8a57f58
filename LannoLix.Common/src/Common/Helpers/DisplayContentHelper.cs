/*
 * Shows guide content reached through a notification: first as a snackbar popup, then, if the user
 * taps its action, as a full content page pushed onto the root page's detail navigation.
 * CanShowOnCurrentPage is the gate for all three public entry points. It returns the RootPage only
 * when it is the app's main page and a guide carousel is not on top of the detail stack. The popup
 * callback loads the item's full content off the UI thread and then goes back to the main thread
 * to navigate.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using Forum.Models.Guide;
using LannoLix.BeaconGuide;
using LannoLix.Portable;
using LannoLix.Portable.Views;

using Popups.Pages;
using Popups.ViewModels;

using Rg.Plugins.Popup.Services;

using LannoLixModels = LannoLix.Models;

namespace LannoLix.Common.Helpers
{
    public static class DisplayContentHelper
    {
        #region Methods

        /// <summary>
        /// Returns true once the popup is queued and false when the current page blocks it. The
        /// preview text uses the first entry of display.DisplayedItem.Contents, so that list must
        /// hold at least one element.
        /// </summary>
        internal static bool ShowContentPopup (LannoLixModels.GuideDisplay display, Language language, Audience audience = null)
        {
            var rootPage = CanShowOnCurrentPage ();
            if (rootPage != null) {
                Color color = Resources.AppConfigResources.ColorPrimary;
                Color font = Util.Helpers.ColorHelper.GetThemeBasedForegroundColor (color);
                var page = new SnackBarPopupPage (new PopupSnackBarViewModel () {
                    Message = display.DisplayedItem.Contents [0].Title + "\n" + display.DisplayedItem.Contents [0].Description,
                    FillColor = Util.Helpers.ColorHelper.GetHexColorString (color, true),
                    TextColorMessage = Util.Helpers.ColorHelper.GetHexColorString (font, true),
                    TextColorActionButton = Resources.AppConfigResources.ColorAccentHex,
                    DismissTimeInMilli = 45000,
                    LabelActionButton = Resources.TextRes.Notification_Action_Show,
                    CallBackDelegate = async caller => {

                        await Task.Run (async () => {
                            var item = await LannoLix.Common.BeaconGuide.Helpers.GuideContentHelper.GetExhibitionItemContent (
                                           display, language.Id, audience?.Id);
                            // Replaces the preview item with the fetched one, so ShowSingleContent
                            // builds its page from the full content.
                            display.DisplayedItem = item;
                            // Navigation has to happen on the UI thread, but this code runs inside
                            // Task.Run.
                            Device.BeginInvokeOnMainThread (async () => await ShowSingleContent (display, language, audience));
                        });
                    }
                });
                // Pushing is marshalled to the main thread, so this method can return before the
                // popup appears.
                Device.BeginInvokeOnMainThread (async () => await PopupNavigation.Instance.PushAsync (page, true));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing unless three conditions hold: the current page allows it, exactly one guide
        /// can be selected, and the venue configuration defines a guides page.
        /// </summary>
        internal static async Task ShowGuidePage (string guideAction)
        {
            var rootPage = CanShowOnCurrentPage ();
            var venueConfigs = LannoLix.Common.LannoLixImpl.CurrentAppConfig as VenueConfiguration;
            var guidePage = venueConfigs?.VenueLocalization?.GuidesPage;

            if (rootPage != null && LannoLix.Common.LannoLixImpl.IsThereOnlyOneGuideSelection () && guidePage != null) {
                // This is null when the root page has no Detail, and that null is passed on to
                // OpenGuide.
                var page = rootPage.Detail?.Navigation.NavigationStack.LastOrDefault ();
                await LannoLix.Common.LannoLixImpl.OpenGuide (page, guidePage, guideAction);
            }
        }

        static RootPage CanShowOnCurrentPage ()
        {
            var rootPage = LannoLix.Common.LannoLixImpl.AppInstance?.MainPage as RootPage;

            if (rootPage != null) {
                var page = rootPage.Detail?.Navigation.NavigationStack.LastOrDefault ();
                if (page != null && page is GuideCarouselPage) {
                    return null;
                }
                return rootPage;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Checks the page again because this may run well after the popup was shown, and the user
        /// may have moved to a guide carousel by then.
        /// </summary>
        internal static async Task ShowSingleContent (LannoLixModels.GuideDisplay display, Language language,
                                                      Audience audience = null)
        {
            var root = CanShowOnCurrentPage ();
            if (root != null) {
                LannoLix.Common.LannoLixImpl.ShowDebugMessage ("Notification Show Display Page", Constants.DEBUG_FLAGS.DEBUG_FLAGS_VIEW, false);
                var guideContent = new LannoLixModels.GuideDisplayContent (display.DisplayedItem, language, audience);
                // If the content title is blank or whitespace, the title of the current detail
                // page is used, for example " " gives root.Detail.Title.
                var viewItem = new GuideViewItem () {
                    Title = !string.IsNullOrWhiteSpace (guideContent.Title) ? guideContent.Title : root.Detail?.Title,
                    ViewType = GuideViewType.Detail,
                    DisplayContent = guideContent
                };
                await root.NavigatePushAsync (new LannoLix.Common.BeaconGuide.Pages.ExhibitionContentPage (viewItem));
            }
        }

        #endregion
    }
}
