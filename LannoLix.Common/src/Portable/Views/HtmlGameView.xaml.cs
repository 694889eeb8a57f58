/*
 * Hosts an HTML game task in a web view and connects it to native code. The page sends JSON status
 * messages through the registered "doOnDevice" callback, and LocalCallback dispatches them by
 * status code to the loading indicator, dialogs, the hint flow or proxied GET/POST calls to the
 * client web API. Results go back to the page as injected doOnWebClient(...) script calls. Game
 * state changes are written to the shared Gameplay object's Action and passed to CallBackDelegate,
 * or the view pops itself from navigation when no delegate is set. The host should call
 * OnViewAppearing, OnViewDisappearing and OnNavigateBack so that playback stops and pending
 * requests are cancelled.
 */
using LannoLix.Common;
using LannoLix.Common.Data;
using LannoLix.Common.Data.Queries;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using Forum.Models;
using Forum.Models.GameApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Popups.Models;
using Popups.ViewModels;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LannoLix.Util.Helpers;
using System.Threading;
using System.Threading.Tasks;
using LannoLix.Common.Resources;

namespace LannoLix.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HtmlGameView : Grid, IVpContentViewHelper
    {
        /// <summary>
        /// Shared game state. This view changes Action, Skipped, HintIsUsed and HintText on it, and
        /// UpdateGameStatus hands the whole object to CallBackDelegate.
        /// </summary>
        public GameData Gameplay { get; private set; } = null;
        /// <summary>
        /// Non-null once the hint text is known, either restored from the task or unlocked by the
        /// server, so the hint flow skips the prompt and the server call.
        /// </summary>
        private GameTaskHint UsedGameHint { get; set; } = null;

        /// <summary>
        /// While non-null, a GET is in flight and further GET messages from the page are dropped,
        /// not queued. Cancelled in OnViewDisappearing and cleared after the response is handled.
        /// </summary>
        private CancellationTokenSource RunningGetRequest { get; set; } = null;
        /// <summary>
        /// Same one-at-a-time guard as RunningGetRequest, for POST messages.
        /// </summary>
        private CancellationTokenSource RunningPostRequest { get; set; } = null;
        public string HtmlGame { get; private set; }

        public delegate void GameplayPageCallBack(object action);
        /// <summary>
        /// Receives Gameplay after its Action is set. When null, UpdateGameStatus pops the
        /// navigation page instead.
        /// </summary>
        public GameplayPageCallBack CallBackDelegate { get; set; } = null;

        /// <summary>
        /// Set for status codes 1001 to 1005 and 2001 while one is handled, so an overlapping
        /// status message is ignored. An example is a back press sending 1001 while the page's own
        /// 1002 is still awaited.
        /// </summary>
        public bool IsGameStatusCallbackBusy { get; private set; } = false;

        public HtmlGameView(GameplayPageCallBack callback, GameData gameplay, ImageSource backgroundImage, Color? backgroundFilterColor)
        {
            InitializeComponent();

            CallBackDelegate = callback;

            Gameplay = gameplay;

            NavigationPage.SetHasNavigationBar(this, false);

            // With no task, null is passed on. SetGameTaskWebContent replaces a null or blank
            // result with an empty string.
            HtmlGame = HtmlHelper.PrepareForView(Gameplay.Task?.Html);

            SetGameTaskWebContent(HtmlGame);

            #region Set background
            if (backgroundImage != null)
            {
                PageBackgroundImage.IsVisible = true;
                PageBackgroundImage.Source = backgroundImage;

                // The default filter is white at 80% of its alpha. The filter, default or given,
                // is only shown when a background image exists.
                var bgFilterColor = Color.White.MultiplyAlpha(0.8);
                if (backgroundFilterColor != null)
                    bgFilterColor = (Color)backgroundFilterColor;

                PageBackgroundFilterColor.IsVisible = true;
                PageBackgroundFilterColor.Color = bgFilterColor;
            }
            #endregion

            #region Remote Callbacks
            // Page scripts call "doOnDevice" with a JSON string that LocalCallback parses into a
            // WebPageCallback.
            Browser.AddLocalCallback("doOnDevice", LocalCallback);
            Browser.DisableZoom = true;
            #endregion
        }

        #region Task Hint
        private async Task ShowTaskHint()
        {
            // A hint already marked used is rebuilt from the stored text. The code below then
            // skips both the confirmation prompt and the server call.
            if (Gameplay.Task.HintIsUsed)
                UsedGameHint = new GameTaskHint() { HintText = Gameplay.Task.HintText };

            var title = TextRes.game_task_hint_title;
            var message = TextHelper.FormatText(TextRes.game_task_hint_warning ,Gameplay?.Task?.HintPenaltyPoint , "" , true);
            var icon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_HINT);
            var dialogModel = DialogUtils.CreateAlertDialog(title, message, TextRes.Label_Action_Use, TextRes.Notification_Action_Later);
            dialogModel.Icon = icon;
            SelectionType dialogResult = SelectionType.Confirm;
            // dialogResult starts as Confirm, so an already-used hint goes straight to display.
            // Only a hint not yet used asks the user to accept the penalty.
            if (UsedGameHint == null || !Gameplay.Task.HintIsUsed)
                dialogResult = await DialogUtils.DisplayAlert(dialogModel);
            
            if (dialogResult == SelectionType.Confirm)
            {
                title = TextRes.Dialog_Alert_TITLE;
                message = TextRes.game_task_hint_error;
                // True only when the hint must still be fetched. It decides the loading indicator
                // and whether the page is told HintIsUsed() afterwards.
                var sendHintUsed = UsedGameHint == null;
                ShowLoadingIndicator(sendHintUsed);
                // A cached hint is a GameTaskHint, not a ForumWebApiResponse, so the response
                // check below is skipped for it.
                object resultHint = (object)UsedGameHint ?? await GameHelper.UseGameTaskHint(Gameplay.Task);
                ShowLoadingIndicator(false);
                if (resultHint is ForumWebApiResponse responseHint)
                {
                    // Success needs both the Success flag and a string payload that is not "false"
                    // in any casing. Otherwise the error title and message stay, or in test mode
                    // the raw response is shown instead.
                    if (responseHint.Success && (responseHint.Data is string data && !data.ToLowerInvariant().Equals("false")))
                    {
                        UsedGameHint = new GameTaskHint() {HintText = Gameplay.Task.HintText};
                    }
                    else if (LannoLixImpl.IsAppInTestMode)
                    {
                        title = "ForumWebApiResponse";
                        message = responseHint.ToString();
                        icon = null;
                    }
                }

                // Reached with either the cached hint or the one just unlocked. If neither exists,
                // the dialog below shows the error text set above.
                if (UsedGameHint is GameTaskHint hint)
                {

                    title = TextRes.game_task_hint_title_success;
                    message = hint.HintText;
                    Gameplay.Task.HintText = hint.HintText;
                    Gameplay.Task.HintIsUsed = true;
                    // Only the first use notifies the page. Re-showing a cached hint sends
                    // nothing.
                    if (sendHintUsed) RemoteCallback("HintIsUsed()");
                }

                // The icon is the hint icon, or null after a failed response in test mode.
                dialogModel = DialogUtils.CreateAlertDialog(title, message);
                dialogModel.Icon = icon;
                await DialogUtils.DisplayAlert(dialogModel);
            }
        }
        #endregion

        #region Native Dialog
        private async Task ShowNativeDialog(Object jsonData)
        {
            // Non-string payloads are ignored. Both title and message must be non-blank and are
            // URL-decoded before display. Parse failures are only logged.
            if (jsonData is string jsonDialogString)
            {
                try
                {
                    var dialog = JsonConvert.DeserializeObject<NativeDialog>(jsonDialogString);
                    if (dialog != null && !string.IsNullOrWhiteSpace(dialog.Title) && !string.IsNullOrWhiteSpace(dialog.Message))
                    {
                        var dialogTitle = WebUtility.UrlDecode(dialog.Title);
                        var dialogMessage = WebUtility.UrlDecode(dialog.Message);
                        await DialogUtils.DisplayAlert(dialogTitle, dialogMessage);
                    }
                } catch (Exception e)
                {
                    LannoLixImpl.ShowDebugMessage("WebPageShowDialog: " + e.Message, Constants.DEBUG_FLAGS.ERROR);
                }

            }
        }
        #endregion

        #region Javascript Callbacks
        private void RemoteCallback(string action)
        {
            // Runs on the main thread and is fire-and-forget, so callers do not wait for the
            // script to execute.
            Device.BeginInvokeOnMainThread(async () => await Browser.InjectJavascriptAsync(action));
        }

        /// <summary>
        /// Handles one message from the page or from OnNavigateBack. A non-string argument,
        /// unparseable JSON or StatusCode 0 leaves statusCode at 0, which matches no case, so only
        /// "LocalCallback: {args}" is logged.
        /// </summary>
        private async void LocalCallback(Object args)
        {
            // The spinner is hidden for every message; case 100 may turn it back on.
            ShowLoadingIndicator(false);

            WebPageCallback callbackArgs = null;
            #region Deserialize
            if (args is string callbackString)
            {
                try
                {
                    callbackArgs = JsonConvert.DeserializeObject<WebPageCallback>(callbackString);
                    // Deserialising the JSON text null yields null, and the resulting exception is
                    // swallowed, so it is handled like StatusCode 0.
                    if (callbackArgs.StatusCode == 0) callbackArgs = null;
                }
                catch { }
            }

            var statusCode = 0;
            Object jsonData = null;
            var debugMessage = $"LocalCallback: {args}";
            if (callbackArgs is WebPageCallback callbackData)
            {
                statusCode = callbackData.StatusCode;
                jsonData = callbackData.Data;
                if (!string.IsNullOrWhiteSpace(callbackData.DebugMessage))
                    debugMessage = callbackData.DebugMessage;
            }
            #endregion

            // && binds tighter than ||, so this matches 1001 to 1005 or exactly 2001. For example
            // 1004 (hint) is guarded, while 3001 (GET) is not.
            if (statusCode >= 1001 && statusCode <= 1005 || statusCode == 2001)
            {
                if (IsGameStatusCallbackBusy)
                    return;
                IsGameStatusCallbackBusy = true;
            }

            // JSON objects and arrays are turned back into text, because the handlers below only
            // accept strings, which they deserialize into typed models.
            if (jsonData is JObject dataObject)
                jsonData = dataObject.ToString();
            else if (jsonData is JArray dataArray)
                jsonData = dataArray.ToString();

            #region status Cases
            switch (statusCode)
            {
                case 100:
                    ShowLoadingIndicator(true);
                    break;
                case 200:
                    ShowLoadingIndicator(false);
                    break;
                case 300:
                    Browser.Refresh();
                    break;
                case 400:
                    // A web content error shows the status dialog, then ends the task as
                    // unplayable.
                    await LannoLixImpl.DisplayStatusDialogAsync(new ForumWebApiResponse() { AppStatus = LannoLixStatus.WebContentError, DebugMessage = debugMessage });
                    UpdateGameStatus(GameActionType.GameUnplayable);
                    break;
                case 500:
                    // Retry reloads the page. Any other answer marks the task skipped and
                    // cancelled.
                    var result = await LannoLixImpl.DisplayStatusDialogAsync(new ForumWebApiResponse() { AppStatus = LannoLixStatus.NoConnection, DebugMessage = debugMessage });
                    if (result.Retry)
                    {
                        Browser.Refresh();
                    }
                    else
                    {
                        Gameplay.Skipped = true;
                        UpdateGameStatus(GameActionType.GameTaskPageCanceled);
                    }
                    break;
                case 1001:
                    // A task that was already skipped is cancelled with no prompt. Otherwise
                    // Confirm (Later) cancels the task, Pause (the negative button) stops the
                    // game, and any other answer leaves the task open.
                    var cancelResult = Gameplay.Skipped ? SelectionType.Confirm : SelectionType.Skip;
                    if (!Gameplay.Skipped)
                        cancelResult = await GameHelper.DisplayGameTaskCancelAlert();

                    if (cancelResult == SelectionType.Confirm)
                    {
                        Gameplay.Skipped = true;
                        UpdateGameStatus(GameActionType.GameTaskPageCanceled);
                    }
                    else if (cancelResult == SelectionType.Negative)
                    {
                        UpdateGameStatus(GameActionType.GameStop);
                    }
                    break;
                case 1002:
                    UpdateGameStatus(GameActionType.GameTaskPageSolved);
                    break;
                case 1003:
                    UpdateGameStatus(GameActionType.GameTaskPageCompleted);
                    break;
                case 1005:
                    UpdateGameStatus(GameActionType.GameCompleted);
                    break;
                case 1004:
                    await ShowTaskHint();
                    break;
                case 2001:
                    await ShowNativeDialog(jsonData);
                    break;
                case 3001:
                    // 3001 proxies a GET and 3002 a POST. Exceptions only replace the debug
                    // message that is logged at the end.
                    if (jsonData is string jsonApiGetRequestString)
                    {
                        try
                        {
                            var request = JsonConvert.DeserializeObject<NativeApiRequest>(jsonApiGetRequestString);
                            if (request != null)
                            {
                                await DoGetRequestAsync(request);
                            }
                        }
                        catch (Exception e)
                        {
                            debugMessage = "WebPageApiGetRequest: " + e.Message;
                        }

                    }
                    break;
                case 3002:
                    if (jsonData is string jsonApiPostRequestString)
                    {
                        try
                        {
                            var request = JsonConvert.DeserializeObject<NativeApiRequest>(jsonApiPostRequestString);
                            if (request != null)
                            {
                                await DoPostRequestAsync(request);
                            }
                        }
                        catch (Exception e)
                        {
                            debugMessage = "WebPageApiPostRequest: " + e.Message;
                        }

                    }
                    break;
            }
            #endregion

            LannoLixImpl.ShowDebugMessage(debugMessage, Constants.DEBUG_FLAGS.TRACE_VPCARD);

            // Cleared on every path, including codes that never set it. The early return above
            // only happens for the guarded status codes.
            if (IsGameStatusCallbackBusy)
                IsGameStatusCallbackBusy = false;
        }

        private void UpdateGameStatus(GameActionType action)
        {
            // Action is set before the callback so the receiver reads the outcome from Gameplay
            // itself.
            Gameplay.Action = action;
            if (CallBackDelegate != null)
                CallBackDelegate(Gameplay);
            else
                Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync());
        }
        #endregion

        #region Webapi
        private void UpdateGameResult(Object responseData)
        {
            // Non-string data and "false" cause no status change. A parsed result that
            // SetTaskResult accepts restarts the task with GameTaskInit. A rejected or unparseable
            // result marks the game unplayable.
            if (responseData is string stringData && !stringData.ToLowerInvariant().Equals("false"))
            {
                try
                {
                    var taskResult = JsonConvert.DeserializeObject<GameTaskResult>(stringData);
                    if (taskResult != null)
                    {
                        if (Gameplay.SetTaskResult(taskResult))
                            UpdateGameStatus(GameActionType.GameTaskInit);
                        else
                            UpdateGameStatus(GameActionType.GameUnplayable);
                    }
                }
                catch (Exception e)
                {
                    LannoLixImpl.ShowDebugMessage(e.Message, Constants.DEBUG_FLAGS.ERROR);
                    UpdateGameStatus(GameActionType.GameUnplayable);
                }
            }
        }

        /// <summary>
        /// Accepts only relative paths. The query and fragment are cut off and the path is
        /// URL-decoded twice, so doubly encoded dots are caught. Any colon, leading slash or
        /// backslash, or "." / ".." segment is rejected. Examples: "Games/5?x=1" gives true, while
        /// "%2e%2e/x" decodes to "../x" and gives false.
        /// </summary>
        private static bool IsClientApiPath(string apiRequest)
        {
            if (string.IsNullOrEmpty(apiRequest))
                return false;
            var path = apiRequest.Split('?', '#')[0];
            var decodedPath = WebUtility.UrlDecode(WebUtility.UrlDecode(path)) ?? string.Empty;
            if (decodedPath.Contains(":") || decodedPath.StartsWith("/") || decodedPath.StartsWith("\\"))
                return false;
            foreach (var segment in decodedPath.Split('/', '\\'))
            {
                if (segment.Trim() == "." || segment.Trim() == "..")
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the JavaScript literal passed to doOnWebClient. Null becomes false and JSON
        /// tokens are written compactly. A string that parses as JSON is re-emitted compactly,
        /// otherwise it is quoted; for example abc becomes "abc" and {"a": 1} becomes {"a":1}.
        /// </summary>
        private static string ToScriptValue(object data)
        {
            if (data == null)
                return "false";
            if (data is JToken token)
                return token.ToString(Newtonsoft.Json.Formatting.None);
            if (data is string text)
            {
                try
                {
                    return JToken.Parse(text).ToString(Newtonsoft.Json.Formatting.None);
                }
                catch (JsonReaderException)
                {
                    return JsonConvert.SerializeObject(text);
                }
            }
            return JsonConvert.SerializeObject(data);
        }

        private async Task DoPostRequestAsync(NativeApiRequest request)
        {
            // The path is checked before the prefix is added. For example "Games/1" passes and is
            // sent as "api/Client/Games/1".
            if (RunningPostRequest != null || !IsClientApiPath(request.ApiRequest)) return;
            ShowLoadingIndicator(true);
            RunningPostRequest = new CancellationTokenSource();

            if (!request.ApiRequest.StartsWith("api/Client/"))
                request.ApiRequest = "api/Client/" + request.ApiRequest;
            var apiWebRequest = new ForumWebApiRequest(request.ApiRequest, RequestMethod.POST)
                .SetPostData(request.PostData);

            // The raw response goes through the status dialog, and its returned response is used
            // below. The token lets OnViewDisappearing cancel the call.
            var response = await LannoLixImpl.DisplayStatusDialogAsync(await LannoLixImpl.CallWebApiRequest<Object>(apiWebRequest.ToHttpRequest(), RunningPostRequest.Token, false));

            // Action 5001 feeds the data into the game result; other actions only hide the
            // spinner. In both cases the page then receives doOnWebClient with the action and the
            // converted data.
            switch (request.ResultAction)
            {
                case 5001:
                    UpdateGameResult(response.Data);
                    break;
                default:
                    ShowLoadingIndicator(false);
                    break;
            }

            RemoteCallback($"doOnWebClient({request.ResultAction},{ToScriptValue(response.Data)})");
            RunningPostRequest = null;
        }

        private async Task DoGetRequestAsync(NativeApiRequest request)
        {
            if (RunningGetRequest != null || !IsClientApiPath(request.ApiRequest)) return;
            ShowLoadingIndicator(true);
            RunningGetRequest = new CancellationTokenSource();

            if (!request.ApiRequest.StartsWith("api/Client/"))
                request.ApiRequest = "api/Client/" + request.ApiRequest;
            var apiWebRequest = new ForumWebApiRequest(request.ApiRequest);
            // Keys already in the request's QueryParams are kept, and the page's value for those
            // keys is ignored.
            if (request.QueryParams is Dictionary<string, object> queryParams)
            {
                foreach (var param in queryParams)
                    if (!apiWebRequest.QueryParams.ContainsKey(param.Key))
                        apiWebRequest.AddParam(param.Key, param.Value);
            }
            var response = await LannoLixImpl.DisplayStatusDialogAsync(await LannoLixImpl.CallWebApiRequest<Object>(apiWebRequest.ToHttpRequest(), RunningGetRequest.Token, false));

            switch (request.ResultAction)
            {
                // GET uses 5000 for a game result, where POST uses 5001.
                case 5000:
                    UpdateGameResult(response.Data);
                    break;
                default:
                    ShowLoadingIndicator(false);
                    break;
            }

            RemoteCallback($"doOnWebClient({request.ResultAction},{ToScriptValue(response.Data)})");
            RunningGetRequest = null;
        }
        #endregion

        #region EmbeddedResource
        /// <summary>
        /// Blank HTML becomes empty. The content type and base URL are set before Source on the
        /// main thread, so the string is loaded as page data against the configured base URL.
        /// </summary>
        private void SetGameTaskWebContent(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
                html = string.Empty;

            Device.BeginInvokeOnMainThread(() =>
            {
                Browser.ContentType = Xam.Plugin.WebView.Abstractions.Enumerations.WebViewContentType.StringData;
                Browser.BaseUrl = LannoLixImpl.RootConfiguration?.BaseUrl;
                Browser.Source = html;
            });
        }
        #endregion

        #region BROWSER
        /// <summary>
        /// With a base URL configured, off-host URLs, and on iOS any URL starting with "http", are
        /// marked for the device. If the system browser opens the URL, the in-view navigation is
        /// cancelled. Without a base URL only navigations already marked are handed off.
        /// </summary>
        private void OnNavigationStarted(Object sender, DecisionHandlerDelegate e)
        {
            string baseUrl = LannoLixImpl.RootConfiguration?.BaseUrl;
            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                if (!e.OffloadOntoDevice)
                    e.OffloadOntoDevice = !LannoLixImpl.IsOnBaseUrlHost(e.Uri, baseUrl) || (Device.RuntimePlatform.Equals("iOS") && e.Uri.StartsWith("http"));
            }

            if (e.OffloadOntoDevice)
            {
                if (LannoLixImpl.OpenUrlInBrowser(e.Uri))
                {
                    e.OffloadOntoDevice = false;
                    e.Cancel = true;
                }

            }
        }
        private void OnNavigationCompleted(Object sender, string e)
        {
        }
        private void OnContentLoaded (object sender, EventArgs e)
        {
            // Tells the page through action 4000, with an empty string, that its content has
            // loaded.
            RemoteCallback("doOnWebClient(4000,\"\")");
        }
        private void OnNavigationError (Object sender, int e)
        {

        }
        private void BackClicked(Object sender, EventArgs e)
        {
            Browser.GoBack();
        }
        #endregion

        #region WORKER - TASK
        /// <summary>
        /// Marshalled to the main thread because it is called from async continuations.
        /// </summary>
        private void ShowLoadingIndicator(bool isBusy)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = isBusy;
                activityIndicator.IsRunning = isBusy;
            });
        }
        #endregion

        #region POPUP / BROWSER LifeCycle
        /// <summary>
        /// Stops playback, unsubscribes from background changes and cancels any in-flight API
        /// calls.
        /// </summary>
        public void OnViewDisappearing()
        {
            RemoteCallback("stopPlayback()");
            LannoLixImpl.AppIsInBackgroundChanged -= IOSLifeCycleEventChanged;
            RunningGetRequest?.Cancel();
            RunningPostRequest?.Cancel();
        }
        public void OnViewAppearing()
        {
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // Removing before adding keeps repeated appearances from subscribing the handler
                // twice.
                LannoLixImpl.AppIsInBackgroundChanged -= IOSLifeCycleEventChanged;
                LannoLixImpl.AppIsInBackgroundChanged += IOSLifeCycleEventChanged;
            }
        }
        private void IOSLifeCycleEventChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the move to background matters; returning to the foreground does nothing here.
            if (LannoLixImpl.AppIsInBackground)
            {
                Device.BeginInvokeOnMainThread(() => RemoteCallback("stopPlayback()"));
            }

        }
        /// <summary>
        /// Returns true, allowing navigation, only when the user completed the game. Otherwise it
        /// sends 1001 (cancel prompt) for an unsolved task or 1003 (completed) for a solved one
        /// through LocalCallback and returns false.
        /// </summary>
        public bool OnNavigateBack()
        {
            if (Gameplay.CompletedByUser)
                return true;

            if (!Gameplay.Task.IsSolved)
                LocalCallback(JsonConvert.SerializeObject(new WebPageCallback
                { StatusCode = 1001, DebugMessage = "OnNavigateBack" }));
            else
                LocalCallback(JsonConvert.SerializeObject(new WebPageCallback
                { StatusCode = 1003, DebugMessage = "OnNavigateBack" }));

            return false;
        }
        #endregion
    }
}
