/*
 * Shows a guide item's HtmlVideo360View as a page, and hides the navigation bar each time the page
 * appears if fullscreen was requested.
 */
using LannoLix.Common.Controls;
using LannoLix.Models;
using System.Windows.Input;
using Xamarin.Forms;

namespace LannoLix.Common.Pages
{
    public class Html360VideoPage : VpContentPage
    {
        public Html360VideoPage(GuideDisplayContent displayContent, ICommand callback, bool fullscreen = true)
        {
            Title = displayContent.Title;
            // The content is always flagged to open fullscreen, even when the fullscreen argument
            // is false. That argument only decides whether the navigation bar is hidden.
            displayContent.OpensContentInFullscreen = true;
            Content = new Portable.Views.HtmlVideo360View(displayContent, callback);
            IsFullscreen = fullscreen;
        }

        public bool IsFullscreen { get; private set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (IsFullscreen)
                NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
