/*
 * Shows a guide item's HTML in a web view, covering it with a "connect headphones" overlay when
 * the content requires earphones and contains audio or video. Init prepares the HTML, applies
 * platform-specific background and map handling, sets the earphone flags and loads the page on the
 * main thread. The host calls GuideContentShown, GuideContentHidden and GuideContentClosed as the
 * item appears, disappears or closes; only between Shown and Hidden does the view follow headset
 * changes. Links that leave the base URL's host open in the device browser, and fullscreen or
 * headset changes drive the floating navigation through the item's LayoutCommand.
 */
using System;
using System.Linq;
using LannoLix.Common.Controls;
using LannoLix.Common.Helpers;
using LannoLix.Portable;
using Xamarin.Forms;
using LannoLix.Common;
using LannoLix.Common.Resources;
using Xam.Plugin.WebView.Abstractions.Delegates;
using LannoLix.Util.Helpers;
using Xamarin.Forms.Maps;
using Xam.Plugin.WebView.Abstractions.Enumerations;
using LannoLix.Models;
using Forum.Models.Guide;

namespace LannoLix.BeaconGuide
{
    public partial class GuideDetailViewHtml : ContentView
    {
        public string Html { get; private set; }

        /// <summary>
        /// Set only in Init; UpdateEarphoneBlock shows the overlay only when RequireEarphones and
        /// HasAudio are both true.
        /// </summary>
        private bool RequireEarphones;
        private bool HasAudio;
        private bool HasVideo;

        /// <summary>
        /// Written by OnFullscreen and read by UpdateLayout to choose between hiding and showing
        /// the floating navigation.
        /// </summary>
        private bool IsHtmlVideoFullscreen;

        /// <summary>
        /// Stays null when the view is built from a GuideDisplayContent, so every UpdateLayout call
        /// then does nothing.
        /// </summary>
        GuideViewItem viewItem;

        /// <summary>
        /// Does not call Init, so InitializeComponent never runs and Browser and the other controls
        /// are not set up.
        /// </summary>
        public GuideDetailViewHtml()
        {
        }

        public GuideDetailViewHtml(GuideViewItem item)
        {
            viewItem = item;
            Init(item.DisplayContent);
        }

        public GuideDetailViewHtml(GuideDisplayContent guideContent)
        {
            Init(guideContent);
        }

        private void Init(GuideDisplayContent guideContent)
        {
            
            try
            {
                // If this throws, Init returns at once: Html stays null, there is no binding
                // context and no page is loaded.
                InitializeComponent();
            }
            catch (Exception)
            {
                return;
            }
               
            BindingContext = guideContent;

            BlockContentView.ImageSource = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_IMAGE_CONNECT_HEADPHONES);
            BlockContentView.TextSource = TextRes.Guide_ConnectEarPhones;

            // Null content, or content that is not HtmlContent, takes the else branch with empty
            // HTML; HasAudio and HasVideo then stay false.
            if (guideContent?.GetContent() is Forum.Models.Guide.HtmlContent content)
            {
                Html = HtmlHelper.PrepareForView(content.Text);

                if(Device.RuntimePlatform.Equals("iOS"))
                {
                    // The background color comes from the first "background-color:" in the HTML; a
                    // white result leaves the view's own background unchanged.
                    var bgColor = HtmlHelper.ExtractHtmlColor(Html, "background-color:");
                    if (bgColor != Color.White)
                        BackgroundColor = bgColor;
                }

                try
                {
                    // PanningMap is shown only for Sketchfab embeds on Android inside a carousel;
                    // in every other case a Map child is taken out of RootGrid, and any exception
                    // is swallowed.
                    if(Html.Contains("sketchfab-embed-wrapper") && Device.RuntimePlatform == "Android" && guideContent.IsDisplayedInCarousel)
                    {
                        PanningMap.IsVisible = true;
                    }
                    else
                    {
                        View tempMap = null;

                        // The loop keeps the last Map it finds, so at most one Map is removed.
                        foreach (var view in RootGrid.Children.Where(x => x.GetType() == typeof(Map)))
                        {
                            tempMap = view;
                        }

                        if (tempMap != null)
                            RootGrid.Children.Remove(tempMap);
                    }
                }
                catch
                {
                }

                RequireEarphones = guideContent.RequireEarphones;
                // Any video counts as audio as well, so video content alone can trigger the
                // earphone overlay.
                HasVideo = Html.Contains("</video>") || Html.Contains("class=\"video-container");
                HasAudio = Html.Contains("</audio>") || HasVideo;
            }
            else
            {
                Html = "";
                RequireEarphones = false;
            }

            SetWebContent(Html);
        }

        private void Settings_IsAudioHeadsetConnectedChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateEarphoneBlock();
        }

        private void UpdateEarphoneBlock()
        {
            if (RequireEarphones && HasAudio)
            {
                Device.BeginInvokeOnMainThread(async ()=> 
                {
                    // The overlay is visible exactly while no headset is connected.
                    BlockContentView.IsVisible = !Settings.IsAudioHeadsetConnected;

                    if(!Settings.IsAudioHeadsetConnected)
                    {
                        /* Show Navigation buttons immediately when headphones are disconnected*/
                        await Browser.InjectJavascriptAsync("exitFullscreen()");
                        // After playback stops, UpdateLayout(true) shows the navigation whatever
                        // the fullscreen state is.
                        StopEmbeddedPlayback();
                        UpdateLayout(true);
                    }
                    else
                        UpdateLayout(false);
                });
            } else
                UpdateLayout(false);
        }

        /// <summary>
        /// Actions that are not strings are ignored; the script runs later on the main thread and
        /// its result is discarded, so the method returns before the script has run.
        /// </summary>
        void RemoteCallback(object action)
        {
            var jsCommand = action as string;
            if (jsCommand != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var response = await Browser.InjectJavascriptAsync(jsCommand);
                });
            }
        }
        private void StopEmbeddedPlayback()
        {
            /* Stop playback - always useful when closing or unloading */
            RemoteCallback("stopPlayback()");
        }

        private void SetWebContent(string html)
        {
            Device.BeginInvokeOnMainThread(() =>
            {                
                // Null or whitespace HTML is loaded as an empty string, so Source is never null.
                if (string.IsNullOrWhiteSpace(html))
                    html = string.Empty;

                Browser.ContentType = WebViewContentType.HtmlWithExternalResources;
                // Relative resources in the HTML resolve against the configured base URL, which is
                // null when there is no root configuration.
                Browser.BaseUrl = LannoLixImpl.RootConfiguration?.BaseUrl;
                Browser.Source = html;          
            });
        }

        public void GuideContentShown()
        {
            // Removing before adding keeps repeated Shown calls from attaching the handler more
            // than once.
            Settings.IsAudioHeadsetConnectedChanged -= Settings_IsAudioHeadsetConnectedChanged;
            Settings.IsAudioHeadsetConnectedChanged += Settings_IsAudioHeadsetConnectedChanged;

            // Applies the current headset state right away instead of waiting for the next change
            // event.
            UpdateEarphoneBlock();
        }

        public void GuideContentHidden()
        {
            Settings.IsAudioHeadsetConnectedChanged -= Settings_IsAudioHeadsetConnectedChanged;
            StopEmbeddedPlayback();
        }

        public void GuideContentClosed()
        {
            StopEmbeddedPlayback();
            // After playback stops, the current page is loaded again.
            Reload();
        }

        void OnNavigationStarted(object sender, DecisionHandlerDelegate e)
        {
            /* When navigating from base Uri to another website force browser offload and show native browser UI */
            var baseUrl = LannoLixImpl.RootConfiguration?.BaseUrl;
            // Only navigations the plugin has not already sent to the device are checked. A link
            // whose authority is not the base URL's leaves the app. On iOS, any http(s) link
            // leaves it too, even on the same host. With no base URL configured, nothing is forced
            // out here.
            if (!string.IsNullOrWhiteSpace(baseUrl) && !e.OffloadOntoDevice)
                e.OffloadOntoDevice =
                   !LannoLixImpl.IsOnBaseUrlHost(e.Uri, baseUrl) ||
                   (Device.RuntimePlatform.Equals("iOS") && e.Uri.StartsWith("http"));

            if (e.OffloadOntoDevice)
            {
                try
                {
                    LannoLixImpl.OpenUrlInBrowser(e.Uri);
                    // The link is now open outside the app, so the flag is cleared and the
                    // navigation cancelled to keep the web view on its page; if opening fails,
                    // both stay as they were.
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
        /// Every code is only logged as a debug message; 30000 and 30001 get specific explanations,
        /// and no error changes the view.
        /// </summary>
        void OnNavigationError(object sender, int e)
        {
            /* The following navigation errors are normal errors from the browser
             * they are not real error - they represent edge cases. */

            if (e == 30000)
            {
                LannoLixImpl.ShowDebugMessage("A cross domain connect error was thrown: Most likely from an embedded iFrame, " +
                    "so this will be ignored, check if content is working as expected.", Constants.DEBUG_FLAGS.VIEW);
            }
            else if(e == 30001)
            {
                LannoLixImpl.ShowDebugMessage("A client unknown error was thrown, this will be ignored as a navigation error, " +
                    "check if content is working as expected.", Constants.DEBUG_FLAGS.VIEW);
            }
            else
                LannoLixImpl.ShowDebugMessage($"An error was thrown with code: {e}", Constants.DEBUG_FLAGS.VIEW);
        }

        void OnFullscreen(object sender, bool isFullscreen)
        {
            IsHtmlVideoFullscreen = isFullscreen;
            // With the default argument, the navigation is hidden while video is fullscreen and
            // shown again when fullscreen ends.
            UpdateLayout();
        }

        void UpdateLayout(bool showNavigationButtons = false)
        {
            // For example, losing the headset during fullscreen video passes true here, so
            // "Show_Floating_Navigation" is sent even though IsHtmlVideoFullscreen is still true.
            if (showNavigationButtons)
                viewItem?.LayoutCommand?.Execute("Show_Floating_Navigation");
            else
                viewItem?.LayoutCommand?.Execute(IsHtmlVideoFullscreen ? "Hide_Floating_Navigation": "Show_Floating_Navigation");
        }

        public void Reload()
        {
            Browser.Refresh();
        }

        void BackClicked(object sender, EventArgs e)
        {
            // Steps back through the web view's own history, not the app's page navigation.
            Browser.GoBack();
        }
    }
}
