// Stand-in for Rg.Plugins.Popup.Pages.PopupPage: a content page shown over the app's pages.
using System.Linq;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));

        /// <summary>Whether the content keeps clear of the status and navigation bars.</summary>
        public bool HasSystemPadding
        {
            get { return (bool)GetValue(HasSystemPaddingProperty); }
            set { SetValue(HasSystemPaddingProperty, value); }
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }

        public IPopupAnimation Animation
        {
            get { return (IPopupAnimation)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        /// <summary>Whether the popup is moving in or out (its animation runs).</summary>
        public bool IsAnimating { get; internal set; }

        /// <summary>Whether a tap on the background closes the popup.</summary>
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        /// <summary>The back button closes a popup unless the page keeps the press (returns true).</summary>
        protected override bool OnBackButtonPressed() => false;

        /// <summary>The screen tells of a tap outside the content; returns whether the popup closed.</summary>
        public bool SendBackgroundClick()
        {
            if (!OnBackgroundClicked() || !PopupNavigation.Instance.PopupStack.Contains(this))
            {
                return false;
            }
            PopupNavigation.Instance.RemovePageAsync(this);
            return true;
        }
    }
}
