/*
 * A Xamarin.Forms page that shows HTML in a plugin web view, either from a string given to the
 * constructor or fetched from the web API by page id. Content reaches the browser only through
 * SetWebContent, which hides the status view and sets the browser source on the main thread; the
 * fetch path first shows a loading model and keeps the prepared HTML for 30 minutes. Reload
 * refreshes the cached HTML while it is fresh and otherwise fetches again by StaticHtmlPageId.
 * Navigation handlers send links off the base host to the device browser, and errors swap in a
 * status view whose Try Again button calls Reload.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xam.Plugin.WebView.Abstractions;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xam.Plugin.WebView.Abstractions.Enumerations;

using Forum.Models.Guide;

using LannoLix.Util.Helpers;

using LannoLix.Common;
using LannoLix.Common.Data;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.Resources;
using LannoLix.Common.Data.Queries;

using Page = Forum.Models.Guide.Page;

namespace LannoLix.Portable.Pages
{
    public partial class HtmlStaticPage : ContentPage
    {
        // Holds the Source Html that was given.
        public string Html { get; private set; }

        // This can be the Id of the Page pulled from the Service or 0 if it was from a html source
        public int StaticHtmlPageId { get; private set; }

        // To maintain the BrowserReady state rather then checking the WebView's State internally
        public bool IsBrowserReady { get; private set; }

        /// <summary>
        /// Set by OnFullscreen; OnDisappearing uses it to restore the navigation bar and then
        /// clears it.
        /// </summary>
        bool IsHtmlVideoFullscreen;

        // Set once the page has been reloaded, see Reload(object caller)
        public bool Restarted { get; private set; }

        /// <summary>
        /// Stays at MinValue until a fetch succeeds, so Reload treats a page built from a raw html
        /// string as expired and calls LoadStaticPage with StaticHtmlPageId, which is 0 there.
        /// </summary>
        DateTime expiresTime = DateTime.MinValue;

        // for a simple Html insert, this will allow for no interruptions
        public HtmlStaticPage(string html, string title)
        {
            InitializeComponent();

            activityIndicator.Color = AppConfigResources.ColorAccent;

            this.Title = title;

            // Html must be assigned before SetWebContent, because on iOS that method reads
            // this.Html, not its argument, for the background color.
            this.Html = HtmlHelper.PrepareForView(html);
            this.SetWebContent(this.Html);
        }

        public HtmlStaticPage(Page page)
        {
            InitializeComponent();

            activityIndicator.Color = AppConfigResources.ColorAccent;

            // LongTitle wins over ShortTitle; if both are blank the title is left unset.
            if (!string.IsNullOrWhiteSpace(page.LongTitle))
                this.Title = page.LongTitle.Trim();
            else if (!string.IsNullOrWhiteSpace(page.ShortTitle))
                this.Title = page.ShortTitle.Trim();

            // LoadStaticPage is async void, so the constructor returns while the fetch is still
            // running.
            this.LoadStaticPage(page.Id);
        }

        private void SetWebContent(string html)
        {
            this.ToggleEmptyView(false);

            // On iOS the page background takes the color found after "background-color:" in Html,
            // unless that color is white.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                Color htmlBgColor = this.Html.ExtractHtmlColor("background-color:");

                if (htmlBgColor != Color.White )
                    this.BackgroundColor = htmlBgColor;
            }

            // Browser properties are set on the main thread; null or whitespace html becomes an
            // empty string, and with StringData the source is the markup itself, with BaseUrl as
            // the configured root.
            Device.BeginInvokeOnMainThread(() =>
                {
                    if (string.IsNullOrWhiteSpace(html))
                        html = string.Empty;

                    Browser.ContentType = WebViewContentType.StringData;
                    Browser.BaseUrl = LannoLixImpl.RootConfiguration?.BaseUrl;
                    Browser.Source = html;
                }
            );
        }

        void OnFullscreen(object sender, bool isFullscreen)
        {
            IsHtmlVideoFullscreen = isFullscreen;

            // The navigation bar is hidden while a video is fullscreen and shown again when it
            // leaves fullscreen.
            ShowNavBar(!IsHtmlVideoFullscreen);
        }

        void ShowNavBar(bool hasNavBar)
        {
            NavigationPage.SetHasNavigationBar(this, hasNavBar);
        }

        void OnNavigationStarted(object sender, DecisionHandlerDelegate e)
        {
            string baseUrl = LannoLixImpl.RootConfiguration?.BaseUrl;

            // Only a link that does not already leave the app is re-decided: any URI whose
            // authority is not the configured base authority goes to the device browser, and on iOS
            // every http(s) URI does too. With no base URL configured, nothing is redirected here.
            if (!string.IsNullOrWhiteSpace(baseUrl) && !e.OffloadOntoDevice)
                e.OffloadOntoDevice = !LannoLixImpl.IsOnBaseUrlHost(e.Uri, baseUrl) || (Device.RuntimePlatform.Equals("iOS") && e.Uri.StartsWith("http"));

            // When the link is opened externally, the flag is cleared and the navigation cancelled
            // so the web view stays on the current content; if opening throws, the flags are left
            // as they were set.
            if (e.OffloadOntoDevice)
            {
                try
                {
                    LannoLixImpl.OpenUrlInBrowser(e.Uri);
                    e.OffloadOntoDevice = false;
                    e.Cancel = true;
                }
                catch (Exception)
                {
                }
            }
        }

        void OnNavigationCompleted(object sender, string e)
        {
        }

        void OnContentLoaded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Codes 30000 and 30001 are only logged; any other code is logged and also replaces the
        /// browser with the error view.
        /// </summary>
        void OnNavigationError(object sender, int e)
        {
            // 30000 is Cross Domain Connect error
            // 30001 is Unknown Error
            if (e == 30000)
            {
                LannoLixImpl.ShowDebugMessage("A cross domain connect error was thrown: " +
                    "Most likely from an embedded iFrame, so this will be ignored, check if content is working as expected.", Constants.DEBUG_FLAGS.ALERTS, false);
            }
            else if (e == 30001)
            {
                LannoLixImpl.ShowDebugMessage("A client unknown error was thrown, " +
                    "this will be ignored as a navigation error, check if content is working as expected.", Constants.DEBUG_FLAGS.ALERTS, false);
            }
            else
            {
                LannoLixImpl.ShowDebugMessage($"An error was thrown with code: {e}", Constants.DEBUG_FLAGS.ALERTS, false);

                ShowError();
            }
        }

        /// <summary>
        /// caller is the command parameter ("ErrorView" from the error button) and is not read.
        /// Example: after a fetch at 10:00, Reload at 10:20 refreshes the browser, while at 10:31
        /// it fetches again.
        /// </summary>
        public void Reload(object caller)
        {
            this.ToggleEmptyView(false);

            bool isExpired = DateTime.Now > expiresTime;

            Restarted = true;

            if (!string.IsNullOrEmpty(this.Html) && !isExpired)
            {
                // Try again with existing source data
                Browser.Refresh();
            }
            else
            {
                // Get Hmtl from server
                LoadStaticPage(this.StaticHtmlPageId);
            }
        }

        void BackClicked(object sender, EventArgs e)
        {
            Browser.GoBack();
        }

        /// <summary>
        /// Undoes what the page set up while visible: restores the navigation bar, stops media and
        /// drops the background-state handler.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (IsHtmlVideoFullscreen)
                ShowNavBar(true);

            IsHtmlVideoFullscreen = false;

            // iOS Webview
            StopMediaPlayback();

            LannoLixImpl.AppIsInBackgroundChanged -= IOSLifeCycleEventChanged;

            base.OnDisappearing();
        }

        void StopMediaPlayback()
        {
            RemoteCallback("stopPlayback()");
        }

        /// <summary>
        /// Only string actions are injected, on the main thread; the script's response is
        /// discarded.
        /// </summary>
        void RemoteCallback(object action)
        {
            string jsCommand = action as string;

            if (jsCommand != null)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    string response = await Browser.InjectJavascriptAsync(jsCommand);
                });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Removing the handler before adding it keeps repeated appearances from subscribing it
            // more than once.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                LannoLixImpl.AppIsInBackgroundChanged -= IOSLifeCycleEventChanged;
                LannoLixImpl.AppIsInBackgroundChanged += IOSLifeCycleEventChanged;
            }
        }

        private void IOSLifeCycleEventChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Playback is stopped only when the app goes to the background, not when it returns.
            if (LannoLixImpl.AppIsInBackground)
            {
                Device.BeginInvokeOnMainThread(() => this.StopMediaPlayback());
            }
        }

        public async void LoadStaticPage(int id)
        {
            // A call made while a fetch is in flight returns at once, so a second tap on Try Again
            // does not start another request.
            if (this.IsBusy)
                return;

            this.IsBusy = true;

            ToggleEmptyView(true);

            StatusView.SetModel(new EmptyModel(EmptyType.LOADING)
            {
                Description = TextHelper.FormatText(TextRes.Page_Loading, "", "...", true),
                LoadingColor = AppConfigResources.ColorAccent
            });

            this.StaticHtmlPageId = id;

            // The request carries the selected language, the current app config id, which may be
            // null, and the page id.
            var request = new StaticHtmlPageRequest(Settings.DeviceLanguageSelectedId, LannoLixImpl.CurrentAppConfig?.Id, this.StaticHtmlPageId);
            ForumWebApiResponse response = await LannoLixImpl.CallWebApiRequest<System.Collections.Generic.ICollection<Page>>(request.ToApiRequest(), null, true);

            if (response.Success)
            {
                if (response.Data != null)
                {
                    // Only the first page of the returned collection is shown.
                    Page page = ((System.Collections.Generic.ICollection<Page>)response.Data).FirstOrDefault();

                    if (page != null)
                    {
                        // The fresh HTML is kept for 30 minutes; Reload within that time refreshes
                        // it instead of fetching.
                        this.expiresTime = DateTime.Now.AddMinutes(30);
                        this.Html = HtmlHelper.PrepareForView(page.Html);

                        this.SetWebContent(this.Html);
                    }
                }
            }
            else
            {
                this.ShowError();
            }

            this.IsBusy = false;
        }

        /// <summary>
        /// Exactly one of the status view and the browser is visible at a time.
        /// </summary>
        private void ToggleEmptyView(bool show)
        {
            StatusView.IsVisible = show;
            Browser.IsVisible = !show;
        }

        void ShowError(string errorMessage = null)
        {
            // A given message comes first, followed by a blank line and the no-connection text;
            // with no message only the no-connection text is shown.
            if (!string.IsNullOrWhiteSpace(errorMessage))
                errorMessage = errorMessage + "\n\n" + TextRes.Dialog_Alert_No_Connection_MESSAGE;
            else
                errorMessage = TextRes.Dialog_Alert_No_Connection_MESSAGE;

            this.ToggleEmptyView(true);

            StatusView.SetModel(new EmptyModel(EmptyType.ERROR)
            {
                Title = TextRes.Label_Error,
                Description = errorMessage,
                ButtonText = TextRes.Label_TryAgain,
                ButtonCommand = new Command(Reload),
                ButtonCommandParameter = "ErrorView"
            });
        }
    }
}
