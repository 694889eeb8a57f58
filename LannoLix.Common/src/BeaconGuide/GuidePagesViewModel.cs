/*
 * Builds and keeps the ordered list of carousel pages (ContentItems) that the beacon guide shows
 * for one venue: optional intro pages, then for a displayed content a content page, a details
 * page, an optional game page and an optional back page, followed by a map page and/or an explore
 * page. SetGuideStartupContent builds the startup list and UpdateCarouselViewContent rebuilds it
 * for one content. Both clear the list first and add every page through AddGuideViewPage, which
 * numbers the page by its position and applies shared settings. Page buttons carry string action
 * names that are routed through the shared TapCommand. DisplayedContent, GuideGameplay and
 * ContentAvailableGames are filled while the game page is built and are read again by
 * UpdateContentGameplayResult; GetGuideMap creates the map data once and refreshes it on each
 * call.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Xml.Linq;
using Xamarin.Forms.Maps;
using Forum.Models.Guide;
using LannoLix.Util.Helpers;
using Forum.Models.GameApi;
using Forum.Models;
using Forum.Models.AppConfig;
using LannoLix.Portable;
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.BeaconGuide.Models;
using LannoLix.Common.Models;
using LannoLix.Portable.Models;
using LannoLix.Models;
using Plugin.Share;
using Popups.Models;
using System;
using DisplayType = Forum.Models.DisplayType;

namespace LannoLix.BeaconGuide
{
    /// <summary>
    /// The page list is not edited in place. Callers rebuild it wholesale, and every builder method
    /// appends in call order, so the order of calls decides the order of pages in the carousel.
    /// </summary>
    class GuidePagesViewModel : BaseViewModel
    {
        /// <summary>
        /// Pages in display order. Each page's Id is the list count at the moment it was added. Ids
        /// are not reassigned when CreateMapPage later removes the map page.
        /// </summary>
        public ObservableCollection<GuideViewItem> ContentItems { get; set; }

        public VenueConfiguration VenueConfig { get; set; }

        public PageConfig PageInfo { get; set; }

        /// <summary>
        /// Set by UpdateCarouselViewContent and reset to null by SetGuideStartupContent. While it
        /// is null, CreateGamePage returns null and ReloadCarouselViewContent returns false.
        /// </summary>
        public GuideDisplayContent DisplayedContent { get; internal set; }

        public GuideMapData GuideMapData { get; set; }

        Color BackgroundColor
        {
            // The user's stored preference decides first, and the venue setting is only the
            // default. The result is black for the dark theme and white otherwise, and callers
            // fade it with MultiplyAlpha for boxes and bars.
            get { return LannoLixImpl.ConfigPreferenceKey(Constants.OnGuideUseDarkThemeKey).GetBoolValue(VenueConfig.GuideShowDarkTheme) ? Color.Black : Color.White; }
        }

        /// <summary>
        /// Computed once in the constructor from the page hero image, or the venue feature image
        /// when that is null, sized for the largest screen dimension.
        /// </summary>
        string BackgroundImage { get; set; }

        public bool IsTitleBarHidden { get; set; }

        public GameData GuideGameplay { get; set; }

        /// <summary>
        /// Rebuilt by each CreateGamePage call and keyed by game Id. UpdateContentGameplayResult
        /// looks the active game up here.
        /// </summary>
        public Dictionary<int, Game> ContentAvailableGames { get; set; }

        /// <summary>
        /// Action name for moving past the game page. CreateGamePage resets it to the plain
        /// next-page action on every call, then switches it to the task page when there is an open
        /// task, or to the game selection check when there is no gameplay.
        /// </summary>
        string ContentNextTapAction { get; set; } = "TapActionNavNextPage";

        /// <summary>
        /// Read when the field is initialised, so the dependency service must already be registered
        /// before a view model is constructed.
        /// </summary>
        DeviceScreenInfo ScreenInfo = DependencyService.Get<IAppDependencyService>().ScreenInfo;


        /// <summary>
        /// Only stores its inputs and builds no pages. A caller must follow with
        /// SetGuideStartupContent or UpdateCarouselViewContent to fill ContentItems. pageInfo is
        /// dereferenced here, so it cannot be null.
        /// </summary>
        public GuidePagesViewModel(VenueConfiguration venueConfig, PageConfig pageInfo, ICommand tapCommand, bool isTitleBarDisabled = false, Exhibition exhibition = null)
        {
            VenueConfig = venueConfig;
            PageInfo = pageInfo;
            TapCommand = tapCommand;
            SelectedRouteExhibition = exhibition;

            ContentItems = new ObservableCollection<GuideViewItem>();
            IsTitleBarHidden = isTitleBarDisabled;

            // For example, with no PageInfoHeroImage the venue FeatureImage is used, and either
            // URL gets size parameters for the largest screen side.
            BackgroundImage = GuideContentHelper.UpdateImageUrlSizeParams(ScreenInfo.LargestScreenSize(), PageInfo.PageInfoHeroImage ?? venueConfig.FeatureImage);
        }

        /// <summary>
        /// Produces the startup carousel: intro pages when enabled, then the map and/or explore
        /// pages. Because the list is cleared first, the intro pages get Ids 0 and 1 and the
        /// explore pages follow them.
        /// </summary>
        public void SetGuideStartupContent()
        {
            ClearCarouselViewContent();

            // The stored user preference overrides the venue GuideShowOnboarding default. Both
            // branches end with the same explore pages.
            if (LannoLixImpl.ConfigPreferenceKey(Constants.OnGuideShowIntroKey).GetBoolValue(VenueConfig.GuideShowOnboarding))
            {
                CreateIntroPages();
                AddExplorePages();
            }
            else
            {
                AddExplorePages();
            }

            // No content is shown at startup, so a later ReloadCarouselViewContent does nothing
            // until UpdateCarouselViewContent is given a content.
            DisplayedContent = null;
        }

        void AddExplorePages()
        {
            // The map page is added before the explore page, so CreateMapPage's next button check
            // and CreateExplorePage's condition agree on what follows the map.
            CreateMapPage();
            CreateExplorePage();
        }

        /// <summary>
        /// Adds the map page only when a map is available and none is in the list yet. When no map
        /// is available it removes an existing map page instead, so repeated calls do not duplicate
        /// it.
        /// </summary>
        void CreateMapPage()
        {
            if (GuideHasMapPage())
            {
                var mapPage = ContentItems.FirstOrDefault(x => x.ViewType == GuideViewType.Map);
                if (mapPage == null)
                {
                    // GetGuideMap creates GuideMapData on first use. After that, SetGotoMapAction
                    // and SetMapFollowUserAction produce real buttons instead of empty ones.
                    mapPage = new GuideViewItem
                    {
                        ViewType = GuideViewType.Map,
                        PageType = GuidePageType.Consumable,
                        MapData = GetGuideMap(),
                    };

                    // A back button appears only when pages precede the map, and a next button
                    // only when an explore page will follow. For example, at startup without intro
                    // pages the count is 0, so the map gets no back button.
                    SetPageNavigationButtons(mapPage, prevNav: ContentItems.Count > 0, nextNav: VenueConfig.GuideShowCarouselExplorePage);
                    // The follow-user button reads GuideMapData, so it must be set after
                    // GetGuideMap has run in the initializer above.
                    SetMapFollowUserAction(mapPage);
                    AddGuideViewPage(mapPage);
                }
            }
            else
            {
                var mapPage = ContentItems.FirstOrDefault(x => x.ViewType == GuideViewType.Map);
                // Removing by reference leaves the Ids of later pages unchanged.
                if (mapPage != null) ContentItems.Remove(mapPage);
            }
        }

        /// <summary>
        /// Adds the explore page when the venue asks for it, and also whenever there is no map
        /// page. This way the tail of the list holds at least one of the map and explore pages.
        /// </summary>
        void CreateExplorePage()
        {
            if (VenueConfig.GuideShowCarouselExplorePage || !GuideHasMapPage())
            {
                var explorePage = new GuideViewItem
                {
                    ViewType = GuideViewType.Explore,
                    PageType = GuidePageType.Consumable,

                    PageBackgroundImage = BackgroundImage,
                    ContentTitle = TextRes.Guide_Explore_Title,
                    ContentDescription = TextRes.Guide_Explore_Description,
                    ContentGravityVertical = LayoutOptions.Center,

                    ContentTypeImage = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_EXPLORING),
                    ContentThumbnailBorderWidth = new Thickness(16),
                    ContentThumbnailFrameColor = Color.Black.MultiplyAlpha(0.2),
                    ContentBoxBackgroundColor = AppConfigResources.ColorAccent.MultiplyAlpha(0.7),
                    AnimationData = GetExploreAnimation()
                };

                // The explore page uses the content action slots 0–4. Its back button is shown
                // only when pages were added before it.
                SetupDefaultActionBar(explorePage, ActionCategory.Content);
                AddGuideViewPage(explorePage);
            }
        }

        /// <summary>
        /// Returns a game page for DisplayedContent, or null when it cannot build one.
        /// AddGuideViewPage accepts null, so callers can pass the result straight on. Besides the
        /// page, this method resets ContentNextTapAction and refills ContentAvailableGames and
        /// GuideGameplay.
        /// </summary>
        public GuideViewItem CreateGamePage()
        {
            ContentNextTapAction = "TapActionNavNextPage";

            // The global content language and audience must match those of the displayed content.
            // The audience is compared with null propagation, so two missing audiences count as a
            // match.
            if (DisplayedContent != null && LannoLixImpl.GamesList != null && LannoLixImpl.GamesList.Any() && LannoLixImpl.ContentLanguage.Id == DisplayedContent.Language.Id && LannoLixImpl.ContentAudience?.Id == DisplayedContent.Audience?.Id)
            {
                // copy language games list for this display content
                ContentAvailableGames = new Dictionary<int, Game>();
                // Tasks are read from the content's data, not from the display wrapper.
                var content = DisplayedContent.GetContent();
                if (content.GameTasks != null && content.GameTasks.Any())
                {
                    // copy game, which are avaible for current displayed content in current language
                    foreach (var gt in content.GameTasks)
                    {
                        // Several tasks can belong to the same game, and the key check keeps each
                        // game Id once.
                        if (!ContentAvailableGames.ContainsKey(gt.GameId))
                        {
                            Game game = LannoLixImpl.GamesList.FirstOrDefault(g => g.Id == gt.GameId);
                            if (game != null)
                            {
                                // The active game is always kept. Any other game is kept only when
                                // GameHelper.ShowDialogToPlayGame returns true for it.
                                if (game.Id == LannoLixImpl.ActiveGame?.Id || GameHelper.ShowDialogToPlayGame(game)) ContentAvailableGames.Add(game.Id, game);
                            }
                        }
                    }
                }

                // Without a games page in the venue localization, no game page is built even if
                // games are available.
                if (ContentAvailableGames.Count > 0 && VenueConfig?.VenueLocalization?.GamesPage is PageConfig gamesPageInfo)
                {
                    Game activeGameInfo = LannoLixImpl.ActiveGame;
                    // With no active game and exactly one available game, that game supplies the
                    // title, description and image. With two or more, the games page texts are
                    // used.
                    if (activeGameInfo == null && ContentAvailableGames.Count == 1) activeGameInfo = ContentAvailableGames.Values.FirstOrDefault();

                    // Fallback chain: the game's long title, then the page title, then the generic
                    // games text. The subtitle falls back to the content title.
                    var gameTitle = activeGameInfo?.LongTitle ?? gamesPageInfo.PageInfoTitle ?? TextRes.Dialog_Games_TITLE;
                    var gameSubtitle = gamesPageInfo.PageInfoSubtitle ?? content.Title;
                    var gameDescription = activeGameInfo?.Description ?? gamesPageInfo.PageInfoDescription;
                    var gameImage = GuideContentHelper.UpdateImageUrlSizeParams(ScreenInfo.LargestScreenSize(), activeGameInfo?.Symbol?.Url ?? gamesPageInfo.PageInfoHeroImage);

                    // update game description for nearby task
                    if (LannoLixImpl.ActiveGame != null && ContentAvailableGames.ContainsKey(LannoLixImpl.ActiveGame.Id) && content.GameTasks.FirstOrDefault(gt => gt.GameId == LannoLixImpl.ActiveGame.Id) is GameTask gameTaskInfo)
                    {
                        // Reached only when the active game has a task in this content. An
                        // existing GuideGameplay keeps its state and only receives the new task,
                        // while UpdateCarouselViewContent clears GuideGameplay when a different
                        // content is shown.
                        if (GuideGameplay == null)
                        {
                            GuideGameplay = new GameData(gameTaskInfo);
                        }
                        else
                        {
                            GuideGameplay.Task = gameTaskInfo;
                        }

                        if (GuideGameplay.Task.IsSolved) gameSubtitle = TextRes.game_task_solved + ": " + GuideGameplay.Task.ExhbitionItemTitle;
                        else gameSubtitle = GuideGameplay.Task.ExhbitionItemTitle;

                        // Three lines of stats. For example, a task at 2/5, a game at 40% and 3 of
                        // 10 tasks solved show as "...: 2/5", "...: 40%" and "...: 3/10".
                        gameDescription = $"{TextRes.game_task_label} {TextRes.Label_Game_Result}: {GuideGameplay.Task.Result}/{GuideGameplay.Task.MaxResult}\n"
                            + $"{TextRes.game_label} {TextRes.Label_Game_Result}: {LannoLixImpl.ActiveGame.Result}%\n"
                            + $"{TextRes.Label_Game_Progress}: {LannoLixImpl.ActiveGame.SolvedTasksCount}/{LannoLixImpl.ActiveGame.GameTasksMaxCount}";
                    }
                    else GuideGameplay = null;

                    // Reaching this line with GuideGameplay null means there is no active game, or
                    // its task is not in this content, and the page then offers game selection
                    // instead.
                    var hasBgImage = !string.IsNullOrWhiteSpace(gameImage);
                    var hasGameplay = GuideGameplay != null;
                    // In test mode with embedded gameplay switched off, the page is treated as
                    // having no gameplay for its background, while GuideGameplay itself is kept.
                    if (LannoLixImpl.IsAppInTestMode && !Constants.OnAppTestModeGamePlayEmbedded.GetBoolValue(true)) hasGameplay = false;

                    // Background priority: the content image when gameplay is shown, otherwise the
                    // game image, otherwise BackgroundImage.
                    var gamePage = new GuideViewItem
                    {
                        ViewType = GuideViewType.Game,
                        PageType = GuidePageType.Durable,

                        PageBackgroundImage = hasGameplay ? DisplayedContent.DisplayImage : hasBgImage ? gameImage : BackgroundImage,
                        ContentTitle = gameTitle,
                        ContentSubtitle = gameSubtitle,
                        ContentDescription = gameDescription,
                        PageBackgroundColor = Color.White.MultiplyAlpha(0.8),
                        ContentTypeImage = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_GAMES),
                        ContentBoxBackgroundColor = BackgroundColor.MultiplyAlpha(0.7),
                        ContentGravityVertical = LayoutOptions.Center,

                        ContentErrorImage = DisplayedContent.ErrorImage,
                    };

                    // The card layout replaces the background with the content image or
                    // BackgroundImage, and shows the game image as a thumbnail sized for the
                    // smallest screen side. The thumbnail is only set when a game image exists.
                    if (LannoLixImpl.ConfigPreferenceKey(Constants.OnGuideUseCardLayoutKey).GetBoolValue(VenueConfig.GuideUseCardLayout))
                    {
                        gamePage.PageBackgroundImage = hasGameplay ? DisplayedContent.DisplayImage : BackgroundImage;
                        gameImage = GuideContentHelper.UpdateImageUrlSizeParams(ScreenInfo.SmallestScreenSize(), gameImage);
                        if (hasBgImage)
                        {
                            gamePage.ContentThumbnail = gameImage;
                            gamePage.ContentThumbnailFrameColor = BackgroundColor.MultiplyAlpha(0.8);
                            gamePage.ContentBoxBackgroundColor = BackgroundColor.MultiplyAlpha(0.8);
                        }  
                    }

                    // prev page
                    var prevAction = new TapAction(TextRes.Label_Action_Item_Back, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PREVIOUS_PAGE), "TapActionNavPrevPage");
                    // Slot 0 always holds the back action, whatever the game state.
                    gamePage.SetContentAction(0, prevAction.SetIconMargin(left: 0).SetColor(AppConfigResources.ColorAccent));

                    var hasGameActivated = false;
                    if (GuideGameplay != null)
                    {
                        hasGameActivated = true;

                        // Show open game task or game result
                        var actionGameTask = new TapAction();
                        // An open task gets a button to the task page, and the next tap is
                        // redirected there too. A solved task shows a result button instead.
                        if (!GuideGameplay.Task.IsSolved)
                        {
                            actionGameTask = new TapAction(TextRes.Label_Action_Item_Do_Game_Task, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_GAME_TASK), "TapActionNavGoToGameTaskPage", GridLength.Star, true);
                            ContentNextTapAction = "TapActionNavGoToGameTaskPage";
                        }
                        else
                        {
                            actionGameTask = new TapAction(TextRes.Label_Game_Result, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_GAME_TASK_DONE), "TapActionGameTaskResult", GridLength.Star, true);
                        }

                        actionGameTask.SetIconMargin(left: 0);
                        // The task button goes to slot 2 when the content has a back page and to
                        // slot 1 otherwise, leaving slot 3 for the game overview built below.
                        gamePage.SetContentAction(DisplayedContent.HasBackPage ? 2 : 1, actionGameTask);
                    }
                    else
                    {
                        // Show game selection popups
                        var actionStartGame = new TapAction(TextRes.Label_Action_Start, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_GAME_PLAY), "TapActionGameSelectionDialog", GridLength.Star, true);
                        actionStartGame.SetIconMargin(left: 0);
                        // With no gameplay, slot 2 offers game selection, and the next tap first
                        // checks the game selection.
                        gamePage.SetContentAction(2, actionStartGame);

                        ContentNextTapAction = "TapActionCheckGameSelection";
                    }

                    // show game overview when not backpage
                    if (!DisplayedContent.HasBackPage)
                    {
                        // Only without a back page does slot 3 get filled here. The empty
                        // TapAction clears the slot when there is no gameplay; with a back page,
                        // the overview button is placed on that page instead.
                        var actionGameDetails = new TapAction();
                        if (GuideGameplay != null)
                        {
                            actionGameDetails = new TapAction(TextRes.Label_Action_Item_Open_Game_Overview, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_GAME_DETAILS), "TapActionNavGoToGamePage", GridLength.Star, true);
                            actionGameDetails.SetIconMargin(left: 0);
                        }
                        gamePage.SetContentAction(3, actionGameDetails);
                    }

                    // next page
                    var nextAction = new TapAction(DisplayedContent.HasBackPage ? TextRes.Label_Action_Item_Next : TextRes.Label_Action_Item_Explore,
                        EmbeddedResources.GetEmbeddedImage(DisplayedContent.HasBackPage ? EmbeddedResources.SHARED_ICON_NEXT : GuideHasMapPage() ? EmbeddedResources.SHARED_ICON_MAP : EmbeddedResources.SHARED_ICON_EXPLORING), "TapActionNavNextPage");
                    // The next button reads "Next" when a back page follows. Otherwise it reads
                    // "Explore", with the map icon when a map page exists and the exploring icon
                    // if not.
                    gamePage.SetContentAction(4, nextAction.SetIconMargin(left: 4).SetColor(AppConfigResources.ColorAccent));


                    // The test-mode switch also detaches GameData from the page, although the task
                    // buttons above were already built from GuideGameplay.
                    if (LannoLixImpl.IsAppInTestMode && !Constants.OnAppTestModeGamePlayEmbedded.GetBoolValue(true)) hasGameActivated = false;
                    gamePage.GameData = hasGameActivated ? GuideGameplay : null;

                    return gamePage;
                }
            }

            return null;
        }

        /// <summary>
        /// With no page given, the button goes onto the first page in the list.
        /// </summary>
        void CreateCloseGuideButton(GuideViewItem gvi = null, bool animate = true)
        {
            if (gvi == null) gvi = ContentItems?.FirstOrDefault();
            gvi.FabClosePageAction = TapActionHelper.CreateCloseGuideActionButton(1, BackgroundColor.MultiplyAlpha(0.6), animate);
        }

        Thickness GetSafeSpaceLandscapeOffset()
        {
            // Sides 32, bottom 72. The top inset is 72 when the title bar is hidden and 32 when
            // the native title bar takes up that space.
            return IsTitleBarHidden ? new Thickness(32, 72, 32, 72) : new Thickness(32, 32, 32, 72);
        }

        /// <summary>
        /// Adds two pages in order: an intro page whose only action is an animated "open" button in
        /// slot 4, and a details page with back in slot 0 and explore in slot 4. Call it on a
        /// cleared list so they become the first pages, as SetGuideStartupContent does.
        /// </summary>
        void CreateIntroPages()
        {
            var introPage = new GuideViewItem
            {
                ViewType = GuideViewType.Main,
                PageBackgroundImage = BackgroundImage,
                ContentTitle = TextRes.Guide_Main_Title,
                ContentDescription = TextRes.Guide_Main_Description,
                ContentTypeImage = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_CAROUSEL),
                ContentThumbnail = VenueConfig.GuideIntroFrontPageImage,
                ContentThumbnailBorderWidth = new Thickness(16),
                ContentThumbnailFrameColor = AppConfigResources.ColorAccent.MultiplyAlpha(0.7),
                ContentBoxBackgroundColor = AppConfigResources.ColorAccent.MultiplyAlpha(0.7),
                AnimationData = new AnimationData(Constants.ANIMATION_SWIPE_LEFT),

                ContentGravityVertical = LayoutOptions.Center,
                ContentGravityHorizontal = LayoutOptions.Center,
                TapCommand = TapCommand,
                ContentSafeAreaOffsetLandscape = GetSafeSpaceLandscapeOffset(),
            };

            var actionOpenGuide = new TapAction(TextRes.Label_Action_Open, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NEXT), "TapActionNavNextPage");
            actionOpenGuide.Animate = true;
            introPage.SetContentAction(4, actionOpenGuide.SetIconMargin(left: 0).SetColor(AppConfigResources.ColorAccent));
            AddGuideViewPage(introPage);

            var detailsPage = new GuideViewItem
            {
                ViewType = GuideViewType.Detail,
                PageType = GuidePageType.Durable,

                ContentTitle = TextRes.Guide_Details_Title,
                ContentDescription = TextRes.Guide_Details_Description,
                ContentTypeImage = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_INFO),
                ContentThumbnail = VenueConfig.GuideIntroDetailsPageImage,
                ContentThumbnailBorderWidth = new Thickness(16),
                ContentThumbnailFrameColor = BackgroundColor.MultiplyAlpha(0.7),
                ContentBoxBackgroundColor = BackgroundColor.MultiplyAlpha(0.7),

                PageBackgroundImage = BackgroundImage,
                ContentGravityVertical = LayoutOptions.Center,
                ContentGravityHorizontal = LayoutOptions.Center,
                TapCommand = TapCommand,
                ContentSafeAreaOffsetLandscape = GetSafeSpaceLandscapeOffset(),
            };

            var actionPrev = new TapAction(TextRes.Label_Action_Item_Back, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PREVIOUS_PAGE), "TapActionNavPrevPage");
            actionOpenGuide = new TapAction(TextRes.Label_Action_Item_Explore, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_EXPLORING), "TapActionNavNextPage");
            detailsPage.SetContentAction(0, actionPrev.SetIconMargin(left: 0).SetColor(AppConfigResources.ColorAccent));
            detailsPage.SetContentAction(4, actionOpenGuide.SetColor(AppConfigResources.ColorAccent));
            AddGuideViewPage(detailsPage);
        }

        /// <summary>
        /// Every page passes through here. It assigns the Id, adds a close button when the title
        /// bar is hidden, and overwrites TapCommand, the landscape offset, the safe-area flag and
        /// the title-bar flag, so values set on these properties before adding are replaced.
        /// </summary>
        void AddGuideViewPage(GuideViewItem guidePage)
        {
            // Null is ignored, which lets the optional result of CreateGamePage be passed in
            // unchecked.
            if (guidePage == null) return;

            // The Id equals the index the page will have. For example, the third page added after
            // a clear gets Id 2.
            var pagenum = ContentItems.Count;
            guidePage.Id = pagenum;
            if (IsTitleBarHidden)
            {
                // Without a native title bar there is no built-in way to close, so each page gets
                // its own floating close button.
                CreateCloseGuideButton(guidePage, true);
            }

            guidePage.TapCommand = TapCommand;
            guidePage.ContentSafeAreaOffsetLandscape = GetSafeSpaceLandscapeOffset();
            guidePage.HasSafeAreaOffset = LannoLixImpl.PagesHasiOSSafeAreaOffset;
            guidePage.TrimContentTexts(30, 60, 90);
            guidePage.HasNativeTitlebar = !IsTitleBarHidden;
            ContentItems.Add(guidePage);
        }

        public ICommand TapCommand { get; private set; }

        public Exhibition SelectedRouteExhibition { get; }

        public IEnumerable<ushort> NearbyBeaconsIds { get; internal set; } = null;

        public bool IsOpeningContentFromMapAllowed(int? id = null)
        {
            // Precedence: the venue default, then the selected route exhibition if there is one,
            // otherwise a free exhibition whose Id matches id. In test mode a stored preference
            // has the last word, with the value found so far as its default.
            var isAvailable = VenueConfig.AlwaysAllowContent;

            if (SelectedRouteExhibition != null) isAvailable = SelectedRouteExhibition.AlwaysAvailableContent;
            else if (id.HasValue && LannoLixImpl.GuideConfiguration.FreeExhbitions is IEnumerable<Exhibition> exhibitions)
            {
                // For example, id 7 with a free exhibition 7 that has AlwaysAvailableContent false
                // returns false even if the venue allows all content.
                var freeExhibition = exhibitions.FirstOrDefault(x => x.Id == id);
                if (freeExhibition != null) isAvailable = freeExhibition.AlwaysAvailableContent;
            }

            if (LannoLixImpl.IsAppInTestMode) isAvailable = Constants.OnAppTestModeGuideAlwaysAllowContent.GetBoolValue(isAvailable);
            return isAvailable;
        }
        public void ClearCarouselViewContent()
        {
            ContentItems.Clear();
        }

        /// <summary>
        /// Applies a gameplay result coming back from a game task. It only acts when the active
        /// game is available for this content, the content has tasks and the result's task Id
        /// matches the current GuideGameplay task. Returns true when a completed task was written
        /// back into the content or the finished game was stopped; returns false on a null result,
        /// a mismatch, an unplayable task or a stop request.
        /// </summary>
        public async Task<bool> UpdateContentGameplayResult(GameData gameplayResult)
        {
            GameData updatedGameplay = null;
            var data = DisplayedContent?.GetContent();

            if (gameplayResult != null)
            {
                updatedGameplay = gameplayResult;
                // need to check game task is part of this content data
                if (LannoLixImpl.ActiveGame != null && ContentAvailableGames.ContainsKey(LannoLixImpl.ActiveGame.Id) && data?.GameTasks != null && data.GameTasks.Any() && (GuideGameplay?.Task?.Id == updatedGameplay.Task.Id))
                {
                    // The incoming object replaces GuideGameplay, so later edits below change the
                    // caller's instance as well.
                    GuideGameplay = updatedGameplay;

                    if (GuideGameplay.Action == GameActionType.GameUnplayable)
                    {
                        GuideGameplay.Skipped = true;
                        return false;
                    }

                    // update game stats
                    if (GuideGameplay.TaskResult != null)
                    {
                        // Stats are copied into the active game before the stop and completion
                        // checks, so the solved-task comparison below uses the fresh count.
                        LannoLixImpl.ActiveGame.SolvedTasksCount = GuideGameplay.TaskResult.GameSolvedTasksCount;
                        LannoLixImpl.ActiveGame.Result = GuideGameplay.TaskResult.GameResult;
                        LannoLixImpl.ActiveGame.ResultIsTheBest = GuideGameplay.TaskResult.GameResultIsTheBest;
                    }

                    // user activate stop game button
                    if (GuideGameplay.Action == GameActionType.GameStop)
                    {
                        // Only when the toggle returns a Game is the gameplay marked skipped and
                        // the toggle action sent. Both outcomes return false.
                        if (await GuideContentHelper.ToogleGamePlay(LannoLixImpl.ActiveGame) is Game stoppedGame)
                        {
                            GuideGameplay.Skipped = true;
                            // stop game toogle plaq displayed in action bar
                            TapCommand?.Execute("TapActionGameTogglePlay");
                        }

                        return false;
                    }

                    // game task completed and page visited
                    if (GuideGameplay.Action == GameActionType.GameTaskPageCompleted || GuideGameplay.Action == GameActionType.GameCompleted)
                    {
                        // Both a visited task page and a completed game count as completion by the
                        // user.
                        GuideGameplay.CompletedByUser = true;

                        // For example, 10 of 10 tasks solved shows the completion dialog, marks
                        // the action as a stop and stops the game. A successful stop returns true
                        // before the task list is updated; an unsuccessful one continues below.
                        if (LannoLixImpl.ActiveGame.SolvedTasksCount == LannoLixImpl.ActiveGame.GameTasksMaxCount)
                        {
                            await GameHelper.DisplayGameCompleted(LannoLixImpl.ActiveGame);

                            // stop game skip checkin
                            GuideGameplay.Action = GameActionType.GameStop;
                            if (await GameHelper.StopGame(LannoLixImpl.ActiveGame) is Game stoppedGame)
                            {
                                TapCommand?.Execute("TapActionGameTogglePlay");
                                return true;
                            }
                        }

                        // update game in current guide content
                        for (int i = 0; i < data.GameTasks.Count; i++)
                        {
                            // The content's own task entry is replaced, so the next game page
                            // built from this content shows the new task state. Only the first
                            // matching Id is replaced.
                            if (data.GameTasks[i].Id == GuideGameplay.Task.Id)
                            {
                                data.GameTasks[i] = GuideGameplay.Task;
                                break;
                            }
                        }

                        // open next page to create new game page
                        if (LannoLixImpl.IsAppInTestMode && !Constants.OnAppTestModeGamePlayEmbedded.GetBoolValue(true)) UpdateCarouselViewContent(DisplayedContent);
                        // True means the task list was updated. The carousel is rebuilt from here
                        // only in test mode with embedded gameplay off.
                        return true;
                    }
                }
            }

            return false;
        }

        public bool ReloadCarouselViewContent()
        {
            // Rebuilds for the current content. This returns false while DisplayedContent is null.
            return UpdateCarouselViewContent(DisplayedContent);
        }

        /// <summary>
        /// Rebuilds the whole list for one content in a fixed order: content page, details page,
        /// game page if any, back page if any, then the map and/or explore pages. Returns false and
        /// changes nothing when the content or its data is null; otherwise it returns true.
        /// </summary>
        public bool UpdateCarouselViewContent(GuideDisplayContent content)
        {
            if (content?.GetContent() == null) return false;
            // This sets the display image size for the largest screen side. The card layout branch
            // below resizes it to the smallest side, and pages built after that branch read the
            // smaller version.
            content.SetDisplayImageSizeParams(ScreenInfo.LargestScreenSize(), content.Symbol?.Url);

            // Showing a different content drops the gameplay state. Showing the same content again
            // (by Equals) keeps it, so CreateGamePage can reuse the previous GameData.
            if (DisplayedContent == null || !content.Equals(DisplayedContent))
            {
                GuideGameplay = null;
            }

            // DisplayedContent must be set before CreateGamePage runs, because that method reads
            // it.
            DisplayedContent = content;
            ClearCarouselViewContent();
            content.IsDisplayedInCarousel = true;
            var guideContent = content.GetContent();

            // Guide content page
            var contentPage = new GuideViewItem
            {
                PageBackgroundImage = content.DisplayImage,
                ContentTitle = content.Title,
                ContentDescription = content.Description,
                ContentTypeImage = DisplayedContent?.ContentIconType,
                ContentBoxBackgroundColor = BackgroundColor.MultiplyAlpha(0.8),

                ContentGravityVertical = LayoutOptions.Center,
                ContentErrorImage = content.ErrorImage,
            };

            // Slot 4 of the content page moves into the carousel with an animated button.
            var actionOpenCarousel = new TapAction(TextRes.Label_Action_Open, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NEXT), "TapActionNavNextPage", GridLength.Auto, true)
                .SetIconMargin(left: 0).SetColor(AppConfigResources.ColorAccent);
            actionOpenCarousel.Animate = true; // open carousel button is animated
            contentPage.SetContentAction(4, actionOpenCarousel);

            // card layout showing small image
            if (LannoLixImpl.ConfigPreferenceKey(Constants.OnGuideUseCardLayoutKey).GetBoolValue(VenueConfig.GuideUseCardLayout))
            {
                // The thumbnail uses the smaller image, and the page background falls back to the
                // venue or page image.
                content.SetDisplayImageSizeParams(ScreenInfo.SmallestScreenSize(), content.Symbol?.Url);
                contentPage.PageBackgroundImage = BackgroundImage;
                contentPage.ContentThumbnail = content.DisplayImage;
                contentPage.ContentThumbnailFrameColor = BackgroundColor.MultiplyAlpha(0.8);
                contentPage.ContentBoxBackgroundColor = BackgroundColor.MultiplyAlpha(0.8);
            }

            // The map button is real only once GetGuideMap has created GuideMapData; on a first
            // build it is an empty action.
            SetGotoMapAction(contentPage);
            contentPage.DisplayContent = content;
            AddGuideViewPage(contentPage);

            // carousel
            var detailsPage = new GuideViewItem
            {
                ViewType = GuideViewType.Detail,
                PageType = GuidePageType.Durable,
                DisplayContent = content,
                PageBackgroundImage = content.DisplayImage,
                ContentTitle = content.Title,
                ContentDescription = content.Description,
            };

            // When the title bar is hidden, the details page gets a floating action bar with back,
            // share and next. Otherwise it gets floating nav buttons at half opacity plus share.
            var detailsHasNativeHeader = IsTitleBarHidden;
            SetPageNavigationButtons(detailsPage, prevNav: true, nextNav: true, opacity: 0.5, hasActionBar: detailsHasNativeHeader, hasShareButton: true);
            AddGuideViewPage(detailsPage);

            // game page
            var gamePage = CreateGamePage();

            // carousel
            AddGuideViewPage(gamePage);

            // The back page is built only for contents that have one. It mirrors the game page's
            // card-layout handling and takes over the game overview button.
            if (DisplayedContent.HasBackPage)
            {
                var backPageImage = GuideContentHelper.UpdateImageUrlSizeParams(ScreenInfo.LargestScreenSize(), DisplayedContent.BackPageSymbol?.Url);
                // With no back-page image, the page falls back to BackgroundImage, and in card
                // layout no thumbnail is set.
                var hasBgImage = !string.IsNullOrWhiteSpace(backPageImage);

                var backPage = new GuideViewItem
                {
                    ViewType = GuideViewType.Back,
                    PageType = GuidePageType.Durable,

                    PageBackgroundImage = hasBgImage ? backPageImage : BackgroundImage,
                    ContentTitle = DisplayedContent.BackPageTitle,
                    ContentDescription = DisplayedContent.BackPageDescription,
                    ContentTypeImage = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_INFO),
                    ContentBoxBackgroundColor = BackgroundColor.MultiplyAlpha(0.7),

                    ContentGravityVertical = LayoutOptions.Center,
                    ContentErrorImage = content.ErrorImage,
                };

                if (LannoLixImpl.ConfigPreferenceKey(Constants.OnGuideUseCardLayoutKey).GetBoolValue(VenueConfig.GuideUseCardLayout))
                {
                    backPage.PageBackgroundImage = BackgroundImage;
                    if (hasBgImage)
                    {
                        backPageImage = GuideContentHelper.UpdateImageUrlSizeParams(ScreenInfo.SmallestScreenSize(), DisplayedContent.BackPageSymbol?.Url);
                        backPage.ContentThumbnail = backPageImage;
                        backPage.ContentThumbnailFrameColor = BackgroundColor.MultiplyAlpha(0.8);
                        backPage.ContentBoxBackgroundColor = BackgroundColor.MultiplyAlpha(0.8);
                    }
                }

                var actionPrevPage = new TapAction(TextRes.Label_Action_Item_Back, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PREVIOUS_PAGE), "TapActionNavPrevPage");
                var actionExplore = new TapAction(TextRes.Label_Action_Item_Explore, EmbeddedResources.GetEmbeddedImage(GuideHasMapPage() ? EmbeddedResources.SHARED_ICON_MAP : EmbeddedResources.SHARED_ICON_EXPLORING), "TapActionNavNextPage");
                backPage.SetContentAction(0, actionPrevPage.SetIconMargin(left: 0).SetColor(AppConfigResources.ColorAccent));
                var actionGameDetails = new TapAction();
                // The overview button appears only while a game is active. Otherwise slot 2 gets
                // an empty action.
                if (LannoLixImpl.ActiveGame != null)
                {
                    actionGameDetails = new TapAction(TextRes.Label_Action_Item_Open_Game_Overview, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_GAME_DETAILS), "TapActionNavGoToGamePage", GridLength.Star, true);
                    actionGameDetails.SetIconMargin(left: 0);
                }
                backPage.SetContentAction(2, actionGameDetails);
                backPage.SetContentAction(4, actionExplore.SetColor(AppConfigResources.ColorAccent));

                // carousel
                AddGuideViewPage(backPage);
            }

            // The map and/or explore pages always close the content carousel.
            AddExplorePages();

            return true;
        }

        /// <summary>
        /// Two modes. With an action bar, the bar gets back, share and next in page slots 0, 2 and
        /// 4 plus a toggle button. Without one, floating buttons are set at the given opacity.
        /// Returns the same object for chaining.
        /// </summary>
        VPLayoutViewModel SetPageNavigationButtons(VPLayoutViewModel layoutVM, bool prevNav = true, bool nextNav = true, double opacity = 0.7, bool hasActionBar = false, bool hasShareButton = false, bool isActionbarFloating = true)
        {
            if (hasActionBar)
            {
                // Custom action bar instead of buttons
                layoutVM.PageActionBarColor = BackgroundColor.MultiplyAlpha(0.8);
                layoutVM.PageActionBarPadding = new Thickness(0, 4, 0, 4);
                layoutVM.IsPageActionBarFloating = isActionbarFloating;
                layoutVM.PageActionLabelSpacing = 0;

                if (prevNav) layoutVM.SetPageAction(0, TapActionHelper.CreateNavPrevPageActionButton(false, 1));
                // The trailing 1 is passed positionally as the opacity.
                if (hasShareButton) AddShareContentButton(layoutVM, 2, pageAction: true, 1);
                if (nextNav) layoutVM.SetPageAction(4, TapActionHelper.CreateNavNextPageActionButton(false, 1));

                // Always floating open action bar
                layoutVM.FabToggleActionbar = TapActionHelper.CreateToggleActionBarButton();
            }
            else
            {
                // Standard FAB button when no action bar exists
                if (prevNav) layoutVM.FabNavAction0 = TapActionHelper.CreateNavPrevPageActionButton(true, opacity);
                if (nextNav) layoutVM.FabNavAction1 = TapActionHelper.CreateNavNextPageActionButton(true, opacity);
                // The floating-button mode always uses 0.7 opacity for share, whatever opacity was
                // passed.
                if (hasShareButton) AddShareContentButton(layoutVM, 2, pageAction: true, 0.7);
            }
            return layoutVM;
        }

        /// <summary>
        /// Adds a share button at the given slot, as a page action or a content action, only when
        /// sharing is supported on the device. Returns whether it was added.
        /// </summary>
        bool AddShareContentButton(VPLayoutViewModel layoutVM, int position = 2, bool pageAction = true, double opacity = 0.7, Color? color = null)
        {
            if (CrossShare.IsSupported)
            {
                var shareActionContent = TapActionHelper.CreateShareActionButton(opacity, color);
                if (pageAction) layoutVM.SetPageAction(position, shareActionContent);
                else layoutVM.SetContentAction(position, shareActionContent);
                return true;
            }

            return false;
        }

        void SetGotoMapAction(VPLayoutViewModel layoutVM)
        {
            // Slot 2 is always overwritten, either with a map button or with an empty action, so a
            // rebuilt page never keeps an earlier button.
            if (GuideMapData != null) layoutVM.SetPageAction(2, TapActionHelper.CreateGoToMapActionButton(1, BackgroundColor));
            else layoutVM.SetPageAction(2, new TapAction());
        }

        public bool SetMapFollowUserAction(VPLayoutViewModel layoutVM)
        {
            // Uses the same highlight color that SetMapIsFollowingUser applies when following is
            // on. Without map data, the slot gets an empty action.
            return layoutVM.SetPageAction(Constants.TAP_ACTION_INDEX_TOGGLE_MAP_FOLLOW_USER, GuideMapData != null ? TapActionHelper.CreateMapFollowUserActionButton(1, Color.FromHex("#2275fb")) : new TapAction());
        }

        public bool GuideHasMapPage()
        {
            // A selected display map enables the map page. In test mode a stored preference can
            // enable it without one.
            return LannoLixImpl.SelectedDisplayMap != null || (LannoLixImpl.IsAppInTestMode && Constants.OnAppTestModeShowGuideMap.GetBoolValue());
        }

        /// <summary>
        /// Updates the map data and the follow-user icon and color on the map page. It does nothing
        /// when no map page is available, and only changes the icon when a map page is in the list.
        /// </summary>
        public void SetMapIsFollowingUser(bool isFollowing)
        {
            if (GuideHasMapPage())
            {
                GuideMapData?.SetMapIsFollowingUser(isFollowing);

                var mapPage = ContentItems.FirstOrDefault(x => x.ViewType == GuideViewType.Map);
                // update follow user icon
                if (mapPage != null) mapPage.GetPageAction(Constants.TAP_ACTION_INDEX_TOGGLE_MAP_FOLLOW_USER)
                        ?.SetIcon(EmbeddedResources.GetEmbeddedImage(isFollowing ? EmbeddedResources.SHARED_ICON_MAP_FOLLOW_USER_ON : EmbeddedResources.SHARED_ICON_MAP_FOLLOW_USER_OFF))
                        .SetColor(isFollowing ? Color.FromHex("#2275fb") : Color.Gray);
            }
        }

        public void ToggleMapIsFollowingUser()
        {
            // Without map data there is no state to invert, so the venue FollowUser default is
            // applied instead.
            SetMapIsFollowingUser(GuideMapData != null ? !GuideMapData.IsFollowingUser : VenueConfig.FollowUser);
        }

        /// <summary>
        /// Creates GuideMapData once, centred on the venue span. Every call then clears and
        /// reapplies the display map and tile provider, refreshes the language and audience, and
        /// recentres on the selected display map. This way repeated calls follow the current
        /// selection.
        /// </summary>
        public GuideMapData GetGuideMap()
        {
            if (GuideMapData == null)
            {
                var mapSpanCenter = GuideContentHelper.GetVenueMapSpanCenter(VenueConfig);

                GuideMapData = new GuideMapData()
                    .SetMapCenterPosition(mapSpanCenter.Center.Latitude, mapSpanCenter.Center.Longitude)
                    .SetCurrentMapZoomRadius(mapSpanCenter.Radius.Meters)
                    .SetInitMapZoomRadius(mapSpanCenter.Radius.Meters)

                    .SetMapBeaconIcon(Constants.ICON_MAP_BEACON_MARKER)
                    .SetMapGeofenceIcon(Constants.ICON_MAP_GEOFENCE_MARKER)
                    .SetMapUserIcon(Constants.ICON_MAP_USER_MARKER)
                    .SetCreatedByGuestIcon(Constants.ICON_MAP_GUEST_MARKER)
                    .SetMapZoomingAllowed(true)
                    .SetMapPanningAllowed(true)
                    .SetMapCallback(TapCommand)
                    .SetMapMarkerClickable(true).
                    SetMapIsFollowingUser(VenueConfig.FollowUser);
            }

            GuideMapData.SetDisplayMap(null);
            GuideMapData.SetMapTilesProvider(null);
            GuideMapData.MapLanguageId = LannoLixImpl.ContentLanguage?.Id;
            GuideMapData.MapAudienceId = LannoLixImpl.ContentAudience?.Id;

            if (LannoLixImpl.SelectedDisplayMap != null)
            {
                MapTileProvider tileProvider = null;
                // A tile provider is looked up only for image maps with tiles, by the map's
                // DefaultTileProvider Id. Any other map type gets null.
                if (LannoLixImpl.SelectedDisplayMap?.Type == DisplayMapType.ImageBackgroundWithTiles)
                {
                    tileProvider = LannoLixImpl.GuideConfiguration?.MapTileProviders.FirstOrDefault(tp => tp.Id == LannoLixImpl.SelectedDisplayMap.DefaultTileProvider);
                }

                GuideMapData.SetDisplayMap(LannoLixImpl.SelectedDisplayMap);
                GuideMapData.SetMapTilesProvider(tileProvider);

                // The selected map's span replaces both the current and the initial zoom radius
                // set from the venue.
                var mapSpanCenter = GuideContentHelper.GetDisplayMapSpanCenter(VenueConfig, LannoLixImpl.SelectedDisplayMap);
                GuideMapData.SetMapCenterPosition(mapSpanCenter.Center.Latitude, mapSpanCenter.Center.Longitude);
                GuideMapData.SetCurrentMapZoomRadius(mapSpanCenter.Radius.Meters);
                GuideMapData.SetInitMapZoomRadius(mapSpanCenter.Radius.Meters);
            }

            // In test mode without a selected map, a display map is built from the configured GPS
            // locations. It is stored globally, so later GuideHasMapPage calls return true and the
            // next call takes the selected-map branch.
            if (LannoLixImpl.IsAppInTestMode)
            {
                // if there is no selected map, try to create map from gps location points
                if (LannoLixImpl.SelectedDisplayMap == null && LannoLixImpl.GuideConfiguration?.GpsLocations?.Any() == true)
                {
                    var gpsPoints = new System.Collections.ObjectModel.Collection<DisplayPosition>();
                    foreach (var location in LannoLixImpl.GuideConfiguration?.GpsLocations)
                    {
                        // Latitude maps to Y and longitude to X. The location Id serves as both
                        // order and display Id.
                        gpsPoints.Add(new DisplayPosition
                        {
                            Y = location.Latitude,
                            X = location.Longitude,
                            Type = DisplayType.GpsPoint,
                            Title = location.Name,
                            Radius = location.RadiusInMeter,
                            Order = location.Id,
                            DisplayId = location.Id
                        });
                    }

                    LannoLixImpl.SelectedDisplayMap = new DisplayMap()
                    {
                        Displays = gpsPoints
                    };

                    GuideMapData.SetDisplayMap(LannoLixImpl.SelectedDisplayMap);
                }
            }

            return GuideMapData;
        }

        /// <summary>
        /// Fills five slots with the same buttons, as content actions or as page actions: back,
        /// exhibitions, audiences, languages and an empty slot 4. Any unavailable button becomes an
        /// empty auto-width action. Other categories return the object unchanged.
        /// </summary>
        VPLayoutViewModel SetupDefaultActionBar(VPLayoutViewModel layoutVM, ActionCategory category)
        {
            switch (category)
            {
                case ActionCategory.Content:
                    {
                        // Previous page
                        var prev = new TapAction(GridLength.Auto);
                        // The back button appears only when pages were added earlier, since this
                        // runs before the page itself is added.
                        if (ContentItems.Count > 0)
                        {
                            prev = new TapAction(TextRes.Label_Action_Item_Back, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PREVIOUS_PAGE), "TapActionNavPrevPage", GridLength.Star, true);
                            prev.IconMargin = 0;
                        }
                        layoutVM.SetContentAction(0, prev);

                        // exhibitions
                        var exhibitions = new TapAction(GridLength.Auto);
                        if (VenueConfig.GuideShowExhibitionsAction) exhibitions = new TapAction(TextRes.Page_Title_Exhibitions, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_EXHIBITIONS), "TapActionExhibitionPage", GridLength.Star, true);
                        layoutVM.SetContentAction(1, exhibitions);

                        // Audiences
                        var audience = new TapAction(GridLength.Auto);
                        if (LannoLixImpl.IsAudienceSelectionAvailable()) audience = new TapAction(TextRes.Label_Action_Audiences, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_AUDIENCE), "TapActionAudienceDialog", GridLength.Star, true);
                        layoutVM.SetContentAction(2, audience);

                        // Languages
                        var language = new TapAction(GridLength.Auto);
                        if (LannoLixImpl.IsLanguageSelectionAvailable()) language = new TapAction(TextRes.Label_Action_Languages, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_LANGUAGE), "TapActionLanguageDialog", GridLength.Star, true);
                        layoutVM.SetContentAction(3, language);

                        layoutVM.SetContentAction(4, new TapAction(GridLength.Auto));
                        return layoutVM;
                    }
                case ActionCategory.Page:
                    {
                        // Previous page
                        var prev = new TapAction(GridLength.Auto);
                        if (ContentItems.Count > 0)
                        {
                            prev = new TapAction(TextRes.Label_Action_Item_Back, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PREVIOUS_PAGE), "TapActionNavPrevPage", GridLength.Star, true);
                            prev.IconMargin = 0;
                        }
                        layoutVM.SetPageAction(0, prev);

                        // exhibitions
                        var exhibitions = new TapAction(GridLength.Auto);
                        if (VenueConfig.GuideShowExhibitionsAction) exhibitions = new TapAction(TextRes.Page_Title_Exhibitions, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_EXHIBITIONS), "TapActionExhibitionPage", GridLength.Star, true);
                        layoutVM.SetPageAction(1, exhibitions);

                        // Audiences
                        var audience = new TapAction(GridLength.Auto);
                        if (LannoLixImpl.IsAudienceSelectionAvailable()) audience = new TapAction(TextRes.Label_Action_Audiences, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_AUDIENCE), "TapActionAudienceDialog", GridLength.Star, true);
                        layoutVM.SetPageAction(2, audience);

                        // Languages
                        var language = new TapAction(GridLength.Auto);
                        if (LannoLixImpl.IsLanguageSelectionAvailable()) language = new TapAction(TextRes.Label_Action_Languages, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_LANGUAGE), "TapActionLanguageDialog", GridLength.Star, true);
                        layoutVM.SetPageAction(3, language);

                        layoutVM.SetPageAction(4, new TapAction(GridLength.Auto));
                        return layoutVM;
                    }
            }
            return layoutVM;
        }

        AnimationData GetExploreAnimation()
        {
            // The explore animation plays on its own and loops, at half scale and full opacity.
            return new AnimationData(Constants.ANIMATION_EXPLORE_NEARBY) { Opacity = 1, Scale = 0.5, Loop = true, AutoPlay = true };
        }

        public struct TestHtml
        {
            public string Html { get; set; }
        }
    }
}
