/*
 * Keeps the app-wide game state (LannoLixImpl.GamesList and LannoLixImpl.ActiveGame) in step with
 * the web API, and shows the dialogs and popups used around gameplay. GetGame and GetGames return
 * the payload on success and the raw response otherwise, so callers tell results apart by pattern
 * matching on the returned type. StartGame and StopGame take the game list returned by the server,
 * either as a typed collection or as a JSON string, and hand it to UpdateGameData. UpdateGameData
 * replaces GamesList and picks the first game flagged IsActive as ActiveGame. A per-game setting
 * records whether the user already agreed to play, and the popup and completion methods build on
 * StartGame and StopGame.
 */
using Forum.Models.GameApi;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.Data;
using LannoLix.Common.Pages;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using Group = Popups.Models.ListItemGroupModel;
using Item = Popups.Models.ListItemModel;
using Popups.Models;
using Popups.Pages;
using Popups.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Tuple = System.Tuple<Popups.Models.SelectionType, Popups.Models.ListItemModel>;
using Xamarin.Forms;

namespace LannoLix.Common.Helpers
{
    /// <summary>
    /// Helper for Games (views and operations)
    /// </summary>
    public static class GameHelper
    {
        /// <summary>
        /// Guards OnPopupGameSelect against opening a second game popup while one is still awaiting
        /// the user. It is set just before a dialog is shown and cleared once the await returns.
        /// </summary>
        private static bool IsPopupListGameSelectionDisplayed;

        /// <summary>
        /// Load single Game by ID
        /// </summary>
        public static async Task<object> GetGame(int gameId, int languageId, int? audienceId = null)
        {
            // The response payload is expected to be a list of games that holds the requested game
            // with its tasks and beacon data.
            var responseGames = await LannoLixImpl.GetWebApiManager().GetGame(gameId, languageId, audienceId);
            var g = responseGames.Data;
            // The `as` cast yields null when Data is not an IList<Game>. That case, like an empty
            // list, falls through to return the whole response object.
            var gamesList = g as IList<Game>;
            if (gamesList != null && gamesList.Any())
            {
                // Get game with correct selection of beacons
                var game = gamesList.FirstOrDefault(x => x.Id.Equals(gameId)); 
                // If no entry matches gameId, null is returned and the cached list and active game
                // are left as they were.
                if (game != null)
                {
                    // update Games list
                    var gameList = new List<Game>();
                    // Rebuilds the cached list in its original order and swaps in the freshly
                    // loaded game wherever the Id matches, so that the cache holds the detailed
                    // version.
                    foreach (var gameItem in LannoLixImpl.GamesList)
                    {
                        if (gameItem.Id == game?.Id)
                            gameList.Add(game);
                        else
                            gameList.Add(gameItem);
                    }
                    // A new list is assigned rather than the old one being edited, so code still
                    // holding the previous list reference does not see the replacement.
                    LannoLixImpl.GamesList = gameList;
                    // update ActiveGame
                    if (game?.Id == LannoLixImpl.ActiveGame?.Id)
                        LannoLixImpl.ActiveGame = game;
                }
                // Returns the matched Game, or null when the list had no game with that Id.
                return game;
            }
            return responseGames;
        }

        /// <summary>
        /// gameslist and active game pending
        /// If not exists set to null
        /// </summary>
        /// <param name="config"></param>
        internal static void CheckGamesVenueConfigId(BaseConfig config)
        {
            // Applies only to venue configurations. The venue of the first cached game is taken to
            // represent the whole list. For example, cached games of venue 5 and a config with Id
            // 7 clear both the list and the active game. A null or empty list fails the pattern
            // and nothing changes.
            if (config is VenueConfiguration && LannoLixImpl.GamesList?.FirstOrDefault() is Game firstGame && firstGame.VenueId != config.Id)
            {
                // ActiveGame is cleared together with the list so that it never points at a game
                // from another venue.
                LannoLixImpl.GamesList = null;
                LannoLixImpl.ActiveGame = null;
            }
        }

        /// <summary>
        /// Load games for current venue
        /// if audienceId has value, it will override default audience from Language 
        /// </summary>
        public static async Task<object> GetGames(int languageId, int? audienceId = null)
        {
            var responseGames = await LannoLixImpl.GetWebApiManager().GetGames(languageId, audienceId);
            // Comparing to true also covers a null response, in which case null is returned below.
            // A failed response is returned as-is so the caller can read its error details.
            if (responseGames?.Success == true)
                return responseGames.Data;
            return responseGames;
        }

        public static async Task UpdateGameData(ICollection<Game> games = null)
        {
            // When games are not available, both cached values are reset and no server call is
            // made.
            if (!LannoLixImpl.IsGamesAvailable())
            {
                // reset games data
                LannoLixImpl.GamesList = null;
                LannoLixImpl.ActiveGame = null;
                return;
            }

            // load from server
            if (games == null || !games.Any())
            {
                // A missing content language gives 0, which skips the server load. GamesList then
                // ends up as the passed-in null or empty collection.
                var languageId = LannoLixImpl.ContentLanguage?.Id ?? 0;
                var audienceId = LannoLixImpl.ContentAudience?.Id;

                if (languageId > 0)
                {
                    var result = await GetGames(languageId, audienceId);

                    // An error response or an empty list leaves `games` unchanged. A failed load
                    // therefore clears or empties the cache instead of keeping the old data.
                    if (result is ICollection<Game> gamesList && gamesList.Any())
                        games = gamesList;
                }
            }

            // Assigned even when null or empty, so the cache always reflects the latest attempt.
            LannoLixImpl.GamesList = games;

            // ActiveGame becomes the first game the server flagged as IsActive, or null when none
            // is flagged.
            if (LannoLixImpl.GamesList != null && LannoLixImpl.GamesList.Any())
                LannoLixImpl.ActiveGame = LannoLixImpl.GamesList.FirstOrDefault(g => g.IsActive);
            else
                LannoLixImpl.ActiveGame = null;
        }

        /// <summary>
        /// Check active game (is active) and reload
        /// </summary>
        public static async Task<Game> GetActiveGameWithDetails(ICollection<Game> games, int languageId, int? audienceId)
        {
            // Stays null when no game in the collection is flagged active.
            Game activeGame = null;
            // Check each game if active -Load details
            var game = games.FirstOrDefault(g => g.IsActive);
            if (game != null)
            {
                // Reloads the active game with its details. Through GetGame this also refreshes
                // the cached GamesList and ActiveGame.
                activeGame = await UpdateActiveGameDetails(game, languageId, audienceId);
            }
            return activeGame;
        }

        /// <summary>
        /// Check active game (is active) and reload with all tasks and beacons
        /// </summary>
        public static async Task<Game> UpdateActiveGameDetails(Game activeGame, int languageId, int? audienceId)
        {
            // reload game with all tasks and beacon locations from actual player location
            var gameWithDetails = await GetGame(activeGame.Id, languageId, audienceId);
            // Any non-Game result (error response or null) falls back to the game that was passed
            // in, so callers still receive a usable Game.
            if (gameWithDetails is Game activeGameWithDetails)
                activeGame = activeGameWithDetails;
            return activeGame;
        }

        /// <summary>
        /// Starts game
        /// Update games service
        /// </summary>
        /// <param name="game">Game to start</param>
        /// <returns>Error or updated Game</returns>
        public static async Task<object> StartGame(Game game)
        {
            // Filled only from a successful response whose Data is a game collection or a JSON
            // string holding one.
            ICollection<Game> gameList = null;
            // Returns null without calling the server when the game or its Id is missing.
            if (game?.Id == null) return null;

            var responseGames = await LannoLixImpl.GetWebApiManager().StartGame(game.Id);
            // Data may arrive either already typed as a collection or as a JSON string. The string
            // "false", in any letter case, is treated as carrying no list.
            if (responseGames is ForumWebApiResponse response && response.Success)
            {
                if (response.Data is ICollection<Game> list)
                    gameList = list;

                if (response.Data is string data && !data.ToLowerInvariant().Equals("false"))
                {
                    try
                    {
                        gameList =
                            Newtonsoft.Json.JsonConvert.DeserializeObject<ICollection<Game>>(data);
                    }
                    catch (Exception e)
                    {
                        // On a parse failure the response is turned into a failure marked
                        // JsonParsingFailed and returned, so the cached game data is not touched.
                        response.DebugMessage = $"{e.Message}, StackTrace = {e.StackTrace}";
                        response.AppStatus = LannoLixStatus.JsonParsingFailed;
                        response.Success = false;
                        return response;
                    }
                }
            }

            // gameList is still null when the request failed or Data had another shape. In that
            // case the raw response object is returned.
            if (gameList != null)
            {
                await UpdateGameData(gameList);
                // After the refresh, the game counts as started only if the server now marks it
                // active. The user's consent is stored so the play dialog is not shown again, and
                // the fresh ActiveGame instance is returned instead of the argument. Otherwise the
                // response object is returned even though the call succeeded.
                if (game.Id == LannoLixImpl.ActiveGame?.Id)
                {
                    SetAskedToPlayGame(game);
                    game = LannoLixImpl.ActiveGame;
                    return game;
                }
            }
            return responseGames;
        }

        /// <summary>
        /// Stops current active game
        /// Update games service
        /// </summary>
        /// <param name="game">Game to stop</param>
        /// <returns>Error or updated Game list</returns>
        public static async Task<object> StopGame(Game game)
        {
            // Same response handling as StartGame. The stop request carries no game Id, so the
            // argument is used only to clear its IsActive flag locally.
            ICollection<Game> gameList = null;
            var responseGames = await LannoLixImpl.GetWebApiManager().StopGame();
            if (responseGames is ForumWebApiResponse response && response.Success)
            {
                if (response.Data is ICollection<Game> list)
                    gameList = list;

                if (response.Data is string data && !data.ToLowerInvariant().Equals("false"))
                {
                    try
                    {
                        gameList =
                            Newtonsoft.Json.JsonConvert.DeserializeObject<ICollection<Game>>(data);
                    }
                    catch (Exception e)
                    {
                        response.DebugMessage = $"{e.Message}, StackTrace = {e.StackTrace}";
                        response.AppStatus = LannoLixStatus.JsonParsingFailed;
                        response.Success = false;
                        return response;
                    }
                }
            }

            // Only a successful response with a parsed list reaches here. The refreshed cache will
            // have no ActiveGame unless the server still flags one.
            if (gameList != null)
            {
                await UpdateGameData(gameList);
                if (game != null)
                    game.IsActive = false;
                // Returns the passed game with IsActive set to false, or null if none was passed.
                // Callers such as CheckIfActiveGameIsCompleted test for a Game result.
                return game;
            }
            return responseGames;
        }

        /// <summary>
        /// open hint
        /// </summary>
        /// <param name="gametask">gametask</param>
        /// <returns>Error or hint</returns>
        public static async Task<object> UseGameTaskHint(GameTask gametask)
        {
            // Returns null without a server call when there is no task.
            if (gametask == null) return null;
            var responseGames = await LannoLixImpl.GetWebApiManager().UseGameHint(gametask.Id);
            // Both branches hand back the same object. The caller must inspect it to show either
            // the hint or an error popup.
            if (responseGames is ForumWebApiResponse response)
            {
                //must show popup if error
                return response;
            }

            return responseGames;
        }
        public static bool ShowDialogToPlayGame(Game game)
        {

            if (game == null)
                return false;
            // The key joins the game Id and venue Id with no separator; for example game 12 in
            // venue 3 gives "gamedialogkey123". SetAskedToPlayGame builds the same key.
            var key = $"gamedialogkey{game.Id}{game.VenueId}";
            // An unset key reads as false, so a game never answered before shows the dialog.
            var value = Settings.GetBoolValue(key, defaultValue: false);
            // if value == true - user has already seen dialog and previously selected to PLAY game
            return !value;
        }

        public static void SetAskedToPlayGame(Game game, bool defaultValue = true)
        {
            if (game == null)
                return;

            var key = $"gamedialogkey{game.Id}{game.VenueId}";
            // In test mode with the ResetPlayGameDialogKey setting on, a true value is stored as
            // false so the dialog keeps appearing. An explicit false is stored unchanged.
            if (defaultValue && LannoLixImpl.IsAppInTestMode && Settings.GetBoolValue("ResetPlayGameDialogKey"))
                defaultValue = false;
            Settings.SetBoolValue(key, defaultValue);
        }

        /// <summary>
        /// Creates popup for Games selection and "Reset"(Reset selected game)
        /// </summary>
        /// <param name="games"></param>
        /// <returns></returns>
        public static async Task<Game> OnPopupGameSelect(IList<Game> games)
        {
            // Returns null for a null or empty list, and also while another game popup is already
            // on screen.
            if (games != null && games.Any() && !IsPopupListGameSelectionDisplayed)
            {
                // With a single game a simple Start/Later alert is shown. Choosing Start only
                // returns the game and does not call StartGame, so the caller must start it.
                if (games.Count() == 1)
                {
                    IsPopupListGameSelectionDisplayed = true;
                    // Get user selection
                    var game = games.FirstOrDefault();
                    // The game symbol URL gets list-image size parameters, and the long title is
                    // used as subtitle.
                    var dialog = DialogUtils.CreateAlertDialog(title: TextRes.Dialog_Games_TITLE, message: game.Description, positivButton: TextRes.Label_Action_Start, negativeButton: TextRes.Notification_Action_Later, neuteralButton: "", subtitle: game.LongTitle, icon: EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_GAMES), image: GuideContentHelper.ReplaceUrlParameters(game.Symbol?.Url, Constants.PARAM_LIST_IMAGE_SIZE));
                    var result = await DialogUtils.DisplayAlert(dialog).ConfigureAwait(true);
                    IsPopupListGameSelectionDisplayed = false;
                    if (result == SelectionType.Positive)
                        return games.FirstOrDefault();
                }
                else
                {
                    // With several games a selectable list popup is shown. On Start, StartGame is
                    // called here, unlike the single-game branch.
                    var popupSelection = GetPopupListGameSelection(games);
                    if (popupSelection != null)
                    {
                        IsPopupListGameSelectionDisplayed = true;
                        var gameResult = await ListViewPopupPage.ShowPopupList(popupSelection).ConfigureAwait(true);
                        IsPopupListGameSelectionDisplayed = false;
                        // A result without a selected item Id, for example a dismissed popup,
                        // returns null.
                        if (gameResult?.Item2?.Id != null)
                        {
                            var result = gameResult.Item1;
                            if (result == SelectionType.Positive)
                            {
                                // Start game
                                var game = games.FirstOrDefault(x => x.Id == gameResult.Item2?.Id);
                                // If the selected Id is not found in the list, game is null and
                                // StartGame returns null, so null is returned. Any result that is
                                // not a Game also yields null.
                                var startGameResult = await StartGame(game).ConfigureAwait(true);
                                if (startGameResult is Game gameActive)
                                    return gameActive;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// creates Popup Selection List of games
        /// also contains action button "RESET"
        /// </summary>
        /// <param name="games"></param>
        /// <returns></returns>
        public static PopupListViewModel GetPopupListGameSelection(IList<Game> games)
        {
            // A null list gives no view model. An empty list gives a popup with no items.
            if (games != null)
            {
                ICollection<Item> items = new Collection<Item>();
                foreach (var game in games)
                {
                    Item item = new Item();
                    // The game already active is pre-selected and its title gets the localized
                    // "selected" suffix.
                    if (game.IsActive)
                    {
                        item.Title = $"{game.ShortTitle} ({TextRes.Label_Selected})";
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.Title = game.ShortTitle;
                    }
                    item.Id = game.Id;
                    // The icon URL is sized for list items. The null-conditional leaves Image null
                    // when no symbol result comes back.
                    var imageUrl = GuideContentHelper.SetSymbolParameters(game.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
                    item.Image = imageUrl;
                    items.Add(item);
                }

                // The button labels match the single-game alert, so both paths offer the same
                // choices.
                PopupListViewModel popupListViewModel = new PopupListViewModel
                {
                    Title = TextRes.Dialog_Games_TITLE ?? "",
                    LabelNegativeButton = TextRes.Notification_Action_Later,
                    LabelPositiveButton = TextRes.Label_Action_Start,
                };
                popupListViewModel.ListItems = new ObservableCollection<Item>(items);
                return popupListViewModel;
            }
            else
                return null;
        }

        /// <summary>
        /// Load sample data from embedded json file
        /// </summary>
        public static IList<Game> LoadGameTestData()
        {
            // Loads two embedded JSON files. The first provides the game list, and the second
            // provides sample content whose first game task HTML is copied onto every task of
            // every game.
            var filename = "GameList.json";
            var jsonContent = LannoLixImpl.GetEmbeddedJsonAppSetup(filename);
            var exhibitionData =
                AppConfigHelper.DeserializeConfigJsonData<IList<Game>>(jsonContent);

            filename = "GameContent.json";
            jsonContent = LannoLixImpl.GetEmbeddedJsonAppSetup(filename);
            var contentData =
                AppConfigHelper.DeserializeConfigJsonData<Forum.Models.Guide.ExhibitionItem>(jsonContent);

            // If the game file does not deserialize to a list, null is returned. A failed content
            // file only leaves the task HTML unchanged.
            if (exhibitionData is IList<Game> games)
            {
                if (contentData is Forum.Models.Guide.ExhibitionItem contentItem)
                {
                    // Only the first content entry and its first game task are used as the HTML
                    // source.
                    var gameContent = contentItem.Contents.FirstOrDefault();
                    var gameTask = gameContent?.GameTasks.FirstOrDefault();
                    if (gameTask != null)
                    {
                        foreach (var game in games)
                        {
                            foreach (var gt in game.GameTasks)
                                gt.Html = gameTask.Html;
                        }
                    }
                }

                return games;
            }
            else
                return null;
        }

        #region Gameplay Dialogs
        /// <summary>
        /// The three buttons map to the returned SelectionType: positive means later, negative
        /// means pause and neutral means complete.
        /// </summary>
        internal static async Task<SelectionType> DisplayGameTaskCancelAlert()
        {
            var cancelDialog = DialogUtils.CreateAlertDialog(
                title: TextRes.game_task_warning_dialog_title,
                message: TextRes.game_task_warning_dialog_message,
                positivButton: TextRes.Label_Action_Item_Later,
                negativeButton: TextRes.Label_Action_Item_Pause,
                neuteralButton: TextRes.Label_Action_Item_Complete,
                icon: EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_HINT));
            var cancelResult = await DialogUtils.DisplayAlert(cancelDialog);
            return cancelResult;
        }

        /// <summary>
        /// With ResultIsTheBest true and a Result of 80, the message reads: the best-score line,
        /// then "&lt;Label_Game_Result&gt;: 80%", a blank line, the description, a blank line and
        /// the help text.
        /// </summary>
        internal static async Task<SelectionType> DisplayGameCompleted(Game game)
        {
            var title = TextRes.game_completed_dialog_title;
            Xamarin.Forms.ImageSource icon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_TASK_DONE);
            var subtitle = game.LongTitle;
            var bestResult = game.ResultIsTheBest ? $"{TextRes.game_completed_dialog_is_best_score}\n" : string.Empty;
            var result = $"{TextRes.Label_Game_Result}: {game.Result}%";
            var message = $"{bestResult}{result}\n\n{game.Description}\n\n{TextRes.game_completed_dialog_help_text}";
            var doneButton = TextRes.Label_Action_Item_Done;
            var image = GuideContentHelper.ReplaceUrlParameters(game.Symbol?.Url, Constants.PARAM_LIST_IMAGE_SIZE);
            var completedDialog = DialogUtils.CreateAlertDialog(title, message, doneButton, subtitle: subtitle, icon: icon, image: image);
            var completedResult = await DialogUtils.DisplayAlert(completedDialog);
            return completedResult;
        }

        /// <summary>
        /// A single-button error dialog that uses the game's short title as subtitle.
        /// </summary>
        internal static async Task<SelectionType> DisplayGameErrorMessage(Game game)
        {
            var title = TextRes.Dialog_Error_TITLE;
            var subtitle = game.ShortTitle;
            var message = TextRes.gameplay_error_message;
            var doneButton = TextRes.Label_OK;
            var gameplayErrorDialog = DialogUtils.CreateAlertDialog(title, message, doneButton, subtitle: subtitle);

            var completedResult = await DialogUtils.DisplayAlert(gameplayErrorDialog);
            return completedResult;
        }
        #endregion

        /// <summary>
        /// Creates Game Details page extract data from Game
        /// </summary>
        /// <param name="game">The Game</param>
        /// <param name="parentConfig">optional, to be replace standard Games message, if game is missing (results)</param>
        /// <returns></returns>
        public static Forum.Models.AppConfig.PageConfig GetGameDetailsPageInfo(Game game, Forum.Models.AppConfig.PageConfig parentConfig = null)
        {
            //Game detail page info
            var pageConfig = new Forum.Models.AppConfig.PageConfig()
            {
                PageTitle = game?.ShortTitle ?? game?.LongTitle ?? string.Empty, //requires other Games page
                PageIcon = "",//not supported yet
                PageInfoTitle = game?.LongTitle,
                PageInfoDescription = game?.Description,
                PageInfoHeroImage = game?.Symbol?.Url,
                PageLoadingMessage = parentConfig?.PageLoadingMessage ?? TextRes.Page_Loading_Games, //Candidate to be optional localized
                PageErrorTitle = parentConfig?.PageErrorTitle ?? TextRes.Dialog_Error_TITLE,//Candidate to be optional localized
                PageErrorMessage = parentConfig?.PageErrorMessage ?? TextRes.Page_Error_Games//Candidate to be optional localized
            };
            // The title falls back from ShortTitle to LongTitle to an empty string. The loading
            // and error texts come from parentConfig when given, otherwise from the default games
            // strings. A null game yields an empty title and null info fields.
            return pageConfig;
        }
        /// <summary>
        /// Checks if the displayed content holds game tasks of the active game
        /// or of games the user has not been asked to play yet
        /// </summary>
        /// <param name="DisplayedContent"></param>
        /// <returns></returns>
        public static bool CheckIfDisplayHasActiveGameTask(LannoLix.Models.GuideDisplayContent DisplayedContent)
        {
            // Only venue configurations that define a games page can show game tasks. Any other
            // configuration returns false.
            if(LannoLixImpl.CurrentAppConfig is VenueConfiguration venue && venue?.VenueLocalization?.GamesPage != null)
            {
                //Is Play Game Tasks; for active game or if Not asked to play checkbox
                var playGames = new Dictionary<int, Game>();
                // Only the currently displayed content's game tasks are inspected.
                var content = DisplayedContent.GetContent();
                if(content?.GameTasks != null && content.GameTasks.Any())
                {
                    foreach (var gt in content.GameTasks)
                    {
                        // The dictionary ensures each game Id is looked up once. For example,
                        // tasks of games 4, 4 and 9 lead to two lookups.
                        if (!playGames.ContainsKey(gt.GameId))
                        {
                            //Find Game and check if active or dialog not shown before
                            var game = LannoLixImpl.GamesList?.FirstOrDefault(g => g.Id == gt.GameId);
                            // A game counts if it is the active one or if its play dialog has not
                            // yet been answered. Games missing from the cache are ignored.
                            if(game != null && (game.Id == LannoLixImpl.ActiveGame?.Id || ShowDialogToPlayGame(game)))
                                playGames.Add(game.Id, game);
                        }
                    }
                }
                // True as soon as at least one task belongs to a qualifying game.
                return playGames.Count > 0;
            }
            return false;
        }

        /// <summary>
        /// Request Guide/Display/Id/ExhibitionItem to load the display content
        /// Create ContentTabbedPages with displayId guide
        /// NavigateToPageAsync
        /// </summary>
        /// <returns><see langword="true"/> on success, <see langword="false"/> on error</returns>
        public static async Task<bool> LoadContentPageWithGameTask(Page parentNavPage, int displayId, ICommand pageCallback)
        {
            // Load DisplayId guide
            var requesExhibitionItem = await GuideContentHelper.GetGuideDisplayExhibitionItem(displayId, LannoLixImpl.ContentLanguage?.Id, LannoLixImpl.ContentAudience?.Id); 
            // Success needs both a success flag and an ExhibitionItem payload. The content is
            // wrapped with the current language and audience before navigating to the tabbed page,
            // which receives the callback.
            if (requesExhibitionItem.Success && requesExhibitionItem.Data is Forum.Models.Guide.ExhibitionItem exhibitionItem)
            {
                var guideContent = new LannoLix.Models.GuideDisplayContent(exhibitionItem, LannoLixImpl.ContentLanguage, LannoLixImpl.ContentAudience);
                await LannoLixImpl.NavigateToPageAsync(parentNavPage, new ContentTabbedPage(guideContent, pageCallback), null, true, true, true);
                return true;
            }
            // On failure the debug message is logged first, then a generic games error alert is
            // shown and false is returned.
            LannoLixImpl.ShowDebugMessage(requesExhibitionItem.DebugMessage, debugFlags: Constants.DEBUG_FLAGS.DEBUG_RELEASE);
            await DialogUtils.DisplayAlert(TextRes.Dialog_Error_TITLE, TextRes.Page_Error_Games);
            return false;
        }

        public static async Task<Game> CheckIfActiveGameIsCompleted()
        {
            // The game counts as completed when solved tasks equal the maximum task count, for
            // example 5 of 5. A null ActiveGame skips everything.
            if (LannoLixImpl.ActiveGame != null && LannoLixImpl.ActiveGame.SolvedTasksCount == LannoLixImpl.ActiveGame.GameTasksMaxCount)
            {
                // The completed dialog is awaited before stopping, so the score is shown while the
                // game is still the active one.
                await DisplayGameCompleted(LannoLixImpl.ActiveGame);
                var stopGameResult = await StopGame(LannoLixImpl.ActiveGame);
                // Returns the stopped game, now inactive. An error response from StopGame yields
                // null.
                if (stopGameResult is Game game)
                {
                    return game;
                }
            }

            return null;
        }
    }
}
