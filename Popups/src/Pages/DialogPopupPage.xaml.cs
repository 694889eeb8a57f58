/*
 * Shows a modal dialog on the Rg.Plugins.Popup stack and returns the user's choice as a
 * SelectionType. ShowPopupDialog pushes a page bound to a PopupDialogViewModel and awaits the view
 * model's GetResult, while the button handlers ask the view model through CheckCallBack whether
 * the page should close. On each real size change the page gets the dialog width from
 * DialogHelper. On tablets with an image or a long message, it also switches the content between
 * side-by-side and stacked layouts. The view model is cleaned up when the page disappears.
 */
using Popups.Helpers;
using Popups.Models;
using Popups.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Popups.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogPopupPage
    {
        /// <summary>
        /// Last allocated size, starting at zero; OnSizeAllocated compares against these so layout
        /// work runs only when the size actually changes.
        /// </summary>
        double width = 0;
        double height = 0;

        public DialogPopupPage()
        {
            Init(new PopupDialogViewModel());
        }

        public DialogPopupPage(PopupDialogViewModel lvm)
        {
            Init(lvm);
        }

        /// <summary>
        /// With a null view model the BindingContext is null, so ViewModel is null and
        /// OnDisappearing and OnSizeAllocated skip their work.
        /// </summary>
        private void Init(PopupDialogViewModel popupListViewModel = null)
        {
            InitializeComponent();

            BindingContext = popupListViewModel;
        }

        /// <summary>
        /// Returns Canceled when plvm is null or when awaiting the result throws. Setting
        /// persistent stops background taps from closing the dialog.
        /// </summary>
        public static async Task<SelectionType> ShowPopupDialog(PopupDialogViewModel plvm, bool persistent = false)
        {
            var result = SelectionType.Canceled;
            if (plvm == null)
                return result;

            var DialogPopupPage = new DialogPopupPage(plvm)
            {
                CloseWhenBackgroundIsClicked = !persistent,
            };

            await PopupNavigation.Instance.PushAsync(DialogPopupPage);

            try
            {
                result = await plvm.GetResult();

                // A button handler may already have removed the page, so it is removed only if it
                // is still on the popup stack.
                if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance?.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Contains(DialogPopupPage))
                    await PopupNavigation.Instance.RemovePageAsync(DialogPopupPage);
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception)
            {

            }

            return result;
        }

        PopupDialogViewModel ViewModel => BindingContext as PopupDialogViewModel;

        protected override void OnDisappearing()
        {
            if (ViewModel != null)
                ViewModel.CleanUp();

            base.OnDisappearing();
        }

        /// <summary>
        /// Positive and neutral close the dialog only when CheckCallBack returns true, so the view
        /// model can keep it open.
        /// </summary>
        async void OnPositive(object sender, EventArgs e)
        {
            if (ViewModel.CheckCallBack(SelectionType.PositiveButton))
                await ClosePopup();
        }

        async void OnNeuteral(object sender, EventArgs e)
        {
            if (ViewModel.CheckCallBack(SelectionType.NeuteralButton))
                await ClosePopup();
        }

        async void OnNegative(object sender, EventArgs e)
        {
			// The negative button closes the dialog whatever CheckCallBack returns.
			ViewModel.CheckCallBack(SelectionType.NegativeButton);
            await ClosePopup();
        }

        /// <summary>
        /// Hides the base member. It removes the page only while it is on the stack and swallows
        /// errors, so calling it twice does nothing harmful.
        /// </summary>
        async new public Task ClosePopup(bool animate = true)
        {
			try
			{
				if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance?.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Contains(this))
					await PopupNavigation.Instance.RemovePageAsync(this, animate);
			}
			catch
			{

			}
        }

		async new public Task ShowPopup(bool animate = true)
		{
			try
			{
				await Navigation.PushPopupAsync(this, animate);
			}
			catch
			{

			}
		}

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                if (ViewModel != null)
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        // A message of 141 characters counts as a larger dialog; one of 140 does
                        // not.
                        var isLargerDialog = ViewModel.ShowImage || (ViewModel.Message?.Length > 140);
                        ViewModel.DialogWidth = DialogHelper.RevalidateDialogLayout(FrameContainer, width, height, isLargerDialog);

                        if (isLargerDialog)
                        {
                            // In landscape the image gets half the stack width minus horizontal
                            // padding, with a height of half that width. For example, width 800
                            // with 20 padding per side gives 400 - 40 = 360 wide and 180 high. A
                            // square size changes neither orientation nor image size.
                            if (width > height)
                            {
                                if (ViewModel.ShowImage)
                                {
                                    var newWidth = ContentStackLayout.Width / 2 - ContentStackLayout.Padding.HorizontalThickness;
                                    ContentImage.HeightRequest = newWidth * 0.5;
                                    ContentImage.WidthRequest = newWidth;
                                }
                                this.ContentStackLayout.Orientation = StackOrientation.Horizontal;
                            }
                            else if (width < height)
                            {
                                if (ViewModel.ShowImage)
                                {
                                    var newWidth = ContentStackLayout.Width - ContentStackLayout.Padding.HorizontalThickness;
                                    ContentImage.HeightRequest = newWidth * 0.5;
                                    ContentImage.WidthRequest = newWidth;
                                }

                                this.ContentStackLayout.Orientation = StackOrientation.Vertical;
                            }
                        }

                    }
                    else
                    {
                        // Phones always use the normal-size layout.
                        ViewModel.DialogWidth = DialogHelper.RevalidateDialogLayout(FrameContainer, width, height, false);
                    }
                }
            }
        }

        void OnCheckboxChecked(object sender, LannoLix.Util.Controls.Checkbox.CheckedEventArgs e)
        {
            // Only a non-null argument passes this check.
            if (e is LannoLix.Util.Controls.Checkbox.CheckedEventArgs checkedArgs)
                ViewModel.OnCheckboxChecked(checkedArgs.IsChecked);
        }
    }
}
