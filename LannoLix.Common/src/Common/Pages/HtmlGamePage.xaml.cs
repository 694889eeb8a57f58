/*
 * Hosts an HtmlGameView as the whole page content. It is built either from an explicit title, task
 * and background, or from a GuideViewItem that also supplies the tab icon.
 */
using LannoLix.Common.Controls;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Portable;
using LannoLix.Portable.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static LannoLix.Portable.Views.HtmlGameView;

namespace LannoLix.Common.Pages
{
    public class HtmlGamePage : VpContentPage
    {

        public HtmlGamePage(GameplayPageCallBack callback, GameData gameTask, string title, ImageSource backgroundImage, Color? backgroundColor)
        {
            Title = title;
            Content = new HtmlGameView(callback, gameTask, backgroundImage, backgroundColor);
        }

        /// <summary>
        /// A null item still yields a page, with a null title, icon, game data and background.
        /// </summary>
        public HtmlGamePage(GameplayPageCallBack callback, GuideViewItem gamePageItem)
        {
            Title = gamePageItem?.Title;
            IconImageSource = gamePageItem?.Icon;
            Content = new HtmlGameView(callback, gamePageItem?.GameData, gamePageItem?.PageBackgroundImage, gamePageItem?.PageBackgroundColor);
        }
    }
}
