/*
 * Shows one guide content item as a tabbed page: a details tab, plus a game tab when the active
 * game has a task tied to this content. The constructor stores the content and optional callback,
 * styles the tab bar, and builds the tabs through InitPages, which uses CreateContentModel and
 * CreateGameplayModel. Game results come back from the HTML game view through OnTapped into
 * UpdateGameplayResult. That method runs on the main thread and calls UpdateContentGameplayResult,
 * which updates the active game's counters and the content's task list. The page then either
 * returns to the first tab or closes, and closing signals PageCallback before popping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Forum.Models;
using Forum.Models.AppConfig;
using Forum.Models.GameApi;
using FFImageLoading.Forms;
using LannoLix.Common.BeaconGuide;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.Controls;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.Pages;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using LannoLix.Portable.Views;
using Popups;
using Popups.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static LannoLix.Common.Helpers.GameHelper;
using static LannoLix.Portable.Views.HtmlGameView;

namespace LannoLix.Common.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentTabbedPage : TabbedPage
    {
        /// <summary>
        /// Gameplay state for the active game's task on this content. CreateGameplayModel creates
        /// it or refreshes its task, and UpdateContentGameplayResult replaces it when an incoming
        /// result has the same task Id.
        /// </summary>
        public Models.GameData GuideGameplay { get; set; }

        private GuideViewItem ContentItem { get; set; }

        private GuideViewItem GameTaskItem { get; set; }

        private LannoLix.Models.GuideDisplayContent DisplayedContent { get; set; }

        /// <summary>
        /// Available games keyed by game Id. It stays null until CreateGameplayModel passes its
        /// first checks, and each such call builds a new dictionary.
        /// </summary>
        public Dictionary<int, Game> ContentAvailableGames { get; set; }

        /// <summary>
        /// Executed with the string "TapActionGameUpdateResult" when the page closes after a game
        /// result, or when it is popped while a solved task is still unreported.
        /// </summary>
        public ICommand PageCallback { get; private set; }

        /// <summary>
        /// Used only to size the hero image URL in CreateGameplayModel.
        /// </summary>
        DeviceScreenInfo ScreenInfo = DependencyService.Get<IAppDependencyService>().ScreenInfo;


        /// <summary>
        /// Only loads the XAML; no tabs are built and DisplayedContent stays null.
        /// </summary>
        public ContentTabbedPage()
        {
            InitializeComponent();
        }

        public ContentTabbedPage(LannoLix.Models.GuideDisplayContent display, ICommand callback = null)
        {
            InitializeComponent();
            // Moves the tab bar to the bottom on Android; other platforms ignore this setting.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetToolbarPlacement(On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom);
            DisplayedContent = display;
            PageCallback = callback;
            Title = display.Title;
            // When the game tab becomes current, the details page is told to hide its guide state.
            CurrentPageChanged += ContentTabbedPage_CurrentPageChanged;
            SelectedTabColor = AppConfigResources.ColorPrimary;
            UnselectedTabColor = Color.Black;
            BarBackgroundColor = AppConfigResources.ColorListSectionColor;
            // Must run after DisplayedContent is set, because both model builders read it.
            InitPages();
        }

        private void ContentTabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // Acts only when the first tab is a GuideContentPage; otherwise switching tabs has no
            // side effect.
            if (CurrentPage is HtmlGamePage && Children[0] is GuideContentPage detailPage)
            {
                detailPage.UpdateGuideState(LannoLix.BeaconGuide.GuideDetailState.Hidden);
            }
        }

        private void InitPages()
        {
            ContentItem = CreateContentModel();
            // With no content there are no tabs at all. The game tab is tried only after the
            // details tab, and it is added only when both a game model and a game page exist.
            if (ContentItem is GuideViewItem gvItem)
            {
                Children.Add(new BeaconGuide.Pages.ExhibitionContentPage(gvItem));

                GameTaskItem = CreateGameplayModel();
                if ((GameTaskItem is GuideViewItem gameItem) && (CreateGameTaskPage(gameItem) is HtmlGamePage gamePage))
                {
                    Children.Add(gamePage);
                }
            }
        }

        GuideViewItem CreateContentModel()
        {
            if (DisplayedContent == null) return null;
            return new GuideViewItem
            {
                ViewType = GuideViewType.Detail,
                DisplayContent = DisplayedContent,
                Title = TextRes.Label_Details,
                Icon = DisplayedContent.ContentIconType,
            };
        }

        /// <summary>
        /// Passed to HtmlGamePage as its callback. Arguments that are not GameData are ignored.
        /// </summary>
        void OnTapped(object tapAction)
        {
            if (tapAction is GameData gameplayResult)
            {
                UpdateGameplayResult(gameplayResult);
            }
        }

        void UpdateGameplayResult(GameData gameplayResult)
        {
            // Results are dropped when the game tab has no model or no GameData.
            if (GameTaskItem?.GameData != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Results already flagged CompletedByUser skip the update.
                    // UpdateContentGameplayResult sets that flag on its completion path, so the
                    // same completion is not processed twice.
                    if (gameplayResult.CompletedByUser == false)
                    {
                        await UpdateContentGameplayResult(gameplayResult);
                    }
                    // GameTaskInit stops here, after any update.
                    if (gameplayResult.Action == GameActionType.GameTaskInit)
                        return;
                    // Example: GameTaskPageSolved keeps the user on the game tab. GameUnplayable
                    // shows the error dialog, stops the game, then switches to the details tab.
                    // Every other action also switches to the details tab.
                    bool goToContentPage = gameplayResult.Action != GameActionType.GameTaskPageSolved;
                    if (gameplayResult.Action == GameActionType.GameUnplayable) await ShowGamplayErrorDialog();
                    if (goToContentPage) GoToContentPage();
                });
            }
        }

        async Task ShowGamplayErrorDialog()
        {
            // Both steps act on the app-wide active game: the error message first, then the stop.
            await GameHelper.DisplayGameErrorMessage(LannoLixImpl.ActiveGame);
            await GameHelper.StopGame(LannoLixImpl.ActiveGame);
        }

        /// <summary>
        /// Returns true only when the page was closed after a completion action. It returns false
        /// for unplayable, stop, or any failed precondition. The preconditions are: an active game
        /// that is among ContentAvailableGames, content with game tasks, and a stored gameplay
        /// whose task Id equals the incoming one.
        /// </summary>
        public async Task<bool> UpdateContentGameplayResult(GameData gameplayResult)
        {
            GameData updatedGameplay = null;
            var data = DisplayedContent?.GetContent();
            if (gameplayResult != null)
            {
                updatedGameplay = gameplayResult;
                if (LannoLixImpl.ActiveGame != null && ContentAvailableGames.ContainsKey(LannoLixImpl.ActiveGame.Id))
                    if (data?.GameTasks != null && data.GameTasks.Any())
                        if (GuideGameplay?.Task?.Id == updatedGameplay.Task.Id)
                        {
                            // The incoming result replaces the stored state object entirely.
                            GuideGameplay = updatedGameplay;
                            if (GuideGameplay.Action == GameActionType.GameUnplayable)
                            {
                                // Unplayable results are marked skipped and switch tabs without
                                // touching the game counters.
                                GuideGameplay.Skipped = true;
                                GoToContentPage();
                                return false;
                            }
                            // Copies the server's task result onto the active game, so the
                            // progress check below uses fresh counts.
                            if (GuideGameplay.TaskResult != null)
                            {
                                LannoLixImpl.ActiveGame.SolvedTasksCount = GuideGameplay.TaskResult.GameSolvedTasksCount;
                                LannoLixImpl.ActiveGame.Result = GuideGameplay.TaskResult.GameResult;
                                LannoLixImpl.ActiveGame.ResultIsTheBest = GuideGameplay.TaskResult.GameResultIsTheBest;
                            }
                            if (GuideGameplay.Action == GameActionType.GameStop)
                            {
                                // The page closes only if the toggle returns a Game; false is
                                // returned either way.
                                var toggleGameResult = await GuideContentHelper.ToogleGamePlay(LannoLixImpl.ActiveGame);
                                if (toggleGameResult is Game activeGameStopped)
                                {
                                    GuideGameplay.Skipped = true;
                                    ClosePage();
                                }
                                return false;
                            }
                            else if (GuideGameplay.Action == GameActionType.GameTaskPageCompleted
                                || GuideGameplay.Action == GameActionType.GameCompleted)
                            {
                                // Flags the result so UpdateGameplayResult and
                                // OnPagePoppedFromStack do not report it again.
                                GuideGameplay.CompletedByUser = true;
                                // Example: with 5 of 5 tasks solved, the completion message is
                                // shown, the action becomes GameStop and the game is stopped. If
                                // StopGame returns no Game, execution falls through to the task
                                // update and close below.
                                if (LannoLixImpl.ActiveGame.SolvedTasksCount == LannoLixImpl.ActiveGame.GameTasksMaxCount)
                                {
                                    await DisplayGameCompleted(LannoLixImpl.ActiveGame);
                                    GuideGameplay.Action = GameActionType.GameStop;
                                    var stopGameResult = await GameHelper.StopGame(LannoLixImpl.ActiveGame);
                                    if (stopGameResult is Game activeGameStopped)
                                    {
                                        ClosePage();
                                        return true;
                                    }
                                }
                                // Replaces the first task with the same Id in the content's list,
                                // so the content reflects the updated task. The data was checked
                                // as non-null and non-empty above.
                                for (int i = 0; i < data.GameTasks.Count; i++)
                                {
                                    if (data.GameTasks[i].Id == GuideGameplay.Task.Id)
                                    {
                                        data.GameTasks[i] = GuideGameplay.Task;
                                        break;
                                    }
                                }
                                ClosePage();
                                return true;
                            }
                        }
            }
            return false;
        }

        void GoToContentPage()
        {
            // The details tab is always the first child added by InitPages.
            CurrentPage = Children[0];
        }

        void ClosePage()
        {
            // The owner is notified before the pop. PopAsync is not awaited, so this method
            // returns before navigation finishes.
            PageCallback?.Execute("TapActionGameUpdateResult");
            Navigation.PopAsync();
        }

        HtmlGamePage CreateGameTaskPage(GuideViewItem gamePageItem)
        {
            // Returns null without game data, which makes InitPages skip the game tab.
            if (gamePageItem.GameData != null)
            {
                return new HtmlGamePage(OnTapped, gamePageItem);
            }
            return null;
        }


        public GuideViewItem CreateGameplayModel()
        {
            // Builds the game tab model only when: content exists, the game list is non-empty, the
            // app's content language and audience match the content's, and the current config is a
            // VenueConfiguration. Otherwise it returns null.
            if (DisplayedContent != null && LannoLixImpl.GamesList != null
                && LannoLixImpl.GamesList.Any() && LannoLixImpl.ContentLanguage.Id == DisplayedContent.Language.Id
                && LannoLixImpl.ContentAudience?.Id == DisplayedContent.Audience?.Id
                && LannoLixImpl.CurrentAppConfig is VenueConfiguration venuApp)
            {
                ContentAvailableGames = new Dictionary<int, Game>();
                var content = DisplayedContent.GetContent();
                if (content.GameTasks != null && content.GameTasks.Any())
                {
                    foreach (var gt in content.GameTasks)
                    {
                        // Each distinct game Id referenced by a task is looked up in GamesList,
                        // and tasks whose game is missing are skipped. The active game is added
                        // directly; other games are added only when ShowDialogToPlayGame returns
                        // true.
                        if (!ContentAvailableGames.ContainsKey(gt.GameId) && LannoLixImpl.GamesList.FirstOrDefault(g => g.Id == gt.GameId) is Game game)
                            if (game.Id == LannoLixImpl.ActiveGame?.Id || ShowDialogToPlayGame(game))
                                ContentAvailableGames.Add(game.Id, game);
                    }
                }
                if (ContentAvailableGames.Count > 0 && venuApp?.VenueLocalization?.GamesPage is PageConfig gameListPageConfig)
                {
                    var game = LannoLixImpl.ActiveGame;
                    // With no active game and exactly one available game, that game supplies the
                    // title, description and image. With several available games, the page config
                    // values are used instead.
                    if (game == null && ContentAvailableGames.Count == 1) game = ContentAvailableGames.Values.FirstOrDefault();

                    var title = game?.LongTitle ?? gameListPageConfig.PageInfoTitle ?? TextRes.Dialog_Games_TITLE;
                    var subtitle = gameListPageConfig.PageInfoSubtitle ?? content.Title;
                    var descripion = game?.Description ?? gameListPageConfig.PageInfoDescription;
                    // The hero image URL is resized to the largest screen dimension.
                    var imageWidth = ScreenInfo.LargestScreenSize();
                    var largeImage = game?.Symbol?.Url ?? gameListPageConfig.PageInfoHeroImage;
                    var heroImage = GuideContentHelper.UpdateImageUrlSizeParams(imageWidth, largeImage, false);

                    // A model is returned only if the active game is available here and one of the
                    // content's tasks belongs to it. Otherwise the method falls through to null,
                    // even though the texts were computed.
                    if (LannoLixImpl.ActiveGame != null && ContentAvailableGames.ContainsKey(LannoLixImpl.ActiveGame.Id) && content.GameTasks.FirstOrDefault(gt => gt.GameId == LannoLixImpl.ActiveGame.Id) is GameTask gameTask)
                    {
                        // An existing gameplay object is kept and only its task is swapped, so its
                        // other fields survive a rebuild.
                        if (GuideGameplay == null)
                        {
                            GuideGameplay = new Models.GameData(gameTask);
                        }
                        else
                        {
                            GuideGameplay.Task = gameTask;
                        }
                        if (GuideGameplay.Task.IsSolved) subtitle = $"{TextRes.game_task_solved}: {GuideGameplay.Task.ExhbitionItemTitle}";
                        else subtitle = $"{GuideGameplay.Task.ExhbitionItemTitle}";

                        // Three lines, for example "task result 3/5", "game result 60%" and
                        // "progress 2/10", built from the task and the active game.
                        descripion = $"{TextRes.game_task_label} {TextRes.Label_Game_Result}: {GuideGameplay.Task.Result}/{GuideGameplay.Task.MaxResult}\n" +
                                    $"{TextRes.game_label} {TextRes.Label_Game_Result}: {LannoLixImpl.ActiveGame.Result}%\n" +
                                    $"{TextRes.Label_Game_Progress}: {LannoLixImpl.ActiveGame.SolvedTasksCount}/{LannoLixImpl.ActiveGame.GameTasksMaxCount}";

                        // Falls back to the content's display image when the resized hero URL is
                        // blank.
                        bool backgroundImageAvailable = !string.IsNullOrWhiteSpace(heroImage);

                        return new GuideViewItem
                        {
                            ViewType = GuideViewType.Game,
                            PageBackgroundImage = backgroundImageAvailable ? heroImage : DisplayedContent.DisplayImage,
                            PageBackgroundColor = Color.White.MultiplyAlpha(0.8),
                            Title = TextRes.game_task_label,
                            Icon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_GAMES),
                            GameData = GuideGameplay
                        };
                    }
                }
            }
            return null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Removing before adding keeps one subscription when the page appears repeatedly.
            if (Parent is NavigationPage navParent)
            {
                navParent.Popped -= OnPagePoppedFromStack;
                navParent.Popped += OnPagePoppedFromStack;
            }
        }

        /// <summary>
        /// Handles the first Popped event of the parent after appearing, then unsubscribes.
        /// </summary>
        void OnPagePoppedFromStack(object sender, NavigationEventArgs e)
        {
            if (sender is NavigationPage navParent)
            {
                // Reports a solved task whose result was not already sent through the completion
                // path.
                if (GuideGameplay != null && GuideGameplay.CompletedByUser == false && GuideGameplay.Task.IsSolved)
                    PageCallback?.Execute("TapActionGameUpdateResult");
                navParent.Popped -= OnPagePoppedFromStack;
            }
        }
    }
}
