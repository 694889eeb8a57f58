/*
 * Backs a page that plays a 360 video in a web view and manages the overlays around it. The app
 * drives the page script only through RemoteJSCallBackDelegate, by executing startPlayback() or
 * pausePlayback(). The script reports its events back through doOnDevice. UpdateEarphoneBlock
 * chooses between the earphone block view, autostart and the big playback button, and it runs
 * again from Settings_IsAudioHeadsetConnectedChanged. The show flags for floating buttons and the
 * big button set their Disable counterparts to the opposite value, so a view can bind to either
 * one.
 */
using System.ComponentModel;
using System.Windows.Input;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Forum.Models;
using LannoLix.Models;
using LannoLix.Portable.Helpers;
using LannoLix.Util.Helpers;
using LannoLix.Common.Resources;
using Xamarin.Forms;

namespace LannoLix.Portable.ViewModels
{
    public class Video360ViewModel : BaseViewModel
    {
        /// <summary>
        /// Takes the settings of the content's Video360Content. With initWebContent the player
        /// page for its Url is built: a video element whose play, pause, end and error events are
        /// reported through doOnDevice (6003, 6004, 6005, 400), with startPlayback() and
        /// pausePlayback() for the app to call.
        /// </summary>
        public Video360ViewModel(bool initWebContent, GuideDisplayContent displayContent, ICommand pageCallback, ICommand buttonCommand, ICommand remoteJSCallback)
        {
            DisplayContent = displayContent;
            PageCallBackDelegate = pageCallback;
            ButtonCommand = buttonCommand;
            RemoteJSCallBackDelegate = remoteJSCallback;

            // A null displayContent means earphones are not required and there is no cover image,
            // and all the video settings below are skipped.
            RequireEarphones = displayContent?.RequireEarphones ?? false;
            CoverImage = displayContent?.DisplayImage;
            ShowCoverImage = CoverImage != null;
            HasFloatingNavigationButtons = true;
            // The block image and text are set up front, so only IsBlockContentViewVisible decides
            // whether they appear.
            BlockContentImage = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_IMAGE_CONNECT_HEADPHONES);
            BlockContenText = TextRes.Guide_ConnectEarPhones;

            if (displayContent?.GetContent() is Forum.Models.Guide.Video360Content video)
            {
                AutoStart = video.AutoStart;
                Title = video.Title;
                Description = video.LongDescription;
                // The big button is offered only when playback does not start by itself.
                ShowBigPlaybackButton = !AutoStart;
                // The Url is HTML-encoded so that quotes or angle brackets in it cannot end the
                // src attribute early. The waiting and can-play events also report, with codes 100
                // and 200. requestSensorPermission and doOnWebClient have empty bodies, so calls
                // to them do nothing.
                if (initWebContent)
                    Video360HtmlContent = Common.Helpers.HtmlHelper.PrepareForView(
                        "<video id=\"v\" src=\"" + System.Net.WebUtility.HtmlEncode(video.Url) + "\" playsinline style=\"width:100%;height:100%\"></video><script>" +
                        "var v=document.getElementById('v');function cb(c){doOnDevice(JSON.stringify({StatusCode:c}));}" +
                        "v.onplaying=function(){cb(6003)};v.onpause=function(){cb(6004)};v.onended=function(){cb(6005)};v.onerror=function(){cb(400)};" +
                        "v.onwaiting=function(){cb(100)};v.oncanplay=function(){cb(200)};" +
                        "function startPlayback(){v.play();}function pausePlayback(){v.pause();}function requestSensorPermission(){}function doOnWebClient(c,d){}</script>");
            }
        }

        /// <summary>
        /// Null when initWebContent is false or the content is not a Video360Content.
        /// </summary>
        public string Video360HtmlContent { get; private set; }
        public GuideDisplayContent DisplayContent { get; private set; }

        /// <summary>
        /// Plain auto-properties here raise no change notification. Only the properties backed by
        /// SetProperty notify bound views.
        /// </summary>
        public bool IsCallbackBusy { get; internal set; }
        public ICommand PageCallBackDelegate { get; private set; }
        public ICommand ButtonCommand { get; private set; }
        public ICommand RemoteJSCallBackDelegate { get; private set; }

        public bool IsFloatingButtonsHidden { get; internal set; }
        public bool IsPlaying { get; private set; }
        public bool IsStopped { get; internal set; }
        public bool IsBuffering { get; internal set; }
        public bool AutoStart { get; internal set; }
        public bool LoopPlayback { get; internal set; }
        public bool RequireEarphones { get; internal set; }
        public bool TooglePlaybackInFullscreen { get; internal set; }
        ImageSource blockContentImage;
        public ImageSource BlockContentImage
        {
            get => blockContentImage;
            set => SetProperty(ref blockContentImage, value);
        }
        string blockContenText;
        public string BlockContenText
        {
            get => blockContenText;
            set => SetProperty(ref blockContenText, value);
        }
        public decimal PlaybackPosition { get; internal set; }
        public ImageSource CoverImage { get; internal set; }
        public Color PlayerBackgroundColor { get; internal set; }

        public bool ShowPlaybackButtonText { get; internal set; }
        /// <summary>
        /// Fixed widths: 100 with text, 40 for the icon alone.
        /// </summary>
        public int PlaybackButtonMinWidth => ShowPlaybackButtonText ? 100 : 40;

        string playbackButtonText;
        public string PlaybackButtonText
        {
            get => playbackButtonText;
            set => SetProperty(ref playbackButtonText, value);
        }

        ImageSource playbackButtonIcon;
        public ImageSource PlaybackButtonIcon
        {
            get => playbackButtonIcon;
            set => SetProperty(ref playbackButtonIcon, value);
        }

        bool isBlockContentViewVisible;
        public bool IsBlockContentViewVisible
        {
            get => isBlockContentViewVisible;
            set => SetProperty(ref isBlockContentViewVisible, value);
        }
        public bool hasFloatingNavigationButtons;
        public bool HasFloatingNavigationButtons
        {
            get => hasFloatingNavigationButtons;
            set
            {
                SetProperty(ref hasFloatingNavigationButtons, value);
                // Setting this also sets DisableFloatingNavigationButtons to the opposite value.
                DisableFloatingNavigationButtons = !value;
            }
        }

        bool disableFloatingNavigationButtons;
        public bool DisableFloatingNavigationButtons
        {
            get => disableFloatingNavigationButtons;
            set => SetProperty(ref disableFloatingNavigationButtons, value);
        }

        bool showBigPlaybackButton;
        public bool ShowBigPlaybackButton
        {
            get => showBigPlaybackButton;
            set
            {
                SetProperty(ref showBigPlaybackButton, value);
                // DisableBigPlaybackButton is set to the opposite, so setting false here makes it
                // true.
                DisableBigPlaybackButton = !value;
            }
        }

        bool disableBigPlaybackButton;
        public bool DisableBigPlaybackButton
        {
            get => disableBigPlaybackButton;
            set => SetProperty(ref disableBigPlaybackButton, value);
        }

        bool showCoverImage;
        public bool ShowCoverImage
        {
            get => showCoverImage;
            set => SetProperty(ref showCoverImage, value);
        }
        
        public void UpdatePlaybackButton(string text, ImageSource icon)
        {
            PlaybackButtonText = text;
            PlaybackButtonIcon = icon;
        }

        internal void SetPlayingState(bool isPlaying)
        {
            // IsPlaying changes only here, and the big button is hidden whether isPlaying is true
            // or false.
            IsPlaying = isPlaying;
            ShowBigPlaybackButton = false;
        }

        internal void UpdateEarphoneBlock()
        {
            // Does nothing without DisplayContent. The earphone rule is read from DisplayContent
            // itself, not from the RequireEarphones copy made in the constructor.
            if (DisplayContent != null)
            {
                // Property updates and script calls are made on the main thread, since they affect
                // bound views and the web view.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (DisplayContent.RequireEarphones)
                    {
                        // The block shows when earphones are required and no headset is connected.
                        // In that case playback pauses, and the big button returns only when
                        // AutoStart is off.
                        IsBlockContentViewVisible = !Settings.IsAudioHeadsetConnected;

                        if (IsBlockContentViewVisible)
                        {
                            RemoteJSCallBackDelegate?.Execute(@"pausePlayback()");
                            ShowBigPlaybackButton = !AutoStart;
                        }
                        else
                        {
                            // With a headset connected, AutoStart resumes playback through the
                            // script. Otherwise the user starts it with the big button.
                            if (AutoStart)
                                RemoteJSCallBackDelegate?.Execute(@"startPlayback()");
                            else
                                ShowBigPlaybackButton = true;
                        }
                    }
                    else
                    {
                        // Without the earphone rule the block is hidden, and the same choice
                        // between starting playback and showing the button applies.
                        IsBlockContentViewVisible = false;
                        if (AutoStart)
                            RemoteJSCallBackDelegate?.Execute(@"startPlayback()");
                        else
                            ShowBigPlaybackButton = true;
                    }
                });
            }
        }

        public void Settings_IsAudioHeadsetConnectedChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change from the sender reevaluates the block, because the event
            // arguments are not checked.
            UpdateEarphoneBlock();
        }
    }
}
