/*
 * Drives a carousel of guide pages whose content follows the display nearest to the device. A
 * position manager from DependencyService raises display, distance, status and beacon-range
 * events. Display changes flow through DisplayChanged and UpdateMainContent into
 * SetAndLoadGuideDisplayExhibition, which resolves content through IsContentAvailable and a
 * per-page cache and hands it to the view model. A restartable hold timer and the view model's
 * IsBusy flag keep proximity from replacing content while the user reads, answers a map marker
 * dialog or finishes a game step. Taps from pages, map and game views all arrive in OnTapped as
 * strings, map actions or game results. Ranging starts when the page resumes and, unless
 * background playback applies, stops when it pauses; stopping also uploads the location reports
 * collected since the last upload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ExtendedMap.Models;
using Forum.Models;
using Forum.Models.AppConfig;
using Forum.Models.Guide;
using LannoLix.Common;
using LannoLix.Common.BeaconGuide.Models;
using LannoLix.Common.Data;
using LannoLix.Common.Models;
using LannoLix.Common.Pages;
using LannoLix.Common.Resources;
using LannoLix.Common.ViewModels;
using LannoLix.Models;
using LannoLix.Portable;
using LannoLix.Portable.Pages;
using Plugin.Geolocator;
using Popups.Models;
using Popups.Pages;
using Popups.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

using Portable = LannoLix.Portable;
using CommonHelpers = LannoLix.Common.Helpers;
using Constants = LannoLix.Common.Helpers.Constants;
using BeaconHelpers = LannoLix.Common.BeaconGuide.Helpers;
using Services = LannoLix.Common.Services;
using Settings = LannoLix.Util.Helpers.Settings;
using DisplayType = LannoLix.Models.DisplayType;
using Page = Xamarin.Forms.Page;

namespace LannoLix.BeaconGuide
{

    public partial class GuideCarouselPage : CarouselPage
    {
        /// <summary>
        /// Resolved from DependencyService on every access rather than stored in a field. All
        /// ranging, display-position, start and stop calls on this page go through it.
        /// </summary>
        private Services.IPositionManager GuidePositionManager => DependencyService.Get<Services.IPositionManager>();
        /// <summary>
        /// Holds the constructor's action, or GUIDE_ACTION_INIT when none was given. The INIT value
        /// arms the startup hold timer, and the GEO value makes StartRanging trigger the geofence
        /// display.
        /// </summary>
        private readonly string GuideAction;
        /// <summary>
        /// Non-null only while a hold is running. RestartDelayContentChangeTimer replaces it, and
        /// GuideIsReady stops it and sets it back to null.
        /// </summary>
        private IntervalTimer DelayContentChangeTimer;
        /// <summary>
        /// Set while UploadReports runs, so ReportData does not start a second upload. It is also
        /// cleared when building a distance report throws.
        /// </summary>
        private bool isUploadingDistanceChangedData;

        private bool IsTitleBarDisabled { get; set; }
        private bool IsFullScreenContentDisplayed { get; set; } = false;
        private bool IsPortrait { get; set; }
        /// <summary>
        /// While true, nearest-display changes are only recorded in NearestGuideDisplay and are not
        /// loaded. RestartDelayContentChangeTimer sets it and GuideIsReady clears it.
        /// </summary>
        private bool IsContentChangeDelayed { get; set; } = false;
        /// <summary>
        /// True while the page is paused or the app is in the background. It suppresses the
        /// vibration on new content and lets the iOS lifecycle handler skip a state it already
        /// holds.
        /// </summary>
        private bool IsGuideInBackground { get; set; }
        /// <summary>
        /// Display whose content is loaded. Setting it to null before calling
        /// SetAndLoadGuideDisplayExhibition forces a reload, because that method skips a display
        /// whose Id equals the current one.
        /// </summary>
        private GuideDisplay CurrentGuideDisplay { get; set; }
        /// <summary>
        /// Latest display reported by the position manager. It can differ from CurrentGuideDisplay
        /// while changes are held back, and UpdateMainContent loads it later.
        /// </summary>
        private GuideDisplay NearestGuideDisplay { get; set; }
        /// <summary>
        /// Display of a tapped map marker. It is set only while that marker's info dialog is open
        /// and reset to null afterwards.
        /// </summary>
        private GuideDisplay ScreenGuideDisplay { get; set; }
        /// <summary>
        /// Typed view of ItemTemplate. The selector is told when guide content is displayed, hidden
        /// or closed, and when the consumable page changes state.
        /// </summary>
        private GuidePageTemplateSelector GuidePageTemplateSelector
        {
            get
            { return this.ItemTemplate as GuidePageTemplateSelector; }
            set
            { this.ItemTemplate = value; }
        }
        /// <summary>
        /// When set, the next PositionSelected call selects this item and returns instead of
        /// handling the page change. A carousel rebuilt during a content or game update therefore
        /// lands on the intended page.
        /// </summary>
        private GuideViewItem NavigateToPageItem { get; set; } = null;
        /// <summary>
        /// Starts as an empty item rather than null, so the view type checks in PositionSelected
        /// work on the first page change.
        /// </summary>
        private GuideViewItem PreviousPageViewItem { get; set; } = new GuideViewItem();
        /// <summary>
        /// Cancellation source of a running share request. PositionSelected cancels it when the
        /// page changes, and a new share tap is ignored while it is non-null.
        /// </summary>
        private CancellationTokenSource RunningPageRequestTask { get; set; }
        /// <summary>
        /// Binding context cast to the view model. It reads as null if another context type is set.
        /// </summary>
        private GuidePagesViewModel GuidePagerViewModel
        {
            get { return BindingContext as GuidePagesViewModel; }
            set { BindingContext = value; }
        }
        /// <summary>
        /// Last positive size passed to OnSizeAllocated. It is used to skip calls that repeat the
        /// same size.
        /// </summary>
        private double ScreenWidth;
        private double ScreenHeight;
        /// <summary>
        /// Non-null while a connection dialog is open, which keeps CheckGuideStatus from stacking a
        /// second one.
        /// </summary>
        private PopupDialogViewModel connectionDialog;
        /// <summary>
        /// Static, so one lock serializes report building and the upload hand-off across every
        /// instance of this page.
        /// </summary>
        private static object locationReportLock = new object();
        /// <summary>
        /// Collects location reports until UploadReports takes it and sets the field to null. The
        /// next distance event creates it again.
        /// </summary>
        private Common.Data.Commands.ReportClientLocationCommand locationReport = null;
        /// <summary>
        /// The status dialogs below are kept in fields so each is shown at most once at a time and
        /// can be removed when the opposite status arrives.
        /// </summary>
        private DialogPopupPage bluetoothdialog = null;
        private DialogPopupPage betterLocationdialog = null;
        private DialogPopupPage enableLocationdialog = null;
        private DialogPopupPage appSettingsdialog = null;

        /// <summary>
        /// Builds the view model with OnTapped as its tap command and configures the position
        /// manager before the startup content is set. With the INIT action it also starts a hold,
        /// so proximity does not replace the startup content at once. It marks the guide page
        /// active and turns off the main menu swipe; OnGuidePagePoppedFromStack clears the active
        /// flag.
        /// </summary>
        public GuideCarouselPage(VenueConfiguration venueConfig, PageConfig pageInfo, string action = null, Exhibition exhibition = null)
        {
            GuideAction = String.IsNullOrWhiteSpace(action) ? Constants.GUIDE_ACTION_INIT : action;

            InitializeComponent();
            IsTitleBarDisabled = BeaconHelpers.GuideContentHelper.CheckIfGuidHasTitleBarDisabled();
            this.IgnoresContainerArea = IsTitleBarDisabled;

            GuidePagerViewModel = new GuidePagesViewModel(venueConfig, pageInfo, new Command(OnTapped), IsTitleBarDisabled, exhibition);
            UpdatePositionManager();

            GuidePagerViewModel.SetGuideStartupContent();

            CurrentGuideDisplay = new GuideDisplay((string)null);
            SetGuideTitle();
            GuidePageTemplateSelector = new GuidePageTemplateSelector();
            // Every carousel page change is routed through PageSelected to PositionSelected.
            CurrentPageChanged += PageSelected;

            // use cache to save time when switching between positions / exhibition items were the content is already cached
            // this could be the case if we are near two screens and the device nevertheless switches between those displays
            Contents = new Dictionary<string, GuideDisplayContent>();

            if (GuideAction.Equals(Constants.GUIDE_ACTION_INIT))
            {
                var ContentLoadDelay = 5000;
                // On first launch the INIT key reads false, so the delay becomes 10000 ms and the
                // key is stored as true. Later launches get 5000 ms unless the intro key is still
                // true. That key defaults to the venue's onboarding flag, and UpdateMainContent
                // sets it to false.
                if (!Settings.GetBoolValue(LannoLixImpl.ConfigPreferenceKey(Constants.GUIDE_ACTION_INIT), false) ||
                    Settings.GetBoolValue(LannoLixImpl.ConfigPreferenceKey(Constants.OnGuideShowIntroKey), venueConfig.GuideShowOnboarding))
                {
                    ContentLoadDelay = 10000;
                    Settings.SetBoolValue(LannoLixImpl.ConfigPreferenceKey(Constants.GUIDE_ACTION_INIT), true);
                }

                RestartDelayContentChangeTimer(ContentLoadDelay);
            }

            // OnGuidePagePaused and IsContentAvailable read this flag, and
            // OnGuidePagePoppedFromStack clears it.
            Settings.IsGuidePageActive = true;
            LannoLixImpl.IsMainMenuSwipeGestureAwailable = false;
        }

        /// <summary>
        /// True only when this page is the top of the navigation stack. A pushed game, game details
        /// or exhibitions page makes it false.
        /// </summary>
        private bool IsGuidePageInFocus()
        {
            return Navigation?.NavigationStack?.LastOrDefault() is GuideCarouselPage;
        }

        private bool IsGuideDetailsPageInFocus()
        {
            // Any selected item with view type Detail counts. The better-location dialog is
            // suppressed and resume shows detail content when this is true.
            return SelectedItem is GuideViewItem item && item.ViewType == GuideViewType.Detail;
        }

        /// <summary>
        /// Hides the navigation bar for full-screen content shown in landscape when the title bar
        /// is normally visible. In every other case the bar follows IsTitleBarDisabled. Nothing
        /// happens unless this page is on top of the stack, and on Android the change is posted to
        /// the main thread.
        /// </summary>
        private void HandleFullScreen()
        {
            if (IsGuidePageInFocus())
            {
                if (Device.RuntimePlatform == Device.Android)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // this fixes a Forms bug when gesture navigate back is performed
                        if (!IsTitleBarDisabled && !IsPortrait && IsFullScreenContentDisplayed)
                            SetFullScreen(true);
                        else
                            SetFullScreen(IsTitleBarDisabled);
                    });
                else
                {
                    if (!IsTitleBarDisabled && !IsPortrait && IsFullScreenContentDisplayed)
                        SetFullScreen(true);
                    else
                        SetFullScreen(IsTitleBarDisabled);
                }
            }
        }

        /// <summary>
        /// Switches IgnoresContainerArea, the navigation bar and the back button together. Passing
        /// true hides the bar and back button.
        /// </summary>
        private void SetFullScreen(bool disableTitleBar = false)
        {
            IgnoresContainerArea = disableTitleBar;
            NavigationPage.SetHasNavigationBar(this, !disableTitleBar);
            NavigationPage.SetHasBackButton(this, !disableTitleBar);
        }

        /// <summary>
        /// Starts or restarts the hold during which proximity-driven content changes are skipped.
        /// The previous timer is stopped first, so only the newest delay ends the hold. For
        /// example, a 15000 ms marker hold followed 3 s later by a 10000 ms open hold ends 13 s
        /// after the first call.
        /// </summary>
        public void RestartDelayContentChangeTimer(int delayInMilli = 5000)
        {
            DelayContentChangeTimer?.Stop();
            IsContentChangeDelayed = true;
            DelayContentChangeTimer = new IntervalTimer(delayInMilli, GuideIsReady);
            DelayContentChangeTimer.Start();
        }

        /// <summary>
        /// Clears the flag before UpdateMainContent so the nearest display recorded during the hold
        /// can load. It then stops and drops the timer so it fires only once. It is also called
        /// directly to end a hold early.
        /// </summary>
        private void GuideIsReady()
        {
            IsContentChangeDelayed = false;
            UpdateMainContent();
            DelayContentChangeTimer?.Stop();
            DelayContentChangeTimer = null;
        }

        /// <summary>
        /// Called every time a tap action for the current content has received
        /// </summary>
        /// <param name="tapAction">string to identify / containing command to execute
        /// or a specific object to handle if required
        /// </param>
        private void OnTapped(object tapAction)
        {
            // IsBusy is set before the work is posted to the main thread and cleared at its end,
            // so display changes arriving in between are not loaded.
            GuidePagerViewModel.IsBusy = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (tapAction is MapAction mapAction)
                {
                    switch (mapAction.Type)
                    {
                        case MapActionType.MapClicked:
                            if (mapAction.Args is Xamarin.Forms.Maps.Position clickPosition)
                                LannoLixImpl.ShowDebugMessage(
                                    $"Clicked map on {clickPosition.Latitude},{clickPosition.Longitude}",
                                    Constants.DEBUG_FLAGS.BGUIDE_MAP);
                            break;

                        case MapActionType.MapLongPress:
                            if (mapAction.Args is Xamarin.Forms.Maps.Position pressPosition)
                                LannoLixImpl.ShowDebugMessage(
                                    $"Long Press map on {pressPosition.Latitude},{pressPosition.Longitude}",
                                    Constants.DEBUG_FLAGS.BGUIDE_MAP);
                            break;

                        case MapActionType.MarkerPopupInfoClicked:
                            if (mapAction.Args is MapMarker infoMarker)
                                LannoLixImpl.ShowDebugMessage(
                                    "Marker PopupInfo Clicked for ID: " + infoMarker.ID,
                                    Constants.DEBUG_FLAGS.BGUIDE_MAP);
                            break;

                        case MapActionType.MarkerClicked:
                            // Only a numeric, positive marker ID that differs from the marker
                            // whose dialog is already open is handled. Repeated taps on the same
                            // marker while its dialog is open are therefore ignored.
                            if (mapAction.Args is MapMarker marker &&
                                int.TryParse(marker.ID, out int selectedID) && selectedID > 0 &&
                                ScreenGuideDisplay?.Id != selectedID)
                            {
                                // The marker's display becomes the target of the dialog's open
                                // action.
                                ScreenGuideDisplay = new GuideDisplay(marker);
                                LannoLixImpl.ShowDebugMessage(
                                    $"screenId: {ScreenGuideDisplay.Id}, currentId: {CurrentGuideDisplay?.Id}",
                                    Constants.DEBUG_FLAGS.BGUIDE_MAP);

                                // A 15000 ms hold keeps proximity from replacing content while the
                                // marker dialog is open.
                                RestartDelayContentChangeTimer(15000);

                                var title = string.Empty;
                                var description = string.Empty;
                                var imageUrl = string.Empty;
                                ImageSource icon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NEARBY);

                                // Title, description, image and icon come from the map display
                                // entry matching the marker. Without a match the title stays empty
                                // and no dialog is shown.
                                var displayPosition = GuidePagerViewModel?.GuideMapData?.Map?.Displays?
                                    .FirstOrDefault(x => x.DisplayId == ScreenGuideDisplay?.Id);
                                if (displayPosition != null)
                                {
                                    title = displayPosition.Title;
                                    description = displayPosition.Description;
                                    imageUrl = BeaconHelpers.GuideContentHelper.ReplaceUrlParameters(
                                        displayPosition.Image?.Url, Constants.PARAM_LIST_IMAGE_SIZE);
                                    icon = BeaconHelpers.GuideContentHelper.GetContentIconFromContentType(displayPosition.ContentType);
                                }

                                if (!string.IsNullOrWhiteSpace(title))
                                {
                                    // When opening from the map is not allowed, the open button
                                    // label is empty and an info line says the location must be
                                    // visited first.
                                    var isOpeningAllowed = GuidePagerViewModel.IsOpeningContentFromMapAllowed(null);
                                    var openLabel = isOpeningAllowed ? TextRes.Label_Action_Item_Open : "";
                                    var closeLabel = TextRes.Label_Close;
                                    var dialog = CommonHelpers.DialogUtils.CreateAlertDialog(
                                        title, description, closeLabel, openLabel, "", "", icon, imageUrl);
                                    if (!isOpeningAllowed)
                                        dialog.SetExtraInfoMessage(TextRes.content_require_visit_to_open,
                                            EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_INFO));

                                    // Any result other than open ends a running hold at once
                                    // through GuideIsReady, so closing the dialog lets proximity
                                    // take over again.
                                    var dialogResult = await CommonHelpers.DialogUtils.DisplayAlert(dialog, false);
                                    // Open (the negative button) opens the content. If the marker's display
                                    // is already the current one, only the details page is
                                    // selected. Otherwise that display is loaded, with a fresh 10
                                    // s hold so proximity does not immediately replace it.
                                    if (dialogResult == SelectionType.Negative)
                                    {
                                        RestartDelayContentChangeTimer(10000);
                                        if (ScreenGuideDisplay?.Id == CurrentGuideDisplay?.Id)
                                            GoToDetailsPage();
                                        else
                                            SetAndLoadGuideDisplayExhibition(ScreenGuideDisplay);
                                    }
                                    else if (IsContentChangeDelayed)
                                        GuideIsReady();
                                }

                                // Reset so the same marker can be tapped again.
                                ScreenGuideDisplay = null;
                            }
                            break;
                    }
                }
                else if (tapAction is GameData gameplayResult)
                {
                    // Results posted back by the game pages arrive through this same callback.
                    UpdateGameplayResult(gameplayResult);
                }
                else if (tapAction is string actionName)
                {
                    switch (actionName)
                    {
                        case "TapActionLanguageDialog":
                            // After the user picks another global language, the current display is
                            // reloaded. If no content is found, the view model falls back to its
                            // startup content.
                            if (await BeaconHelpers.GuideContentHelper.ShowAllContentLanguagesDialog())
                            {
                                if (!await RefreshCurrentGuideDisplayExhibition(LannoLixImpl.ContentLanguage, LannoLixImpl.ContentAudience))
                                    GuidePagerViewModel.SetGuideStartupContent();
                            }
                            break;

                        case "TapActionContentLanguageDialog":
                            await ShowSupportedContentLanguagesDialog();
                            break;

                        case "TapActionAudienceDialog":
                        // Both audience action names share one handler.
                        case "TapActionContentAudienceDialog":
                            if (await BeaconHelpers.GuideContentHelper.ShowAllContentAudienceDialog())
                            {
                                if (!await RefreshCurrentGuideDisplayExhibition(LannoLixImpl.ContentLanguage, LannoLixImpl.ContentAudience))
                                    GuidePagerViewModel.SetGuideStartupContent();
                            }
                            break;

                        case "TapActionNavFirstPage":
                            GoToFirstPage();
                            break;

                        case "TapActionNavNextPage":
                            GoToNextPage();
                            break;

                        case "TapActionCloseGuidePage":
                            // Guarded by the page's own IsBusy, so repeated close taps pop only
                            // once. The flag is cleared whether PopAsync succeeds or throws.
                            if (IsGuidePageInFocus() && !IsBusy)
                            {
                                IsBusy = true;
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    try
                                    {
                                        await Navigation.PopAsync();
                                        IsBusy = false;
                                    }
                                    catch (Exception exc)
                                    {
                                        LannoLixImpl.ShowDebugMessage(exc.Message, Constants.DEBUG_FLAGS.LOG_LEVEL_ERROR);
                                        IsBusy = false;
                                    }
                                });
                            }
                            break;

                        case "TapActionNavGoToMapPage":
                            GoToMapExplorePage();
                            break;

                        case "TapActionNavLastPage":
                            // Jumps to the last page only when the carousel has more than two
                            // pages.
                            if (Children?.Count > 2)
                                CurrentPage = Children[Children.Count - 1];
                            break;

                        case "TapActionNavPrevPage":
                            GoToPreviousPage();
                            break;

                        case "TapActionExhibitionPage":
                            {
                                // The exhibitions page opens with the selected route exhibition's
                                // id, if any, and only when the venue configures such a page.
                                var exhibitionsPage = GuidePagerViewModel.VenueConfig.VenueLocalization.ExhibitionsPage;
                                if (exhibitionsPage != null)
                                    await LannoLixImpl.NavigateToPageAsync(this,
                                        new Portable.Views.ExhibitionsPage(exhibitionsPage, null,
                                            GuidePagerViewModel.SelectedRouteExhibition?.Id),
                                        Title, true, false, true);
                            }
                            break;

                        case "TapActionNavGoToGameTaskPage":
                            GoToGameTaskPage();
                            break;

                        case "TapActionNavGoToGamePage":
                            OpenGamePage();
                            break;

                        case "TapActionGameSelectionDialog":
                            await ShowGameSelectionDialog(true);
                            break;

                        case "TapActionCheckGameSelection":
                            // False means no game qualified, so the carousel simply moves on to
                            // the next page.
                            if (!await ShowGameSelectionDialog(false))
                                GoToNextPage();
                            break;

                        case "TapActionGameTaskResult":
                            // Game task results only open the task page while gameplay data
                            // exists.
                            if (GuidePagerViewModel.GuideGameplay != null)
                                OpenGameTaskPage();
                            break;

                        case "TapActionGameTogglePlay":
                            {
                                // A loading popup covers the carousel rebuild.
                                // ReloadGamePage(false) reselects the game page afterwards.
                                var loadingDialog = LannoLixImpl.GetConfigThemedLoadingPage(TextRes.Page_Updating_Games);
                                await loadingDialog.ShowPopup();
                                ReloadGamePage(false);
                                await loadingDialog.ClosePopup();
                            }
                            break;

                        case "TapActionToggleMapFollowUser":
                            GuidePagerViewModel.ToggleMapIsFollowingUser();
                            break;

                        case "TapActionShareContent":
                            // A second share tap while one is running is dropped. PositionSelected
                            // cancels the token when the user changes page during the share.
                            if (RunningPageRequestTask != null)
                                return;

                            if (SelectedItem is GuideViewItem viewItem)
                            {
                                // The page shows a loading state for the duration of the share
                                // call and hides it again before the token is cleared.
                                RunningPageRequestTask = new CancellationTokenSource();
                                viewItem.LayoutCommand?.Execute("Show_Page_Is_Loading");
                                await CommonHelpers.ShareHelper.ShareContent(
                                    LannoLixImpl.RootConfiguration?.AppLocalization?.Name,
                                    GuidePagerViewModel?.DisplayedContent, AppPage.Guide,
                                    RunningPageRequestTask.Token);
                                viewItem.LayoutCommand?.Execute("Hide_Page_Is_Loading");
                                RunningPageRequestTask = null;
                            }
                            break;
                    }
                }

                GuidePagerViewModel.IsBusy = false;
            });
        }

        /// <summary>
        /// Each bool navigation helper below returns true when it selected a page, and each needs
        /// at least two carousel children.
        /// </summary>
        private bool GoToFirstPage()
        {
            if (Children?.Count > 1)
            {
                CurrentPage = Children[0];
                return true;
            }
            return false;
        }

        /// <summary>
        /// On page 2 of 4, IndexOf gives 1 and index 2 is selected. On the last page nextPos equals
        /// Count and nothing changes. If CurrentPage is not among the children, IndexOf gives -1
        /// and the first page is selected.
        /// </summary>
        private bool GoToNextPage()
        {
            if (Children?.Count > 1)
            {
                var nextPos = Children.IndexOf(CurrentPage) + 1;

                if (nextPos >= 0 && nextPos < Children.Count)
                {
                    CurrentPage = Children[nextPos];
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// On the first page nextPos is -1, so nothing changes and false is returned.
        /// </summary>
        private bool GoToPreviousPage()
        {
            if (Children?.Count > 1)
            {
                var nextPos = Children.IndexOf(CurrentPage) - 1;

                if (nextPos >= 0)
                {
                    CurrentPage = Children[nextPos];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prefers the Back page. Without one it falls through to GoToMapExplorePage, which ends
        /// with the next page.
        /// </summary>
        private bool GoToNextBackPage()
        {
            if (Children?.Count > 1)
            {
                var item = GuidePagerViewModel.ContentItems.FirstOrDefault(x => x.ViewType == GuideViewType.Back);
                if (item != null)
                {
                    SelectedItem = item;
                    return true;
                }

                return GoToMapExplorePage();
            }

            return false;
        }
        /// <summary>
        /// Selection order is Map, then Explore, then the next page in the carousel.
        /// </summary>
        private bool GoToMapExplorePage()
        {
            if (Children?.Count > 1)
            {
                var item = GuidePagerViewModel.ContentItems.FirstOrDefault(x => x.ViewType == GuideViewType.Map);
                if (item != null)
                {
                    SelectedItem = item;
                    return true;
                }
                else
                {
                    item = GuidePagerViewModel.ContentItems.FirstOrDefault(x => x.ViewType == GuideViewType.Explore);
                    if (item != null)
                    {
                        SelectedItem = item;
                        return true;
                    }
                    else
                        return GoToNextPage();
                }
            }

            return false;
        }
        /// <summary>
        /// Selects the first item whose page type is Durable. Marker opens and screen displays use
        /// it to show loaded content at once.
        /// </summary>
        private bool GoToDetailsPage()
        {
            if (Children?.Count > 1)
            {
                var item = GuidePagerViewModel.ContentItems.FirstOrDefault(x => x.PageType == GuidePageType.Durable);
                if (item != null)
                {
                    SelectedItem = item;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks for a language among those the displayed content supports and matches the chosen id
        /// against the guide configuration; unknown ids do nothing. With All, the global content
        /// language is updated and the display refreshed only if that update reports a change. With
        /// Current, the display is refreshed in the chosen language after any running game is
        /// stopped, unless the user keeps the game.
        /// </summary>
        private async Task ShowSupportedContentLanguagesDialog()
        {
            var langResult = await BeaconHelpers.GuideContentHelper.ShowSupportedContentLanguagesDialog(GuidePagerViewModel.DisplayedContent);

            if (langResult != null)
            {
                // reset content and reload
                Language selectedLang = LannoLixImpl.GuideConfiguration.Languages.FirstOrDefault(x => x.Id == langResult.Item2?.Id);
                if (selectedLang != null)
                {
                    var languageChanged = selectedLang?.Id != GuidePagerViewModel.DisplayedContent.Language?.Id;
                    switch (langResult.Item1)
                    {
                        case SelectionType.All:
                            // only reload page content
                            if (languageChanged)
                                languageChanged = await BeaconHelpers.GuideContentHelper.UpdateAllContentLanguage(selectedLang);
                            if (languageChanged)
                            {
                                await RefreshCurrentGuideDisplayExhibition(LannoLixImpl.ContentLanguage, LannoLixImpl.ContentAudience);
                            }
                            break;
                        case SelectionType.Current:
                            // reload page content and game if any
                            if (languageChanged)
                            {
                                if (LannoLixImpl.ActiveGame != null && LannoLixImpl.ActiveGame.IsActive)
                                {
                                    var result = await CommonHelpers.DialogUtils.DisplayAlert(
                                        TextRes.Dialog_Alert_TITLE,
                                        Util.Helpers.TextHelper.FormatText(TextRes.game_started_warning,
                                            TextRes.Dialog_Language_TITLE?.ToLowerInvariant(), "", true),
                                        TextRes.Label_CANCEL, TextRes.Label_OK);
                                    if (result == SelectionType.Current)
                                        languageChanged = false;
                                }

                                if (languageChanged)
                                {
                                    await CommonHelpers.GameHelper.StopGame(LannoLixImpl.ActiveGame);
                                    // Refreshes with the chosen language, not
                                    // LannoLixImpl.ContentLanguage, since the global setting was
                                    // left unchanged.
                                    await RefreshCurrentGuideDisplayExhibition(selectedLang, LannoLixImpl.ContentAudience);
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the carousel's game page when it holds game data; otherwise opens the game task
        /// as a separate page.
        /// </summary>
        private void GoToGameTaskPage()
        {
            var item = GuidePagerViewModel.ContentItems.FirstOrDefault(x => x.ViewType == GuideViewType.Game);
            if (item?.GameData != null)
            {
                SelectedItem = item;
            }
            else
            {
                OpenGameTaskPage();
            }
        }

        private void OpenGameTaskPage()
        {
            // Returns when a game page is already on top, so repeated calls push only one. Both an
            // active game and current gameplay are needed. The carousel game item only supplies
            // the background image and colour.
            HtmlGamePage currentGamePage = Navigation.NavigationStack.LastOrDefault() as HtmlGamePage;
            if (currentGamePage != null)
                return;

            var parentGame = LannoLixImpl.ActiveGame;
            var gameTask = GuidePagerViewModel.GuideGameplay;
            if (parentGame != null && gameTask != null)
            {
                var gamePageItem = GuidePagerViewModel.ContentItems.FirstOrDefault(x => x.ViewType == GuideViewType.Game);
                Device.BeginInvokeOnMainThread(async () =>
                    await LannoLixImpl.NavigateToPageAsync(this,
                            new HtmlGamePage(
                                new Portable.Views.HtmlGameView.GameplayPageCallBack(OnTapped), gameTask,
                                parentGame.LongTitle, gamePageItem?.PageBackgroundImage, gamePageItem?.PageBackgroundColor),
                            TextRes.Page_Title_Guides, true, false, false));
            }
        }

        /// <summary>
        /// Shows the game error, stops the active game and runs the toggle-play action, which
        /// rebuilds the carousel and reselects its game page.
        /// </summary>
        private async Task ShowGamplayErrorDialog()
        {
            // try loading the game again
            await CommonHelpers.GameHelper.DisplayGameErrorMessage(LannoLixImpl.ActiveGame);
            await CommonHelpers.GameHelper.StopGame(LannoLixImpl.ActiveGame);
            OnTapped("TapActionGameTogglePlay");
        }

        /// <summary>
        /// Handles a result only when the carousel holds a game page with data or a game page is on
        /// top of the stack. Results not completed by the user update the content while
        /// NavigateToPageItem points at the game item, so the rebuilt carousel stays there.
        /// GameTaskInit ends the handling. Any action but GameTaskPageSolved pops the game page and
        /// then moves to the Back page. GameUnplayable shows the error dialog at most once instead.
        /// </summary>
        private void UpdateGameplayResult(GameData gameplayResult)
        {
            var gamePageItem = GuidePagerViewModel.ContentItems.FirstOrDefault(x => x.ViewType == GuideViewType.Game);
            Page gamePage = Navigation.NavigationStack.LastOrDefault();
            if (gamePageItem?.GameData != null || gamePage is HtmlGamePage)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!gameplayResult.CompletedByUser)
                    {
                        NavigateToPageItem = gamePageItem;
                        await GuidePagerViewModel.UpdateContentGameplayResult(gameplayResult);
                        NavigateToPageItem = null;
                    }

                    if (gameplayResult.Action == GameActionType.GameTaskInit) return;

                    // Only GameTaskPageSolved keeps the user on the current page; every other
                    // action leaves it.
                    var goToNextPage = gameplayResult.Action != GameActionType.GameTaskPageSolved;
                    if (gamePage is HtmlGamePage gamepage && goToNextPage)
                    {
                        await Navigation.PopAsync(false);
                        if (gameplayResult.Action == GameActionType.GameUnplayable &&
                            !SelectedItem.Equals(gamePageItem))
                            await ShowGamplayErrorDialog();
                    }

                    // A 10000 ms hold keeps proximity from replacing content right after a game
                    // step.
                    RestartDelayContentChangeTimer(10000);

                    if (gameplayResult.Action == GameActionType.GameUnplayable)
                    {
                        if (SelectedItem.Equals(gamePageItem))
                            await ShowGamplayErrorDialog();
                        return;
                    }

                    if (goToNextPage)
                        GoToNextBackPage();
                });
            }
        }

        private void ReloadGamePage(bool reloadContent)
        {
            // Set before reloading so the PositionSelected raised by the rebuilt carousel goes no
            // further; its pages are new objects, so the new game page is selected afterwards.
            NavigateToPageItem =
                GuidePagerViewModel.ContentItems.FirstOrDefault(x => x.ViewType == GuideViewType.Game);

            // reload content when active game is running, ignore reload if game was closed from ToggleGameView
            if (reloadContent)
            {
                // Clearing the current display makes SetAndLoadGuideDisplayExhibition treat it as
                // new and load it again.
                var tmpDisplay = CurrentGuideDisplay;
                CurrentGuideDisplay = null;
                SetAndLoadGuideDisplayExhibition(tmpDisplay);
            }
            else
            {
                // Without a content reload, only the carousel views are rebuilt from the existing
                // content.
                GuidePagerViewModel.ReloadCarouselViewContent();
                SelectedItem = GuidePagerViewModel.ContentItems.FirstOrDefault(x => x.ViewType == GuideViewType.Game);
            }
        }

        /// <summary>
        /// Collects the available games: all of them when skipCheck is true, otherwise only those
        /// the helper says to ask about. Each collected game is marked as asked. False is returned
        /// only when no game qualifies. A single game is taken directly, while several open a
        /// selection popup. Cancelling the popup without skipCheck moves to the Back page, and true
        /// is still returned.
        /// </summary>
        private async Task<bool> ShowGameSelectionDialog(bool skipCheck = false)
        {
            var gamelist = new List<Forum.Models.GameApi.Game>();
            if (GuidePagerViewModel.ContentAvailableGames?.Values != null
                && GuidePagerViewModel.ContentAvailableGames.Values.Any())
            {
                foreach (Forum.Models.GameApi.Game game in GuidePagerViewModel.ContentAvailableGames.Values)
                {
                    if (skipCheck || CommonHelpers.GameHelper.ShowDialogToPlayGame(game))
                    {
                        // remember for app lifecycle
                        CommonHelpers.GameHelper.SetAskedToPlayGame(game, true);
                        gamelist.Add(game);
                    }
                }
            }

            if (!gamelist.Any())
                return false;

            Forum.Models.GameApi.Game selectedGame = gamelist.Count() == 1
                ? gamelist.First()
                : await CommonHelpers.GameHelper.OnPopupGameSelect(gamelist);

            if (selectedGame != null)
            {
                var loadingDialog =
                    LannoLixImpl.GetConfigThemedLoadingPage(
                        TextRes.Page_Updating_Games);

                await loadingDialog.ShowPopup();

                // The carousel is rebuilt only when StartGame returns a game object.
                if (await CommonHelpers.GameHelper.StartGame(selectedGame) is Forum.Models.GameApi.Game)
                    ReloadGamePage(false);

                await loadingDialog.ClosePopup();
                return true;
            }


            if (!skipCheck)
            {
                // close game dialog, go to next back page
                GoToNextBackPage();
            }

            return true;
        }

        /// <summary>
        /// Opens the active game's details page with OnTapped as its callback; nothing happens
        /// without an active game.
        /// </summary>
        private void OpenGamePage()
        {
            var game = LannoLixImpl.ActiveGame;
            if (game != null)
            {
                var pageInfoGameDetails = CommonHelpers.GameHelper.GetGameDetailsPageInfo(game, null);
                Device.BeginInvokeOnMainThread(async () =>
                    await LannoLixImpl.NavigateToPageAsync(
                        this,
                        new GameDetailsPage(pageInfoGameDetails, game,
                            new GameDetailsViewModel.GameDetailsPageCallBack(OnTapped), false),
                        Title, true, false, true));
            }
        }

        /// <summary>
        /// Without a title, the view model's page title is used. For example, title "Hall" with
        /// code "de" gives "Hall (de)".
        /// </summary>
        public void SetGuideTitle(string title = null, string LanguageCode = null)
        {
            if (String.IsNullOrWhiteSpace(title)) title = GuidePagerViewModel?.PageInfo?.PageTitle;
            if (!String.IsNullOrWhiteSpace(LanguageCode))
            {
                Title = title + " (" + LanguageCode + ")";
            }
            else
            {
                Title = title;
            }
        }


        /// <summary>
        /// Maps position manager statuses to dialogs on the main thread while IsBusy is held, which
        /// also pauses display loading. Each dialog is remembered in its field and is not reopened
        /// while it is on the popup stack. The matching enabled status removes it. Map follow
        /// statuses only update the view model.
        /// </summary>
        private void PositionManager_StatusChanged(object sender, Services.PositionManagerStatusChangedEventArgs args)
        {
            GuidePagerViewModel.IsBusy = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                switch (args.StatusType)
                {
                    case Services.PositionManagerStatusType.StatusBeaconLocationPermissionDenied:
                    case Services.PositionManagerStatusType.StatusGeolocationPermissionDenied:
                        if (!PopupNavigation.Instance.PopupStack.Contains(appSettingsdialog))
                        {
                            // iOS gets its own settings message; every other platform uses the
                            // Android text.
                            var message = TextRes.Android_Dialog_app_location_permission_settings_MESSAGE;
                            if (Device.RuntimePlatform.Equals(Device.iOS))
                                message = TextRes.iOS_Dialog_check_location_settings_MESSAGE;

                            appSettingsdialog = CommonHelpers.DialogUtils.OpenAppSettingsDialog(
                                        TextRes.Dialog_Location_Permission_Title, message);

                            await appSettingsdialog.ShowPopup();
                        }
                        break;

                    case Services.PositionManagerStatusType.GeolocationGpsProviderDisabled:
                    case Services.PositionManagerStatusType.RequireBetterLocationPermission:
                        // This dialog is not shown over the detail page.
                        if (!IsGuideDetailsPageInFocus() && !PopupNavigation.Instance.PopupStack.Contains(betterLocationdialog))
                        {
                            betterLocationdialog = CommonHelpers.DialogUtils.BetterLocationProviderRequiredDialog();
                            await betterLocationdialog.ShowPopup();
                        }
                        break;

                    case Services.PositionManagerStatusType.GeolocationGpsProviderEnabled:
                        if (betterLocationdialog != null && PopupNavigation.Instance.PopupStack.Contains(betterLocationdialog))
                        {
                            await PopupNavigation.Instance.RemovePageAsync(betterLocationdialog, false);
                        }
                        break;

                    case Services.PositionManagerStatusType.GeolocationDisabled:
                    case Services.PositionManagerStatusType.StatusBeaconLocationServicesDisabled:
                        if (!PopupNavigation.Instance.PopupStack.Contains(enableLocationdialog))
                        {
                            enableLocationdialog = CommonHelpers.DialogUtils.EnableLocationDialog();
                            await enableLocationdialog.ShowPopup();
                        }
                        break;

                    case Services.PositionManagerStatusType.GeolocationEnabled:
                        if (enableLocationdialog != null && PopupNavigation.Instance.PopupStack.Contains(enableLocationdialog))
                        {
                            await PopupNavigation.Instance.RemovePageAsync(enableLocationdialog, false);
                        }
                        break;

                    case Services.PositionManagerStatusType.StatusBluetoothDisabled:
                        if (!PopupNavigation.Instance.PopupStack.Contains(bluetoothdialog))
                        {
                            bluetoothdialog = CommonHelpers.DialogUtils.BluetoothRequiredDialog();
                            await bluetoothdialog.ShowPopup();
                        }
                        break;

                    case Services.PositionManagerStatusType.StatusBluetoothEnabled:
                        if (bluetoothdialog != null && PopupNavigation.Instance.PopupStack.Contains(bluetoothdialog))
                        {
                            await PopupNavigation.Instance.RemovePageAsync(bluetoothdialog, false);
                        }
                        break;

                    case Services.PositionManagerStatusType.NoNearbyContentFound:
                        break;

                    case Services.PositionManagerStatusType.MapFollowUserPositionEnabled:
                        GuidePagerViewModel.SetMapIsFollowingUser(true);
                        break;

                    case Services.PositionManagerStatusType.MapFollowUserPositionDisabled:
                        GuidePagerViewModel.SetMapIsFollowingUser(false);
                        break;
                }

                // Cleared only after any dialog shown above has returned from ShowPopup.
                GuidePagerViewModel.IsBusy = false;
            });
        }

        private void PositionManager_DisplayChanged(object sender, Services.NearestDisplayChangedEventArgs args)
        {
            DisplayChanged(args.NearestDisplay);
        }

        /// <summary>
        /// Records the nearest display and loads it only when online, not busy, not held and a
        /// Consumable page is selected. Otherwise the display waits in NearestGuideDisplay until
        /// UpdateMainContent picks it up after the hold or on a page change. When offline, the
        /// connection dialog is shown instead.
        /// </summary>
        public void DisplayChanged(GuideDisplay display)
        {
            NearestGuideDisplay = display;
            if (!LannoLixImpl.CheckIfConnectedToInternet())
            {
                CheckGuideStatus(LannoLixStatus.NoConnection);
            }
            else if (!GuidePagerViewModel.IsBusy &&
                !IsContentChangeDelayed &&
                (this.SelectedItem as GuideViewItem)?.PageType == GuidePageType.Consumable)
            {
                SetAndLoadGuideDisplayExhibition(NearestGuideDisplay);
            }
        }

        /// <summary>
        /// Appends one report per distance event to the shared command under the lock, creating the
        /// command on first use with the device id. Times are stored in UTC. Once the command's Age
        /// exceeds 30 seconds, ReportData uploads it. An exception while building or reporting
        /// clears the upload flag.
        /// </summary>
        private void PositionManager_DistancesChanged(object sender, Services.DisplayDistancesChangedEventArgs args)
        {
            try
            {
                lock (locationReportLock)
                {
                    if (locationReport == null)
                    {
                        // new Guid throws when the stored device id is not a valid GUID, and the
                        // catch below absorbs that.
                        locationReport = new Common.Data.Commands.ReportClientLocationCommand(new Guid(Settings.DeviceId), LannoLixImpl.IsAppInTestMode);
                    }

                    var report = new ClientLocationReport
                    {
                        DisplayedContentId = GuidePagerViewModel?.DisplayedContent?.ContentId,
                        NearestDisplayId = NearestGuideDisplay?.Id,
                        Time = args.Time.Kind == DateTimeKind.Utc ? args.Time : args.Time.ToUniversalTime(),
                        PositionX = args.PositionX,
                        PositionY = args.PositionY,
                        MapId = LannoLixImpl.SelectedDisplayMap?.Id,
                        Distances = args.Distances.Select(d => new ClientDisplayDistance
                        {
                            DisplayId = d.Display.Id.Value,
                            Average = d.Distance.Average,
                            AverageSquared = d.Distance.AverageSquared,
                            Maximum = d.Distance.Maximum,
                            Minimum = d.Distance.Minimum,
                            Samples = (int)d.Distance.Count
                        }).ToArray()
                    };

                    locationReport.Reports.Add(report);
                }

                // The age check runs outside the lock, after the report has been added.
                if (locationReport.Age > TimeSpan.FromSeconds(30))
                {
                    ReportData();
                }
            }
            catch (Exception)
            {
                isUploadingDistanceChangedData = false;
            }
        }


        /// <summary>
        /// Starts an upload only when online and no upload is running. Otherwise the reports stay
        /// collected for a later call.
        /// </summary>
        public async void ReportData()
        {
            if (LannoLixImpl.IsConnectedToInternet && !isUploadingDistanceChangedData)
            {
                    await UploadReports();
            }
        }

        /// <summary>
        /// Runs on the thread pool. Under the lock the pending command is taken and the field set
        /// to null, so reports arriving during the upload go into a new command. A missing or empty
        /// command is not sent.
        /// </summary>
        private Task UploadReports()
        {
            return Task.Run(async () =>
            {
                isUploadingDistanceChangedData = true;
                Common.Data.Commands.ReportClientLocationCommand report;
                lock (locationReportLock)
                {
                    report = locationReport;
                    locationReport = null;
                }

                if (report != null && report.Reports.Count > 0)
                    await LannoLixImpl.GetWebApiManager().ReportLocation(report);

                isUploadingDistanceChangedData = false;
            });
        }

        /// <summary>
        /// Sets the current display of the page and starts exhibition item loading
        /// </summary>
        /// <param name="display"></param>
        private void SetAndLoadGuideDisplayExhibition(GuideDisplay display = null)
        {
            GuidePagerViewModel.IsBusy = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (display == null) display = new GuideDisplay((string)null);

                // no exhibition item found, display info on how to locate content
                if (display.Type == DisplayType.Na)
                {
                    SetGuideTitle();
                    GuidePageTemplateSelector.GuideContentClosed(true);

                    // Display has changed, update content to find display or show no content available
                    if (CurrentGuideDisplay?.Type > 0)
                    {
                        CurrentGuideDisplay = display;
                        GoToMapExplorePage();
                    }

                    NavigateToPageItem = null;
                    GuidePagerViewModel.IsBusy = false;
                    return;
                }

                if (display.Id != null && !display.Id.Equals(CurrentGuideDisplay?.Id))
                {
                    GuidePageTemplateSelector.GuideContentClosed(true);
                    var previousDisplay = CurrentGuideDisplay;
                    CurrentGuideDisplay = display;

                    // Content is loaded in the global language and audience.
                    if (await RefreshCurrentGuideDisplayExhibition(LannoLixImpl.ContentLanguage, LannoLixImpl.ContentAudience) == false)
                    {
                        // content was not available, return to previous display
                        NavigateToPageItem = null;
                        if (CurrentGuideDisplay?.Type == DisplayType.Screen)
                        {
                            CurrentGuideDisplay = previousDisplay;
                        }
                    }
                }

                GuidePagerViewModel.IsBusy = false;

            });
        }

        /// <summary>
        /// Content cache keyed by GetCacheKey. This page only adds or overwrites entries, so
        /// switching back to a display, language and audience reuses content already loaded.
        /// </summary>
        public Dictionary<string, GuideDisplayContent> Contents { get; set; }
        /// <summary>
        /// Display 12, language 3 and no audience give "12-3-"; a null id becomes an empty part.
        /// </summary>
        public string GetCacheKey(int? displayId, int? langId, int? audId)
        {
            return $"{displayId}-{langId}-{audId}";
        }
        /// <summary>
        /// Returns null without a display id or language. Lookup order is the cache, then the item
        /// already attached to the display when the helper finds content for it, then a server
        /// request. A failed request shows a status dialog but continues with its data. The result
        /// is cached under the requested key, even when a fallback language was used.
        /// </summary>
        private async Task<GuideDisplayContent> IsContentAvailable(GuideDisplay display, Language lang, Audience aud)
        {
            if (display == null || display.Id == null || lang == null)
                return null;

            var key = GetCacheKey(display?.Id, lang?.Id, aud?.Id);
            GuideDisplayContent content = null;
            if (Contents.ContainsKey(key))
            {
                content = Contents[key];
            }
            else if (BeaconHelpers.GuideContentHelper.GetGuideDisplayContent(display?.DisplayedItem, lang.Id, aud?.Id) != null)
            {
                content = new GuideDisplayContent(display.DisplayedItem, lang, aud);
                CacheGuideData(key, content);
            }

            // Content found in the cache or on the display's item returns here without a request.
            if (content != null) return content;

            var exhibitionsResult =
                await BeaconHelpers.GuideContentHelper.GetGuideDisplayExhibitionItem(display.Id.Value, lang.Id, aud?.Id);

            if (!exhibitionsResult.Success)
            {
                CheckGuideStatus(exhibitionsResult.AppStatus, display);
            }

            // The fetched item replaces the display's item, so the next lookup can find it
            // locally.
            display.DisplayedItem = (ExhibitionItem)exhibitionsResult.Data;

            if (display.DisplayedItem != null)
            {
                var count = display.DisplayedItem.Contents.Count;
                // With several contents, or one in another language, a language list is built with
                // English first. Requesting French with contents in German and English gives
                // [English, German], so English is used. A single French content skips the list.
                if (count > 1 || (count == 1 && display.DisplayedItem.Contents[0].LanguageId != lang.Id))
                {
                    var languages = new List<Language>();
                    foreach (var item in display.DisplayedItem.Contents)
                    {
                        var found = LannoLixImpl.GuideConfiguration.Languages.FirstOrDefault(x => x.Id == item.LanguageId);
                        if (found.IsoCode.ToLowerInvariant().StartsWith("en"))
                            languages.Insert(0, found);
                        else if (!languages.Contains(found))
                            languages.Add(found);
                    }

                    var langFound = languages.FirstOrDefault(x => x.Id == lang.Id);
                    if (langFound == null)
                    {
                        langFound = languages.First();
                    }

                    if (langFound != null)
                    {
                        content = new GuideDisplayContent(display.DisplayedItem, langFound, aud);
                    }
                }
                else
                {
                    content = new GuideDisplayContent(display.DisplayedItem, lang, aud);
                }

                if (content != null)
                {
                    CacheGuideData(key, content);

                    // A snack bar announces the fallback language only when no game is active, the
                    // page is on top, the requested language is the global one and the content
                    // came in another language. It is also skipped for screen displays and when
                    // the guide is no longer active. Its action opens the language dialog through
                    // OnTapped.
                    if (LannoLixImpl.ActiveGame == null && IsGuidePageInFocus() &&
                        lang.Id == LannoLixImpl.ContentLanguage?.Id &&
                        content.Language?.Id != lang.Id)
                    {
                        var langImg = BeaconHelpers.GuideContentHelper
                            .SetSymbolParameters(content.Language?.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE);

                        if (Settings.IsGuidePageActive &&
                            display.Type != DisplayType.Screen)
                        {
                            var snackBar = new SnackBarPopupPage(
                                new PopupSnackBarViewModel()
                                {
                                    ActionId = "TapActionLanguageDialog",
                                    Message = $"{TextRes.Dialog_Language_TITLE}: {content.Language?.Name}",
                                    Icon = string.IsNullOrWhiteSpace(langImg?.Url) ? EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_LANGUAGE)
                                        : (ImageSource)langImg?.Url,
                                    DismissTimeInMilli = 5000,
                                    LabelActionButton = TextRes.Label_Action_Item_Change,
                                    CallBackDelegate = OnTapped
                                });

                            await PopupNavigation.Instance.PushAsync(snackBar);
                        }
                    }
                }
            }

            return content;
        }


        /// <summary>
        /// Overwrites an existing entry for the key; null content is not cached.
        /// </summary>
        private void CacheGuideData(string key, GuideDisplayContent guideContent)
        {
            if (guideContent == null) return;

            if (Contents.ContainsKey(key))
            {
                Contents[key] = guideContent;
            }
            else
            {
                Contents.Add(key, guideContent);
            }
        }


        /// <summary>
        /// Determins content available for the current GuideDisplay
        /// and displays the newly loaded content
        /// </summary>
        private async Task<bool> RefreshCurrentGuideDisplayExhibition(Language lang, Audience aud)
        {
            bool result = false;

            var guidesPage = GuidePagerViewModel.VenueConfig.VenueLocalization.GuidesPage;
            var loadingMessage = string.Empty;
            if (guidesPage != null) loadingMessage = guidesPage.PageLoadingMessage;
            var loadingDialog = LannoLixImpl.GetConfigThemedLoadingPage(loadingMessage);
            await loadingDialog.ShowPopup(false);

            if (GuidePagerViewModel.GuideHasMapPage() && GuidePagerViewModel.GuideMapData?.Map != null &&
                (GuidePagerViewModel.GuideMapData.MapLanguageId != LannoLixImpl.ContentLanguage?.Id ||
                GuidePagerViewModel.GuideMapData.MapAudienceId != LannoLixImpl.ContentAudience?.Id))
            {
                await CommonHelpers.DisplayMapHelper.UpdateDisplayeMaps(GuidePagerViewModel.NearbyBeaconsIds,
                                LannoLixImpl.ContentLanguage?.Id, LannoLixImpl.ContentAudience?.Id,
                                GuidePagerViewModel.SelectedRouteExhibition?.Id);


                if (GuidePagerViewModel.SelectedRouteExhibition?.Id != null &&
                    LannoLixImpl.SelectedDisplayMap?.Displays?.Any() != null)
                {
                    if (CurrentGuideDisplay != null
                        &&
                        LannoLixImpl.SelectedDisplayMap?.Displays.FirstOrDefault(x => x.DisplayId == CurrentGuideDisplay.Id) == null)
                        CurrentGuideDisplay = null;

                    if (NearestGuideDisplay != null &&
                        LannoLixImpl.SelectedDisplayMap?.Displays.FirstOrDefault(x => x.DisplayId == NearestGuideDisplay.Id) == null)
                        NearestGuideDisplay = null;

                    // update Position Manager
                    GuidePositionManager.Stop();
                    UpdatePositionManager();
                    GuidePositionManager.Start();
                }
            }

            // Resolves content for whatever display is current after the map step, which may have
            // been set to null.
            var content = await IsContentAvailable(CurrentGuideDisplay, lang, aud);

            if (GuidePagerViewModel.UpdateCarouselViewContent(content))
            {
                SetGuideTitle(content.Title);

                // Non-screen displays vibrate for the configured duration unless the setting is
                // off or the guide is in the background. Screen displays, and the other cases,
                // select the details page instead.
                if (CurrentGuideDisplay.Type != DisplayType.Screen && Settings.GetBoolValue("GuideVibrateNotificationsKey", true) && !IsGuideInBackground)
                    Plugin.Vibrate.CrossVibrate.Current.Vibration(TimeSpan.FromMilliseconds(Settings.VibrateDuration));
                else
                {
                    GoToDetailsPage();
                }

                if (!String.IsNullOrWhiteSpace(CurrentGuideDisplay?.Identifier))
                    LannoLixImpl.ShowDebugMessage($"Display identifier: {CurrentGuideDisplay?.Identifier}", Constants.DEBUG_FLAGS.BGUIDE_CURRENT_DISPLAY);

                result = true;
            }

            await loadingDialog.ClosePopup(false);

            return result;
        }

        public void PageSelected(object sender, EventArgs args)
        {
            try
            {
                // A missing child list gives index 0; exceptions from the handler are discarded.
                PositionSelected(Children?.IndexOf(CurrentPage) ?? 0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ignores indexes outside the content items. A pending NavigateToPageItem wins and is
        /// consumed. Otherwise the share request is cancelled, content is hidden and game
        /// transitions are checked while the page is on top. After 300 ms the new page's view type
        /// decides what is updated.
        /// </summary>
        public async void PositionSelected(int PageIndex)
        {
            if (PageIndex >= 0 && PageIndex < GuidePagerViewModel?.ContentItems.Count)
            {
                // check for navigation from map to details page
                if (NavigateToPageItem != null)
                {
                    SelectedItem = NavigateToPageItem;
                    NavigateToPageItem = null;
                    return;
                }

                var ContentItem = GuidePagerViewModel?.ContentItems[PageIndex];
                if (ContentItem != null)
                {
                    IsFullScreenContentDisplayed = false;
                    RunningPageRequestTask?.Cancel();
                    RunningPageRequestTask = null;
                    GuidePageTemplateSelector.GuideContentHidden();

                    if (IsGuidePageInFocus())
                    {
                        // Moving to a game page whose gameplay is unplayable shows the error and
                        // stops here.
                        if (ContentItem.ViewType == GuideViewType.Game &&
                            GuidePagerViewModel.GuideGameplay?.Action == GameActionType.GameUnplayable)
                        {
                            await ShowGamplayErrorDialog();
                            return;
                        }
                        else if (ContentItem.ViewType == GuideViewType.Game &&
                              PreviousPageViewItem?.ViewType == GuideViewType.Detail)
                        {
                            // When coming from the detail page with no active game, each available
                            // game the helper would ask about is marked as asked. With an active
                            // game whose task is unsolved and not skipped, and a game page without
                            // data, the task page opens.
                            if (LannoLixImpl.ActiveGame == null)
                            {
                                if (GuidePagerViewModel.ContentAvailableGames?.Values?.Count() > 0)
                                {
                                    // remember if user already answered play/close dialog
                                    foreach (var game in GuidePagerViewModel.ContentAvailableGames.Values)
                                    {
                                        if (CommonHelpers.GameHelper.ShowDialogToPlayGame(game))
                                        {
                                            // remember for app lifecycle
                                            CommonHelpers.GameHelper.SetAskedToPlayGame(game, true);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // directly navigate to active game
                                if (GuidePagerViewModel.GuideGameplay != null && !GuidePagerViewModel.GuideGameplay.Task.IsSolved &&
                                    !GuidePagerViewModel.GuideGameplay.Skipped
                                    && ContentItem.GameData == null)
                                    OpenGameTaskPage();

                            }
                        }
                        // check if no gameplay was made before, don't interrupt active games with dialog
                        else if (PreviousPageViewItem.ViewType == GuideViewType.Game &&
                                GuidePagerViewModel.GuideGameplay != null && PreviousPageViewItem.GameData != null &&
                                ContentItem.ViewType > GuideViewType.Game)
                        {
                            if (!GuidePagerViewModel.GuideGameplay.Task.IsSolved &&
                                !GuidePagerViewModel.GuideGameplay.Skipped)
                            {
                                var result = await CommonHelpers.GameHelper.DisplayGameTaskCancelAlert();
                                // All (Complete) returns to the task, Current (Later) skips it, and
                                // Pause (the negative button) stops the game and updates the content.
                                if (result == SelectionType.All)
                                {
                                    GoToGameTaskPage();
                                    return;
                                }
                                else if (result == SelectionType.Current)
                                {
                                    GuidePagerViewModel.GuideGameplay.Skipped = true;
                                }
                                else if (result == SelectionType.Negative)
                                {
                                    GuidePagerViewModel.GuideGameplay.Action = GameActionType.GameStop;
                                    await GuidePagerViewModel.UpdateContentGameplayResult(GuidePagerViewModel.GuideGameplay);
                                }
                            }
                            else if (GuidePagerViewModel.GuideGameplay.Task.IsSolved && GuidePagerViewModel.GuideGameplay.Action == GameActionType.GameTaskPageSolved && !GuidePagerViewModel.GuideGameplay.CompletedByUser ||
                                GuidePagerViewModel.GuideGameplay.TaskResult is Forum.Models.GameApi.GameTaskResult taskResult && GuidePagerViewModel.GuideGameplay.Action == GameActionType.GameCompleted && taskResult.GameTasksCount == taskResult.GameSolvedTasksCount)
                            {
                                // Reached when the task page was solved with CompletedByUser
                                // false, or the game is completed with all tasks solved. A 10000
                                // ms hold starts, and the content is updated with the completion
                                // action while NavigateToPageItem holds the target page. If that
                                // update completes, the rest of the handling is skipped.
                                RestartDelayContentChangeTimer(10000);

                                // check currently selected Item before completion action
                                // game could be overriden by others very fast (display content was received while processing)
                                NavigateToPageItem = ContentItem;
                                GuidePagerViewModel.GuideGameplay.Action = GameActionType.GameTaskPageCompleted;
                                var completed = await GuidePagerViewModel.UpdateContentGameplayResult(GuidePagerViewModel.GuideGameplay);
                                NavigateToPageItem = null;

                                if (completed) return;
                            }
                        }
                    }

                    await Task.Delay(300);
                    // Map pages count as full-screen content and also refresh the main content.
                    // Video details count as full screen too.
                    switch (ContentItem.ViewType)
                    {
                        case GuideViewType.Map:
                            IsFullScreenContentDisplayed = true;

                            UpdateMainContent();
                            GuidePageTemplateSelector.UpdateGuideConsumablePage(GuideDetailState.Shown);
                            break;
                        case GuideViewType.Main:
                        case GuideViewType.Back:
                        case GuideViewType.Explore:
                            UpdateMainContent();
                            break;

                        case GuideViewType.Detail:
                            if (ContentItem.ContentType == ContentType.VIDEO_URL ||
                                ContentItem.ContentType == ContentType.IFRAME_VIDEO_URL)
                                IsFullScreenContentDisplayed = true;
                            GuidePageTemplateSelector.GuideContentDisplayed();
                            break;

                        default:
                            break;
                    }

                    // Remembered for the game transition checks on the next page change.
                    PreviousPageViewItem = ContentItem;
                    HandleFullScreen();
                }
            }
        }

        /// <summary>
        /// Clears the intro flag, which shortens the next startup hold to 5000 ms. It then loads
        /// the nearest display when it differs from the current one, under the same conditions
        /// DisplayChanged uses.
        /// </summary>
        private void UpdateMainContent()
        {
            Settings.SetBoolValue(LannoLixImpl.ConfigPreferenceKey(Constants.OnGuideShowIntroKey), false);

            if (NearestGuideDisplay?.Id != null &&
                !NearestGuideDisplay.Id.Equals(CurrentGuideDisplay?.Id)
                && !GuidePagerViewModel.IsBusy && !IsContentChangeDelayed &&
                (this.SelectedItem as GuideViewItem)?.PageType == GuidePageType.Consumable)
            {
                SetAndLoadGuideDisplayExhibition(NearestGuideDisplay);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Orientation is recomputed on every call, but full-screen handling runs only for a
            // positive size that differs from the last one stored.
            IsPortrait = Height > Width;

            // check if the page is really availabe (xamarin forms Android bug calling onSize changed by default)
            if (width > 0 && height > 0 &&
                (Math.Abs(ScreenWidth - width) > double.Epsilon ||
                Math.Abs(ScreenHeight - height) > double.Epsilon))
            {
                ScreenWidth = width;
                ScreenHeight = height;
                HandleFullScreen();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Handlers are removed before being added, so repeated appearances keep one
            // subscription each.
            if (Parent is NavigationPage np)
            {
                np.Popped -= OnGuidePagePoppedFromStack;
                np.Popped += OnGuidePagePoppedFromStack;
            }

            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                // app backgroud or foreground change handling for iOS due platform problems / Bluetooth stopped working
                LannoLixImpl.AppIsInBackgroundChanged -= IOSLifeCycleEventChanged;
                LannoLixImpl.AppIsInBackgroundChanged += IOSLifeCycleEventChanged;
            }

            OnGuidePageResumed();
        }

        /// <summary>
        /// On iOS with the title bar disabled, the bar is restored before leaving. On iOS only, the
        /// content is closed and the background handler detached. Pausing then stops ranging as
        /// configured.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (IsTitleBarDisabled && Device.RuntimePlatform == Device.iOS)
                SetFullScreen(false);

            // remove app background / foreground listener
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                GuidePageTemplateSelector.UpdateGuideConsumablePage(GuideDetailState.Closed);
                LannoLixImpl.AppIsInBackgroundChanged -= IOSLifeCycleEventChanged;
            }

            OnGuidePagePaused();

            base.OnDisappearing();
        }

        /// <summary>
        /// Runs for any page popped from the parent navigation page. It clears the guide-active
        /// flag and detaches itself.
        /// </summary>
        private void OnGuidePagePoppedFromStack(object sender, NavigationEventArgs e)
        {
            Settings.IsGuidePageActive = false;
            if (sender is NavigationPage page) page.Popped -= OnGuidePagePoppedFromStack;
        }

        /// <summary>
        /// Pops the page when no guide configuration is loaded. Otherwise it restarts ranging and
        /// keeps the screen on. It shows the details or consumable content, reapplies full screen
        /// and runs the toggle-play action when the active game turns out to be completed.
        /// </summary>
        private async void OnGuidePageResumed()
        {
            if (LannoLixImpl.GuideConfiguration == null)
            {
                // startup configuration was not executed correctly and did not load content yet
                await Navigation.PopAsync();
                return;
            }

            Settings.CanNavigateBack = true;

            IsGuideInBackground = false;

            // Restart Ranging (stopped when leaving guide)
            StartRanging();

            DependencyService.Get<CommonHelpers.IAppDependencyService>().KeepScreenOn();

            if (IsGuideDetailsPageInFocus())
                GuidePageTemplateSelector.GuideContentDisplayed();
            else
            {
                GuidePageTemplateSelector.UpdateGuideConsumablePage(GuideDetailState.Shown);
            }

            HandleFullScreen();

            if (await CommonHelpers.GameHelper.CheckIfActiveGameIsCompleted() != null)
            {
                OnTapped("TapActionGameTogglePlay");
            }
        }

        /// <summary>
        /// Ranging stops and content is hidden unless background playback is enabled and the guide
        /// page is still active. The keep-screen-on request is always released, and exceptions from
        /// hiding content are discarded.
        /// </summary>
        private void OnGuidePagePaused()
        {
            IsGuideInBackground = true;
            if (!Settings.GetBoolValue("GuideBackgroundPlaybackKey", false) ||
                !Settings.IsGuidePageActive)
            {
                StopRanging();
                try
                {
                    // hide vido view
                    GuidePageTemplateSelector.GuideContentHidden();
                    GuidePageTemplateSelector.UpdateGuideConsumablePage(GuideDetailState.Hidden);
                }
                catch (Exception)
                {

                }
            }

            DependencyService.Get<CommonHelpers.IAppDependencyService>().ResetKeepScreenOn();
        }

        /// <summary>
        /// Only a real change of the app's background state is acted on. The pause or resume runs
        /// on the main thread.
        /// </summary>
        private void IOSLifeCycleEventChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsGuideInBackground == LannoLixImpl.AppIsInBackground) return;

            IsGuideInBackground = LannoLixImpl.AppIsInBackground;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (IsGuideInBackground)
                {
                    OnGuidePagePaused();
                }
                else
                {
                    OnGuidePageResumed();
                }
            });
        }

        /// <summary>
        /// Detaches itself on the first connected notification, so the reload runs once per
        /// registration.
        /// </summary>
        private void OnInternetConnectionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (LannoLixImpl.IsConnectedToInternet)
            {
                LannoLixImpl.InternetConnectionChanged -= OnInternetConnectionChanged;
                ReloadGuideContent();
            }
        }

        /// <summary>
        /// Stores the minors of nearby beacons. RefreshCurrentGuideDisplayExhibition passes them on
        /// when reloading maps.
        /// </summary>
        private void PositionManager_NearbyBeaconRangeChanged(object sender, Services.NearbyBeaconRangeChangedEventArgs e)
        {
            GuidePagerViewModel.NearbyBeaconsIds = e.NearbyBeaconMinors;
        }

        /// <summary>
        /// Display an error dialog for relevant content stauts changes
        /// </summary>
        /// <param name="status"></param>
        private void CheckGuideStatus(LannoLixStatus status, GuideDisplay display = null)
        {
            if (IsGuidePageInFocus())
                Device.BeginInvokeOnMainThread(async () =>
                {
                    switch (status)
                    {
                        case LannoLixStatus.NoConnection:
                        case LannoLixStatus.JsonParsingFailed:
                            if (connectionDialog != null) return;
                            connectionDialog = new PopupDialogViewModel
                            {
                                Title = TextRes.Dialog_Alert_TITLE,
                                Message = TextRes.Dialog_Alert_No_Connection_MESSAGE,
                                LabelPositiveButton = TextRes.Label_OK
                            };

                            await DialogPopupPage.ShowPopupDialog(connectionDialog, false);
                            connectionDialog = null;

                            // reload after connection is available again
                            LannoLixImpl.InternetConnectionChanged -= OnInternetConnectionChanged;
                            LannoLixImpl.InternetConnectionChanged += OnInternetConnectionChanged;

                            break;

                        case LannoLixStatus.ConnectionTimeout:
                        case LannoLixStatus.RequestFailed:
                            if (connectionDialog != null) return;
                            connectionDialog = new PopupDialogViewModel
                            {
                                Title = TextRes.Dialog_Alert_TITLE,
                                Message = TextRes.Dialog_Alert_No_Connection_MESSAGE,
                                LabelPositiveButton = TextRes.Label_OK
                            };

                            // Offline, no try-again button is offered; the reload waits for
                            // connectivity instead.
                            if (!LannoLixImpl.CheckIfConnectedToInternet())
                            {
                                // reload after connection is available again
                                LannoLixImpl.InternetConnectionChanged -= OnInternetConnectionChanged;
                                LannoLixImpl.InternetConnectionChanged += OnInternetConnectionChanged;

                            }
                            else if(display != null)
                                connectionDialog.LabelNeuteralButton = TextRes.Label_TryAgain;

                            var result = await DialogPopupPage.ShowPopupDialog(connectionDialog, false);
                            if (result == SelectionType.All)
                                ReloadGuideContent(display);
                            connectionDialog = null;
                            break;
                    }
                });
        }

        /// <summary>
        /// Forces a reload by clearing CurrentGuideDisplay, because a display with the current Id
        /// is otherwise skipped. A null argument reloads the current display, and when offline the
        /// connection dialog is shown instead.
        /// </summary>
        private void ReloadGuideContent(GuideDisplay display = null)
        {
            if (IsGuidePageInFocus())
            {
                if (LannoLixImpl.CheckIfConnectedToInternet())
                {
                    // force reload content
                    var tmpDisplay = display ?? CurrentGuideDisplay;
                    CurrentGuideDisplay = null;
                    SetAndLoadGuideDisplayExhibition(tmpDisplay);
                }
                else
                {
                    CheckGuideStatus(LannoLixStatus.NoConnection);
                }
            }
        }

        /// <summary>
        /// customized back page handling, see OnBackButtonPressed for detail
        /// </summary>
        /// <returns></returns>
        public bool OnNavigateBack()
        {
            // From any page but the first, the first item is selected and false returned. On the
            // first page, or when CurrentPage is not found (index -1), true is returned.
            var PageIndex = Children?.IndexOf(CurrentPage) ?? 0;
            if (PageIndex > 0)
            {
                SelectedItem = GuidePagerViewModel?.ContentItems[0];
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Passes accuracy, beacon major and whether a map page exists to the position manager.
        /// Display positions come from the selected map when a route exhibition is chosen,
        /// otherwise from the configuration. Debug mode applies only when test mode and the
        /// guide-map test setting are both on.
        /// </summary>
        private void UpdatePositionManager()
        {
            GuidePositionManager.GeoLocationAccuracy(GuidePagerViewModel.VenueConfig.GeoLocationAccuracyInMeter);
            GuidePositionManager.BeaconMajor(GuidePagerViewModel.VenueConfig.BeaconMajor);
            GuidePositionManager.UpdateUserPosition(GuidePagerViewModel.GuideHasMapPage());

            if (GuidePagerViewModel.SelectedRouteExhibition != null)
            {
                GuidePositionManager.UpdateDisplayPositions(LannoLixImpl.SelectedDisplayMap);
            }
            else
            {
                var DebugMode = LannoLixImpl.IsAppInTestMode && Settings.GetBoolValue(Constants.OnAppTestModeShowGuideMap, false);
                GuidePositionManager.SetDisplayPositionsFromConfig(DebugMode);
            }
        }

        /// <summary>
        /// Detaches all four handlers before stopping, so no event reaches this page afterwards;
        /// then uploads the collected reports.
        /// </summary>
        private void StopRanging()
        {
            GuidePositionManager.DisplayChanged -= PositionManager_DisplayChanged;
            GuidePositionManager.DistancesChanged -= PositionManager_DistancesChanged;
            GuidePositionManager.StatusChanged -= PositionManager_StatusChanged;
            GuidePositionManager.NearbyBeaconRangeChanged -= PositionManager_NearbyBeaconRangeChanged;
            GuidePositionManager.Stop();

            // upload gathered distance data
            ReportData();
        }

        /// <summary>
        /// Detaching first keeps a single subscription per event across repeated resumes. After
        /// starting, a GEO action triggers the geofence display on every resume; INIT and other
        /// actions do not.
        /// </summary>
        private void StartRanging()
        {
            GuidePositionManager.DisplayChanged -= PositionManager_DisplayChanged;
            GuidePositionManager.DistancesChanged -= PositionManager_DistancesChanged;
            GuidePositionManager.StatusChanged -= PositionManager_StatusChanged;
            GuidePositionManager.NearbyBeaconRangeChanged -= PositionManager_NearbyBeaconRangeChanged;

            GuidePositionManager.DisplayChanged += PositionManager_DisplayChanged;
            GuidePositionManager.DistancesChanged += PositionManager_DistancesChanged;
            GuidePositionManager.StatusChanged += PositionManager_StatusChanged;
            GuidePositionManager.NearbyBeaconRangeChanged += PositionManager_NearbyBeaconRangeChanged;

            GuidePositionManager.Start();

            // check for geofence message
            if (!GuideAction.Equals(Constants.GUIDE_ACTION_INIT))
            {
                if (GuideAction.Equals(Constants.GUIDE_ACTION_GEO))
                    GuidePositionManager.TriggerGeofenceDisplay();
            }
        }
    }
}
