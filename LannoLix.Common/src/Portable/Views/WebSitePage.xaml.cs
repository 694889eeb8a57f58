/*
 * Shows a given web address in an embedded web view under a given title, and adds two primary
 * toolbar actions. One shares the title and address through the platform share sheet, and the
 * other opens the address in an external browser. Both actions capture the constructor arguments,
 * and their icons depend on the platform and the theme.
 */
using System;
using LannoLix.Common;
using LannoLix.Common.Resources;
using LannoLix.Common.Helpers;
using Forum.Models;
using  Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace LannoLix.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebSitePage : ContentPage
    {

        public WebSitePage (string websiteUrl, string title)
		{
            
			// This must run before Browser is used, because it builds the page's elements from the
			// XAML.
			InitializeComponent ();

            Title = title;
            Browser.Source = websiteUrl;


            // The theme is read only once, so icons chosen here keep their light or dark variant
            // if the theme changes later.
            bool isDark = Common.Resources.AppConfigResources.IsDarkTheme;


            //ShareToToolbar

            var share = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = (Device.RuntimePlatform == "iOS")
                    ? Constants.ICON_SHARE_IOS
                    : (isDark)
                        ? Constants.ICON_SHARE_ANDROID_DARK
                        : Constants.ICON_SHARE_ANDROID_LIGHT,
                Text = TextRes.Label_Action_Item_Share,
                Command = new Command(() =>
                {
                    var shareClient = CrossShare.Current;
                    ShareMessage sm = new ShareMessage();
                    // The shared text is the share prefix, the title and the address, separated by
                    // single spaces.
                    sm.Text = TextRes.Text_Action_Share_Post + " " + title + " " + websiteUrl;
                    sm.Title = TextRes.Label_Action_Item_Share;
                    shareClient.Share(sm);
                }),
            };

            this.ToolbarItems.Add(share);



            //Open In Browser

            var open = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = (Device.RuntimePlatform == "iOS")
                    ? Constants.ICON_OPEN_IN_BROWSER_IOS
                    : (isDark)
                        ? Constants.ICON_OPEN_IN_BROWSER_ANDROID_DARK
                        : Constants.ICON_OPEN_IN_BROWSER_ANDROID_LIGHT,
                Text = TextRes.Label_Action_Item_Open_In_Browser,
                Command = new Command(() =>
                {
                    LannoLixImpl.OpenUrlInBrowser(websiteUrl);
                }),
            };


            this.ToolbarItems.Add(open);



        }





        /// <summary>
        /// Moves the embedded web view one step back in its own history.
        /// </summary>
        void BackClicked(object sender, EventArgs e)
        {
            Browser.GoBack();
        }


    }


}
