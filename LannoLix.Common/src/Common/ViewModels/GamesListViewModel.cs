/*
 * Builds the list of games shown on a page and reports loading progress and errors to the page
 * through PageCallback as EmptyModel objects. A load runs through LoadItemsCommand. It first makes
 * sure a content language, and an audience when audience selection is available, has been chosen,
 * opening a dialog when needed. It then fills Items from the cached LannoLixImpl.GamesList or
 * fetches the games with GameHelper.GetGames. Each game becomes a GameViewModel whose tap callback
 * is GameButtonTapped. OnGamesChanged reacts to "ActiveGame" by rebuilding the active-game banner
 * and to "GamesList" by reloading on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.Data;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using Forum.Models;
using Forum.Models.GameApi;
using Forum.Models.AppConfig;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace LannoLix.Common.ViewModels
{
    /// <summary>
    /// ViewModel for GamesListPage view: show all games of the app
    /// </summary>
    public class GamesListViewModel : ContentListPageViewModel
    {
        public bool CanSolveTasks { get; private set; }
        /// <summary>
        /// True when the language or audience differs from the one the list was last loaded for.
        /// This forces a fetch through GameHelper instead of reusing LannoLixImpl.GamesList.
        /// </summary>
        public bool ReloadGameList { get; set; } = false;
        /// <summary>
        /// Holds the language the list was last loaded for. ExecuteLoadItemsCommand compares it
        /// with LannoLixImpl.ContentLanguage to detect a change.
        /// </summary>
        public int? LanguageId { get; internal set; }
        public int? AudienceId { get; internal set; }
        /// <summary>
        /// When true, the next load opens the language dialog even if a language is already set. It
        /// is set after a failed selection or after an empty game list when language selection is
        /// available.
        /// </summary>
        private bool AskForLanguageInput { get; set; } = false;
        private bool AskForAudienceInput { get; set; } = false;

        public GameViewModel ActiveGameModel
        {
            get { return activeGame; }
            set
            {
                SetProperty(ref activeGame, value, "ActiveGameModel");
            }
        }
        /// <summary>
        /// Passed to every GameViewModel created in this class.
        /// </summary>
        public int ListRowHeight { get; internal set; } = AppConfigResources.ContentImageListRowHeight;

        private GameViewModel activeGame = new GameViewModel();
        private ObservableCollection<GameViewModel> items = new ObservableCollection<GameViewModel>();

        /// <summary>
        /// GamesListViewModel Constructor
        /// </summary>
        /// <param name="pageInfo">PageConfig object</param>
        /// <param name="callback">Page callback command</param>
        public GamesListViewModel(PageConfig pageInfo, ICommand callback, int? languageId = null, int? audienceId = null, bool canSolveTasks = true) : base(pageInfo, callback)
        {
            CanSolveTasks = canSolveTasks;
            LanguageId = languageId;
            AudienceId = audienceId;
            Items = new ObservableCollection<GameViewModel>();
            // Uses the games error text only when ErrorMessage is still null after the base
            // constructor has run.
            if (ErrorMessage == null) ErrorMessage = TextRes.Page_Error_Games;
        }

        /// <summary>
        /// Re-reads the screen info and resizes each item's image using the smallest screen
        /// dimension and the game's symbol URL, which is null when the game has no symbol.
        /// </summary>
        public void UpdateScreenSize()
        {
            ScreenInfo = DependencyService.Get<IAppDependencyService>().ScreenInfo;
            if (Items.Any())
            {
                foreach (GameViewModel obj in Items)
                {
                    obj.SetDisplayImageSizeParams(ScreenInfo.SmallestScreenSize(false), obj.Game.Symbol?.Url, false);
                }
            }
        }

        /// <summary>
        /// Replacing the collection raises "Items"; loading instead uses Clear and Add, which the
        /// ObservableCollection reports by itself.
        /// </summary>
        public ObservableCollection<GameViewModel> Items
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Handle Tap Action
        /// </summary>
        /// <param name="cmd">Command</param>
        /// <param name="gameId">GameId</param>
        public async void GameButtonTapped(string cmd, int gameId)
        {
            // An unknown gameId yields null, and the tap is then ignored. Because the method is
            // async void, the caller cannot await the toggle.
            var item = GetGameItem(gameId);
            if (item != null)
            {
                switch (cmd)
                {
                        case "TapActionGameTogglePlay":
                            // The per-item IsBusy flag blocks a second toggle of the same game
                            // until the first has finished. It is reset after a Game result, after
                            // an error response and after any other result.
                            if (!item.IsBusy)
                        {
                            item.IsBusy = true;

                            // Built before the toggle, so it describes the requested action. For
                            // example, an active game gives the pause label followed by ": " and
                            // the short title.
                            var message = item.Game.IsActive ? TextRes.Label_Action_Item_Pause + ": " + item.Game.ShortTitle : TextRes.Label_Action_Item_Play + ": " + item.Game.ShortTitle;
                            var toggleGameResult = await GuideContentHelper.ToogleGamePlay(item.Game);
                            if (toggleGameResult is Game game)
                            {
                                    // Cleared here; UpdateActiveGameModel later rebuilds it from
                                    // LannoLixImpl.ActiveGame.
                                    ActiveGameModel = null;
                                    // The page callback receives the game only when it has just
                                    // become active; pausing only updates the item.
                                    if (game.IsActive) PageCallback?.Execute(game);
                                    item.UpdateGameModel(game);
                            }
                            else if (toggleGameResult is ForumWebApiResponse response)
                            {
                                // In test mode the raw response text is shown instead of the
                                // localized action message.
                                if (LannoLixImpl.IsAppInTestMode) await DialogUtils.DisplayAlert("ForumWebApiResponse", response.ToString(), "", "", "", "", null, "");
                                else await DialogUtils.DisplayAlert(TextRes.Dialog_Error_TITLE, message, "", "", "", "", null, "");
                            }
                            item.IsBusy = false;
                        }
                        break;

                    case "TapActionNavGoToGamePage":
                        PageCallback?.Execute(item.Game);
                        break;
                }
            }
        }

        public void OnGamesChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // PropertyName must not be null, since Equals is called on it.
            if (e.PropertyName.Equals("ActiveGame"))
            {
                UpdateActiveGameModel();
            }
            if (e.PropertyName.Equals("GamesList"))
            {
                // Marshalled to the main thread because the load clears and fills Items, which the
                // page is bound to.
                Device.BeginInvokeOnMainThread(() => LoadItemsCommand.Execute(null));
            }
        }

        /// <summary>
        /// Update ActiveGameModel after changes
        /// </summary>
        private void UpdateActiveGameModel()
        {
            if (LannoLixImpl.ActiveGame != null)
            {
                ActiveGameModel = new GameViewModel(LannoLixImpl.ActiveGame, GameButtonTapped, ScreenInfo, ListRowHeight);
                // The bottom padding is 80 while there is an active game and 0 otherwise.
                InfoFramePadding = new Thickness(0, 0, 0, 80);
            }
            else
            {
                ActiveGameModel = new GameViewModel();
                InfoFramePadding = new Thickness(0, 0, 0, 0);
            }
        }

        #region ILoadeContent implementation

        private Command loadItemsCommand;

        /// <summary>
        /// instance of the LoadItemsCommand handler
        /// </summary>
        public override Command LoadItemsCommand
        {
            // Created once and reused, including as the retry button command of the error
            // placeholder.
            get { return loadItemsCommand ?? (loadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand())); }
        }

        /// <summary>
        /// Load Items on LoadItemsCommand Execution
        /// </summary>
        private async Task ExecuteLoadItemsCommand()
        {
            // Returns at once while a load is in progress.
            if (IsBusy)
                return;

            IsBusy = true;
            // Example: the list was loaded for language 1 and ContentLanguage is now 2, so this is
            // true. When both values are null, it stays false.
            ReloadGameList = LanguageId != LannoLixImpl.ContentLanguage?.Id || AudienceId != LannoLixImpl.ContentAudience?.Id;
            LanguageId = LannoLixImpl.ContentLanguage?.Id;
            AudienceId = LannoLixImpl.ContentAudience?.Id;
            var error = false;
            var errorTitle = ErrorTitle;
            var errorMessage = string.Empty;
            var labelTryAgainButton = TextRes.Label_TryAgain;

            if (LannoLixImpl.ContentLanguage == null || AskForLanguageInput)
            {
                await GuideContentHelper.ShowAllContentLanguagesDialog();
                LanguageId = LannoLixImpl.ContentLanguage?.Id;
                // The assignment keeps AskForLanguageInput true while no language is chosen, so
                // the next load opens the dialog again.
                if (AskForLanguageInput = LanguageId == null)
                {
                    error = true;
                    errorTitle = ErrorMessage;
                    errorMessage = TextRes.Label_Selected + " " + TextRes.Label_Action_Languages + ".";
                }
            }

            // The audience step runs only when the language step succeeded and audience selection
            // is available.
            if (!error && LannoLixImpl.IsAudienceSelectionAvailable())
            {
                if (AudienceId == null || AskForAudienceInput)
                {
                    await GuideContentHelper.ShowAllContentAudienceDialog();
                    AudienceId = LannoLixImpl.ContentAudience?.Id;
                    if (AskForAudienceInput = AudienceId == null)
                    {
                        error = true;
                        errorTitle = ErrorMessage;
                        errorMessage = TextRes.Label_Selected + " " + TextRes.Label_Action_Audiences + ".";
                    }
                }
            }

            // Cleared before any loading, so an error leaves the list empty behind the error
            // placeholder.
            Items.Clear();
            if (!error && LanguageId != null)
            {
                int languageId = (int)LanguageId;

                try
                {
                    // The cached list is reused only when it is non-empty and neither language nor
                    // audience changed.
                    if (LannoLixImpl.GamesList != null && LannoLixImpl.GamesList.Any() && !ReloadGameList)
                    {
                        var parsedResponse = await ParseGamesResponse(LannoLixImpl.GamesList);
                        foreach (var item in parsedResponse) Items.Add(item);
                    }
                    else
                    {
                        PageCallback?.Execute(new EmptyModel(EmptyType.LOADING) { Description = LoadingMessage });
                        ReloadGameList = false; // nicht mehrmals für dieselbe Sprache laden
                        // Runs the fetch off the UI thread. The lambda writes error, errorTitle,
                        // errorMessage and labelTryAgainButton, which are read after the await.
                        await Task.Run(async () =>
                        {
                            var result = await GameHelper.GetGames(languageId, AudienceId);
                            if (result is ICollection<Game> gamesList)
                            {
                                bool any_item = gamesList.Any();
                                if (any_item)
                                {
                                    IsBusy = false;
                                    // A non-empty result is not added to Items here; the games are
                                    // handed to GameHelper.UpdateGameData.
                                    await GameHelper.UpdateGameData(gamesList);
                                }
                                else
                                {
                                    error = true;
                                    errorTitle = ErrorMessage;
                                    errorMessage = "";
                                    // Each ask flag is set from whether its selection is
                                    // available, so a retry reopens those dialogs. For example,
                                    // with both available the message ends in languages " / "
                                    // audiences "? ".
                                    AskForLanguageInput = LannoLixImpl.IsLanguageSelectionAvailable();
                                    AskForAudienceInput = LannoLixImpl.IsAudienceSelectionAvailable();
                                    if (AskForLanguageInput || AskForAudienceInput)
                                    {
                                        if (AskForLanguageInput && AskForAudienceInput)
                                        {
                                            errorMessage = TextRes.Label_TryAgain + ": " + TextRes.Label_Action_Item_Change + " " + TextRes.Label_Action_Languages + " / " + TextRes.Label_Action_Audiences + "? ";
                                        }
                                        else if (AskForLanguageInput)
                                            errorMessage = TextRes.Label_TryAgain + ": " + TextRes.Label_Action_Item_Change + " " + TextRes.Label_Action_Languages + "?";
                                        else if (AskForAudienceInput)
                                            errorMessage = TextRes.Label_TryAgain + ": " + TextRes.Label_Action_Item_Change + " " + TextRes.Label_Action_Audiences + "?";
                                    }
                                    else
                                    {
                                        // With nothing the user could change, the retry button
                                        // text is emptied.
                                        labelTryAgainButton = "";
                                    }
                                }
                            }
                            else
                            {
                                // Any result other than a game collection is treated as a
                                // connection failure. In test mode the response text is thrown so
                                // the catch block can show it.
                                errorMessage = ErrorMessage + "\n\n" + TextRes.Dialog_Alert_No_Connection_MESSAGE;
                                if (result is ForumWebApiResponse response && LannoLixImpl.IsAppInTestMode)
                                {
                                    throw new Exception(response.ToString());
                                }
                                error = true;
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Keeps a message already set inside the task and otherwise falls back to
                    // ErrorMessage.
                    if (string.IsNullOrWhiteSpace(errorMessage)) errorMessage = ErrorMessage;
                    if (!string.IsNullOrWhiteSpace(ex.Message) && LannoLixImpl.IsAppInTestMode)
                    {
                        await DialogUtils.DisplayAlert(ErrorTitle, TextHelper.ShortenText(ex.Message, 400, 0, false), TextRes.Label_OK, "", "", "", null, "");
                    }
                    error = true;
                }
            }

            // && binds tighter than ||, so this reads (error && title not blank) || message not
            // blank. For example, an empty game list with no selection available gives error true
            // and an empty message, so the placeholder is shown only if ErrorMessage is not blank.
            if (error && !string.IsNullOrWhiteSpace(errorTitle) || !string.IsNullOrWhiteSpace(errorMessage))
            {
                PageCallback?.Execute(new EmptyModel(EmptyType.ERROR)
                {
                    Title = errorTitle,
                    Description = errorMessage,
                    ButtonText = labelTryAgainButton,
                    ButtonCommand = LoadItemsCommand
                });
            }
            IsBusy = false;
            // Runs after every load, successful or not, so the active-game banner and its bottom
            // padding match LannoLixImpl.ActiveGame.
            UpdateActiveGameModel();
        }

        /// <summary>
        /// Parse HttpResponse data to Collection
        /// </summary>
        /// <param name="items">Games List</param>
        /// <returns>Collection of game view models</returns>
        private async Task<IEnumerable<GameViewModel>> ParseGamesResponse(IEnumerable<Game> items)
        {
            // Builds the view models on a background thread, wiring each one to GameButtonTapped
            // with the current screen info and row height.
            return await Task.Run(() =>
            {
                var gameViewModels = new List<GameViewModel>();
                foreach (var item in items)
                {
                    gameViewModels.Add(new GameViewModel(item, GameButtonTapped, ScreenInfo, ListRowHeight));
                }
                return gameViewModels;
            });
        }

        /// <summary>
        /// Returns the first item whose Game has the given Id. It returns null when the list is
        /// empty or nothing matches, and items with a null Game never match.
        /// </summary>
        public GameViewModel GetGameItem(int id)
        {
            if (Items != null && Items.Any())
                return Items.FirstOrDefault(i => i.Game?.Id == id);
            return null;
        }
        #endregion
    }
}
