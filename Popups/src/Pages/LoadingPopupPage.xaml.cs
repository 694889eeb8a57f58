using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace Popups.Pages
{
    /// <summary>
    /// Loading popup page.
    /// </summary>
    public partial class LoadingPopupPage : PopupPage
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="LoadingPopupPage"/> is dialoge shown.
        /// </summary>
        public bool IsDialogeShown { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="LoadingPopupPage"/> is persistent.
        /// </summary>
        public bool IsPersistent { get; set; }
        /// <summary>
        /// Class contructor that can set the loading text and its color.
        /// </summary>
        /// <param name="label">Label.</param>
        /// <param name="color">Color.</param>
        public LoadingPopupPage(string label = "", string color = "")
        {
            InitializeComponent();
            LoadingText(label, color);
        }
        /// <summary>
        /// Set the label text and color.
        /// </summary>
        /// <returns>The text.</returns>
        /// <param name="label">Label.</param>
        /// <param name="color">Color.</param>
        public LoadingPopupPage LoadingText(string label, string color = "")
        {
            Label.Text = label;
            // An empty or whitespace colour falls back to white, so calling this again with only a
            // label resets any earlier text colour.
            Label.TextColor = string.IsNullOrWhiteSpace(color) ? Xamarin.Forms.Color.White : Xamarin.Forms.Color.FromHex(color);
            return this;
        }
        /// <summary>
        /// Set the loading indicator color.
        /// </summary>
        /// <returns>The indicator color.</returns>
        /// <param name="color">Color.</param>
        public LoadingPopupPage LoadingIndicatorColor(string color = "")
        {
            // An empty colour leaves the indicator colour untouched, unlike the label, which
            // resets to white.
            if (!string.IsNullOrWhiteSpace(color))
                Indicator.Color = Xamarin.Forms.Color.FromHex(color);
            return this;
        }
        /// <summary>
        /// Set the loading background color.
        /// </summary>
        /// <returns>The background color.</returns>
        /// <param name="color">Color.</param>
        /// <param name="transparency">Transparency.</param>
        public LoadingPopupPage LoadingBackgroundColor(string color = "", double transparency = 1)
        {
            // Transparency scales the alpha of the parsed colour, so 0.5 halves the opacity of
            // "#FF000000". Without a colour the background and the transparency are both ignored.
            if (!string.IsNullOrWhiteSpace(color))
                BackgroundColor = Xamarin.Forms.Color.FromHex(color).MultiplyAlpha(transparency);
            return this;
        }
        /// <summary>
        /// Closes the loading popup
        /// </summary>
        /// <returns>The popup.</returns>
        /// <param name="animate">If set to <c>true</c> animate.</param>
        public async Task ClosePopup(bool animate = true)
        {
            try
            {
                // Removal is attempted only while the page is on the popup stack, so a second
                // close or a close after the back button does not throw.
                if (IsDialogeShown)
                    if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Contains(this))
                        await PopupNavigation.Instance.RemovePageAsync(this, animate);
                // The flag is cleared even when the page was not shown or not found on the stack.
                IsDialogeShown = false;
            }
            catch { }
        }
        /// <summary>
        /// On disappearing, reset the ishowdialoge.
        /// </summary>
        protected override void OnDisappearing()
        {
            // Clearing the flag here covers closes that bypass ClosePopup, such as a background
            // tap or the back button.
            IsDialogeShown = false;
            base.OnDisappearing();
        }
        /// <summary>
        /// Show the loading popup
        /// </summary>
        /// <returns>The popup.</returns>
        /// <param name="animate">If set to <c>true</c> animate.</param>
        /// <param name="persistent">If set to <c>true</c> persistent.</param>
        public async Task ShowPopup(bool animate = true, bool persistent = true)
        {
            try
            {
                IsPersistent = persistent;
                // A persistent popup also ignores background taps, so only ClosePopup can remove
                // it.
                CloseWhenBackgroundIsClicked = !persistent;
                await Navigation.PushPopupAsync(this, animate);
                // The flag is set only after the push completes; a failed push leaves it false
                // through the catch.
                IsDialogeShown = true;
            }
            catch
            {
                IsDialogeShown = false;
            }
        }
        /// <summary>
        /// On the back button pressed, close when it is not persistent
        /// </summary>
        /// <returns><c>true</c>, if back button pressed was oned, <c>false</c> otherwise.</returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press and keeps the popup open; returning false
            // lets the page close, so the flag becomes false.
            IsDialogeShown = IsPersistent;
            return IsPersistent;
        }
    }
}
