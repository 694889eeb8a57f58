/*
 * Hosts a web view that plays 360-degree video from an HTML string and connects it to the native
 * page. Init creates a Video360ViewModel with two commands: ButtonsCallback for the native buttons
 * and RemoteCallback for sending JavaScript to the page. It can then load the HTML and register
 * LocalCallback under the name "doOnDevice". The page reports numeric status codes through that
 * callback, and those codes drive the loading indicator, dialogs, reloads and the play/pause
 * state. Native requests go the other way as JavaScript calls such as startPlayback().
 * OnViewAppearing subscribes to headset and iOS background events, and OnViewDisappearing removes
 * those subscriptions.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using LannoLix.Common;
using LannoLix.Common.Controls;
using LannoLix.Common.Data;
using LannoLix.Common.Helpers;
using LannoLix.Common.Pages;
using LannoLix.Common.Resources;
using LannoLix.Models;
using LannoLix.Portable.Controls;
using LannoLix.Portable.ViewModels;
using LannoLix.Util.Helpers;
using FFImageLoading.Forms;
using Forum.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xam.Plugin.WebView.Abstractions.Enumerations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoLix.Portable.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HtmlVideo360View : IVpContentViewHelper
    {
        /// <summary>
        /// Holds the last positive size seen by OnSizeAllocated. Both start at 0, so the first real
        /// allocation always differs and is recorded.
        /// </summary>
        double ScreenWidth;
        double ScreenHeight;

        /// <summary>
        /// Null until Init sets BindingContext, which is why most public members check it before
        /// use.
        /// </summary>
        public Video360ViewModel ViewModel => BindingContext as Video360ViewModel;

        /// <summary>
        /// Set only by OnContentLoaded. Until it is true, StartPlayback does nothing.
        /// </summary>
        public bool Video360ContentLoaded { get; private set; }
        /// <summary>
        /// Guards OnNavigateBack, so repeated taps queue only one close-page navigation until that
        /// one finishes.
        /// </summary>
        public bool IsBusyNavigationBack { get; private set; }
        /// <summary>
        /// Set while a fullscreen Html360VideoPage push is in progress, so a second tap cannot push
        /// another page.
        /// </summary>
        public bool IsOpening360VideoPage { get; private set; }

        /// <summary>
        /// Leaves the view without a view model or web content. Init must be called before the view
        /// is used.
        /// </summary>
        public HtmlVideo360View()
        {
            InitializeComponent();
        }

        public HtmlVideo360View(GuideDisplayContent displayContent, ICommand pageCallback)
        {
            InitializeComponent();
            Init(displayContent, pageCallback);
        }

        /// <summary>
        /// When Init360VideoWebContent is false, the HTML is not loaded into Browser and
        /// "doOnDevice" is not registered. The same flag is also passed to the view model.
        /// </summary>
        public void Init(GuideDisplayContent displayContent, ICommand pageCallback, bool Init360VideoWebContent = true)
        {
            if (Device.RuntimePlatform == Device.Android && displayContent.IsDisplayedInCarousel)
                PanningMap.IsVisible = true;

            FabNavClosePageIcon.Source = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NAV_BACK);
            FabPlaybackButtonIcon.Source = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PLAY);
            FabPlaybackButton.BackgroundColor = Color.White.MultiplyAlpha(0.9);

            BrowserActivityIndicator.Color = displayContent.LoadingColor;
            // Native buttons reach this view through ButtonsCallback, and view-model code can push
            // JavaScript through RemoteCallback.
            BindingContext = new Video360ViewModel(Init360VideoWebContent, displayContent, pageCallback, new Command(ButtonsCallback), new Command(RemoteCallback));

            BlockContentView.TextSource = ViewModel.BlockContenText;
            BlockContentView.ImageSource = ViewModel.BlockContentImage;

            if (Init360VideoWebContent)
                Set360VideoWebContent();
        }

        /// <summary>
        /// Expects a JSON string with Title and Message, both URL-decoded before display.
        /// Non-string data, a null result, or a blank title or message show nothing. Parse errors
        /// are only logged.
        /// </summary>
        async Task ShowNativeDialog(Object jsonData)
        {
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

                }
                catch (Exception e)
                {
                    LannoLixImpl.ShowDebugMessage("WebPageShowDialog: " + e.Message, Constants.DEBUG_FLAGS.DEBUG_CALLBACTION);
                }
            }
        }

        /// <summary>
        /// Runs the given string as JavaScript on the main thread and discards the result. Any
        /// non-string action is ignored.
        /// </summary>
        void RemoteCallback(object action)
        {
            if (action is string jsCommand)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var response = await Browser.InjectJavascriptAsync(jsCommand);
                });
        }

        /// <summary>
        /// Called by the page through doOnDevice. Suppose the page sends {"StatusCode":6003}: the
        /// JSON parses, statusCode becomes 6003, and the playing branch runs. A plain string such
        /// as "hello", or JSON with StatusCode 0, keeps statusCode at 0; no case matches and
        /// "LocalCallback: hello" is only logged. A literal JSON null makes the StatusCode access
        /// throw, and the catch absorbs that.
        /// </summary>
        async void LocalCallback(object args)
        {
            // try to get callback data
            WebPageCallback callbackArgs = null;
            if (args is string callbackString)
            {
                try
                {
                    callbackArgs = JsonConvert.DeserializeObject<WebPageCallback>(callbackString);

                    // maybe the call back originates from error handling or stuff by calling doOndevice without a status code
                    if (callbackArgs.StatusCode == 0)
                        callbackArgs = null;
                }
                catch (Exception)
                {
                    // ok, no callback object. we simply use the raw string data
                }
            }

            var statusCode = 0;
            object jsonData = null;
            var debugMessage = $"LocalCallback: {args}";

            if (callbackArgs is WebPageCallback webPageCallback)
            {
                statusCode = webPageCallback.StatusCode;
                jsonData = webPageCallback.Data;
                if (!string.IsNullOrWhiteSpace(webPageCallback.DebugMessage))
                    debugMessage = webPageCallback.DebugMessage;
            }

            // check for busy status and setting busy status
            if (ViewModel.IsCallbackBusy)
                return;

            ViewModel.IsCallbackBusy = true;

            // Turns JSON objects and arrays back into text, so ShowNativeDialog receives a string
            // it can deserialize.
            if (jsonData is JObject dataObject)
                jsonData = dataObject.ToString();
            else if (jsonData is JArray dataArray)
                jsonData = dataArray.ToString();

            switch (statusCode)
            {
                // loading indicator show / hide
                case 100:
                    ShowLoadingIndicator(true);
                    break;
                case 200:
                    ShowLoadingIndicator(false);
                    ViewModel.UpdateEarphoneBlock();
                    break;

                // reload web content
                case 300:
                    Browser.Refresh();
                    break;
                // something gone wrong when loading web ressource, show error dialog
                case 400:
                    await LannoLixImpl.DisplayStatusDialogAsync(new ForumWebApiResponse {AppStatus = LannoLixStatus.WebContentError, DebugMessage = debugMessage});
                    ToggleNavigation();
                    break;
                // Reloads only if the user chose retry in the connection dialog. The buttons are
                // shown either way.
                case 500:
                    var result = await LannoLixImpl.DisplayStatusDialogAsync(new ForumWebApiResponse {AppStatus = LannoLixStatus.NoConnection, DebugMessage = debugMessage});
                    if (result.Retry)
                    {
                        Browser.Refresh();
                    }
                    ToggleNavigation();
                    break;

                // show native dialog as configured
                case 2001:
                    await ShowNativeDialog(jsonData);
                    break;

                // video playblack states
                case 6003:
                {
                    if (ViewModel.IsBlockContentViewVisible)
                    {
                        ViewModel.UpdateEarphoneBlock();
                    }
                    else
                    {
                        ViewModel.SetPlayingState(true);

                        if (FabPlaybackButton.IsVisible)
                            FabPlaybackButtonIcon.Source = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PAUSE);

                        ShowLoadingIndicator(false);
                        ToggleNavigation(false);
                    }
                    break;
                }
                // Stopped states: clear the play state, show the play icon and show the floating
                // buttons again.
                case 6001:
                case 6004:
                case 6005:
                {
                    ViewModel.SetPlayingState(false);

                    if (FabPlaybackButton.IsVisible)
                        FabPlaybackButtonIcon.Source = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PLAY);

                    ShowLoadingIndicator(false);
                    ToggleNavigation();
                    break;
                }
            }

            // Runs for every callback that was not dropped as busy, including codes with no case.
            LannoLixImpl.ShowDebugMessage(debugMessage, Constants.DEBUG_FLAGS.DEBUG_WEBVIEW);
            ViewModel.IsCallbackBusy = false;
        }

        /// <summary>
        /// Loads the HTML as string data on the main thread. BaseUrl comes from the root
        /// configuration, so relative resources in the HTML resolve against it.
        /// </summary>
        void Set360VideoWebContent()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Browser.ContentType = WebViewContentType.StringData;
                Browser.BaseUrl = LannoLixImpl.RootConfiguration?.BaseUrl;
                Browser.Source = ViewModel.Video360HtmlContent;
                Browser.AddLocalCallback("doOnDevice", LocalCallback);
            });
        }

        void OnNavigationStarted(object sender, DecisionHandlerDelegate e)
        {
        }

        void OnNavigationCompleted(object sender, string e)
        {
        }

        /// <summary>
        /// On iOS, asks for sensor permission first when Browser requires it. Then it sends the
        /// JavaScript string doOnWebClient(4000,"") to the page. Marking the content loaded here is
        /// what unlocks StartPlayback.
        /// </summary>
        void OnContentLoaded(object sender, EventArgs e)
        {
            if (Browser.CheckiOSSensorPermission)
                RemoteCallback("requestSensorPermission()");

            RemoteCallback(string.Format("doOnWebClient({0},{1})", 4000, "\"\""));

            Video360ContentLoaded = true;

            ShowLoadingIndicator(false);
        }

        void OnNavigationError(object sender, int e)
        {
        }

        void OnFullscreen(object sender, bool isFullscreen)
        {
        }

        void BackClicked(object sender, EventArgs e)
        {
            OnNavigateBack();
        }

        /// <summary>
        /// Dispatches to the main thread because this is also called from the web view callback.
        /// </summary>
        void ShowLoadingIndicator(bool isBusy)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                BrowserActivityIndicator.IsVisible = isBusy;
                BrowserActivityIndicator.IsRunning = isBusy;
            });
        }

        /// <summary>
        /// Acts only when the requested state differs from the current one. Example: if the buttons
        /// are hidden and show is true, the page callback gets "TapActionMediaPause" and the
        /// buttons become visible. A second call with show true then finds them visible and does
        /// nothing. With no view model, the null comparison fails and nothing happens.
        /// </summary>
        public void ToggleNavigation(bool show = true)
        {
            var vm = ViewModel;
            if (vm?.IsFloatingButtonsHidden == show)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel?.PageCallBackDelegate?.Execute(show ? "TapActionMediaPause" : "TapActionMediaPlay");
                    ViewModel.IsFloatingButtonsHidden = !show;
                });
            }
        }

        /// <summary>
        /// Reports false when there is no view model.
        /// </summary>
        public bool IsPlaying()
        {
            return ViewModel?.IsPlaying ?? false;
        }

        /// <summary>
        /// The inner if/else runs only when Open360VideoFullscreen returns false. Otherwise the
        /// fullscreen page handles playback.
        /// </summary>
        public void TogglePlayback()
        {
            if (!Open360VideoFullscreen())
            if (IsPlaying())
                StopPlayback();
            else
                StartPlayback();
        }

        /// <summary>
        /// Returns false only when a view model exists and fullscreen playback is off. In every
        /// other case it returns true, even while a fullscreen page is already being opened. That
        /// page gets the same display content and page callback, and the guard flag is cleared
        /// after navigation completes.
        /// </summary>
        bool Open360VideoFullscreen()
        {
            if (ViewModel != null && ViewModel.TooglePlaybackInFullscreen == false)
                return false;


            if (!IsOpening360VideoPage)
            {
                ViewModel?.PageCallBackDelegate?.Execute("TapActionMediaFullscreen");
                IsOpening360VideoPage = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await LannoLixImpl.NavigateToPageAsync(new Html360VideoPage(ViewModel.DisplayContent, ViewModel.PageCallBackDelegate, true), TextRes.Label_Action_Item_Back, true, false, false);
                    IsOpening360VideoPage = false;
                });
            }

            return true;
        }

        /// <summary>
        /// Has no effect without a view model.
        /// </summary>
        public void ShowBigPlaybackButton(bool showLargePlaybackButton = true, bool showCoverImage = true)
        {
            if (ViewModel != null)
            {
                ViewModel.ShowCoverImage = showCoverImage;
                ViewModel.ShowBigPlaybackButton = showLargePlaybackButton;
            }
        }

        public void EnableAutoStart(bool enable)
        {
            if (ViewModel != null)
                ViewModel.AutoStart = enable;
        }

        /// <summary>
        /// Only sends pausePlayback() to the page. The native play state changes when the page
        /// reports back through LocalCallback.
        /// </summary>
        public void StopPlayback()
        {
            RemoteCallback("pausePlayback()");
        }

        /// <summary>
        /// Requires a view model, non-fullscreen mode and loaded content. If the block content view
        /// is showing, only the block is refreshed and the video does not start.
        /// </summary>
        public void StartPlayback()
        {
            if (ViewModel != null && !Open360VideoFullscreen() && Video360ContentLoaded)
            {
                if (ViewModel.IsBlockContentViewVisible)
                {
                    ViewModel.UpdateEarphoneBlock();
                }
                else
                {
                    ViewModel.ShowBigPlaybackButton = false;
                    RemoteCallback("startPlayback()");
                }
            }
        }

        /// <summary>
        /// Removes the handlers added in OnViewAppearing and pauses the video in the page.
        /// </summary>
        public void OnViewDisappearing()
        {
            if (ViewModel != null)
            {
                Settings.IsAudioHeadsetConnectedChanged -= ViewModel.Settings_IsAudioHeadsetConnectedChanged;
            }

            RemoteCallback("pausePlayback()");

            LannoLixImpl.AppIsInBackgroundChanged -= IOSLifeCycleEventChanged;
        }

        /// <summary>
        /// Removing each handler before adding it means repeated appearances never register
        /// duplicates. The background handler is registered only on iOS.
        /// </summary>
        public void OnViewAppearing()
        {
            if (ViewModel != null)
            {
                Settings.IsAudioHeadsetConnectedChanged -= ViewModel.Settings_IsAudioHeadsetConnectedChanged;
                Settings.IsAudioHeadsetConnectedChanged += ViewModel.Settings_IsAudioHeadsetConnectedChanged;
            }

            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                LannoLixImpl.AppIsInBackgroundChanged -= IOSLifeCycleEventChanged;
                LannoLixImpl.AppIsInBackgroundChanged += IOSLifeCycleEventChanged;
            }
        }

        /// <summary>
        /// Pauses the video when the app goes to the background. Returning to the foreground does
        /// not resume it.
        /// </summary>
        void IOSLifeCycleEventChanged(object sender, PropertyChangedEventArgs e)
        {
            if (LannoLixImpl.AppIsInBackground)
            {
                Device.BeginInvokeOnMainThread(() => StopPlayback());
            }
        }

        /// <summary>
        /// Always returns false. Only one close-top-page navigation runs at a time.
        /// </summary>
        public bool OnNavigateBack()
        {
            if (!IsBusyNavigationBack)
            {
                IsBusyNavigationBack = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await LannoLixImpl.NavigateCloseTopPageAsync();
                    IsBusyNavigationBack = false;
                });
            }
            return false;
        }
        
        /// <summary>
        /// Receives the command strings listed below from the view model. Any other string is
        /// ignored.
        /// </summary>
        void ButtonsCallback(object action)
        {
            switch (action.ToString())
            {
                case "TooglePlayback":
                    TogglePlayback();
                    break;
                case "BackClicked":
                    OnNavigateBack();
                    break;
                case "ToogleNavigation":
                    ToggleNavigation();
                    break;
            }
        }

        /// <summary>
        /// Records a size only if both sides are positive and at least one differs from the last
        /// recorded size, which filters out repeated calls with the same size.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Unfortunately this event handler is called more
            // than once at start and when doing portrait <-> landscape.
            // We only want to deal with orentation changes.
            if (width > 0 && height > 0)
                if (Math.Abs(ScreenWidth - width) > Double.Epsilon || Math.Abs(ScreenHeight - height) > Double.Epsilon)
            {
                ScreenWidth = width;
                ScreenHeight = height;
            }
        }
    }
}
