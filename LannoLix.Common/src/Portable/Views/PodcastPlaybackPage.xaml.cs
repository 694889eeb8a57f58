/*
 * Shows one podcast feed item as a page with a play/pause button, a share toolbar item and a web
 * view of the item's description. The constructor binds the item and builds the share action.
 * OnAppearing then flips the player state through the same toggle the button uses. It also loads
 * the description HTML with the item's link as base URL. Player state lives in the player control
 * and is read on each toggle.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LannoLix.Common.Resources;
using LannoLix.Portable.Helpers;
using LannoLix.Common.Helpers;
using Plugin.Share;
using Xam.Plugin.WebView;
using Xam.Plugin.WebView.Abstractions;
using Xam.Plugin.WebView.Abstractions.Enumerations;

namespace LannoLix.Portable.Views
{
    public partial class PodcastPlaybackPage : ContentPage 
    {
        /// <summary>
        /// This is null when the binding context is not a BaseFeedModel, so OnAppearing checks it
        /// before reading Link or Description.
        /// </summary>
        BaseFeedModel ViewModel => BindingContext as BaseFeedModel;

        public PodcastPlaybackPage (BaseFeedModel item) 
        {
            InitializeComponent ();
            BindingContext = item;
            // The iOS icon is used on iOS; on other platforms the dark or light Android icon is
            // picked by the theme.
            var shareButton = new ToolbarItem () {
                IconImageSource = Device.RuntimePlatform == Device.iOS ? Constants.ICON_SHARE_IOS : AppConfigResources.IsDarkTheme ? Constants.ICON_SHARE_ANDROID_DARK : Constants.ICON_SHARE_ANDROID_LIGHT,
                Text = TextRes.Label_Action_Item_Share,
                Command = new Command (() => {
                    // The shared text joins the share prefix, title and link with single spaces,
                    // taken from the constructor's item rather than the current binding context.
                    CrossShare.Current.Share (
                        new Plugin.Share.Abstractions.ShareMessage () { 
                            Text = TextRes.Text_Action_Share_Podcast + " " + item.Title + " " + item.Link,
                            Title = TextRes.Label_Action_Item_Share,                        
                        });
                })
            };
            ToolbarItems.Add (shareButton);
            PlaybackButton.BackgroundColor = AppConfigResources.ColorAccent;
        }
        #region test

        void OnNavigationStarted(object sender, Xam.Plugin.WebView.Abstractions.Delegates.DecisionHandlerDelegate e)
        {            
            // Any URI beginning with "http", https included, is handed to the device; other
            // schemes stay in the web view.
            e.OffloadOntoDevice = e.Uri.StartsWith("http");
        }

        #endregion
        public void OnPlaybackButtonTapped(object sender, EventArgs args) 
        {
            TogglePlaybackbuttonState ();
        }

        void TogglePlaybackbuttonState ()
        {
            // Each tap moves Play to Pause, and Pause or Stop to Play; the button then offers the
            // other action.
            switch (player.PlaybackState) 
            {
                case PlaybackState.Play:
                    PlaybackButtonImage.Source = EmbeddedResources.GetEmbeddedImage (EmbeddedResources.SHARED_ICON_PLAY);
                    ButtonState.Text = TextRes.Label_Action_Item_Play;
                    player.PlaybackState = PlaybackState.Pause;
                    break;
    
                case PlaybackState.Pause:
                case PlaybackState.Stop:
                    PlaybackButtonImage.Source = EmbeddedResources.GetEmbeddedImage (EmbeddedResources.SHARED_ICON_PAUSE);
                    ButtonState.Text = TextRes.Label_Action_Item_Pause;
                    player.PlaybackState = PlaybackState.Play;
                    break;
            }
        }

        protected override void OnAppearing ()
        {
            base.OnAppearing ();
            // Every appearance toggles the state, so a Stop or Pause state becomes Play here.
            TogglePlaybackbuttonState ();
            if (ViewModel != null) {
                webView.BaseUrl = ViewModel.Link;
                // StringData makes the web view treat Source as an HTML string and BaseUrl as its
                // base.
                webView.ContentType = WebViewContentType.StringData;
                webView.Source = HtmlHelper.PrepareForView (ViewModel.Description);                
            }
        }
    }
}
