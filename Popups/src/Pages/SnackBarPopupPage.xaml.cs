/*
 * Shows a snackbar popup bound to a PopupSnackBarViewModel and returns that view model's result
 * string. ShowSnackbar pushes the page and awaits GetResult. The page closes itself on a timer
 * unless it is sticky, or when its close or action handler runs. Each removal path first checks
 * that the page is still on the popup stack, so whichever path comes second does nothing. When the
 * page disappears, the view model cleans up, and size changes resize the container frame.
 */
using System;
using Popups.ViewModels;
using Rg.Plugins.Popup.Pages;
using Popups.Helpers;
using Rg.Plugins.Popup.Animations;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using Rg.Plugins.Popup.Services;


namespace Popups.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SnackBarPopupPage : PopupPage
    {
        public static async Task<string> ShowSnackbar(PopupSnackBarViewModel plvm)
        {
            // The result stays empty when the view model is null, or when awaiting the result
            // throws, because both kinds of exception are caught and ignored.
            string result = "";
            if (plvm == null)
                return result;

            var page = new SnackBarPopupPage(plvm);
            await PopupNavigation.Instance.PushAsync(page, true);


            try
            {
                result = await plvm.GetResult();
                // Removes this bar if the action has not removed it already.
                if (PopupNavigation.Instance.PopupStack.Contains(page))
                    await PopupNavigation.Instance.RemovePageAsync(page, true);
            }
           catch (OperationCanceledException opc)
            {

            }
            catch (Exception ex)
            {

            }


            return result;
        }

        private PopupSnackBarViewModel ViewModel
        {
            get { return BindingContext as PopupSnackBarViewModel; }
        }

        public SnackBarPopupPage() : this(new PopupSnackBarViewModel())
        {
        }

        public SnackBarPopupPage(PopupSnackBarViewModel sbvm)
        {
            Init(sbvm);
        }

        void Init(PopupSnackBarViewModel snackBarViewModel = null)
        {
            // The binding context is set before InitializeComponent so that the XAML bindings
            // resolve against this view model.
            BindingContext = snackBarViewModel;

            InitializeComponent();


            if(!ViewModel.IsSticky)
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(ViewModel.DismissTimeInMilli), () =>
                {
                    // Timer callbacks are moved to the main thread before they touch popup
                    // navigation.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Contains(this))
                            await PopupNavigation.Instance.RemovePageAsync(this, true);
                    });

                    // Returning false stops the timer, so the dismiss check runs only once.
                    return false;
                });
            }
            else
            {
                //give click-events through to background
                InputTransparent = ViewModel.IsInputTransparent;
            }

        }


        private async void OnClose(object sender, EventArgs e)
        {
            if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        private async void OnAction(object sender, EventArgs e)
        {
            // The view model is told about the action before the page is removed.
            ViewModel.OnSnackBarAction();
            if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        protected override void OnDisappearing()
        {
            ViewModel?.CleanUp();
            base.OnDisappearing();
        }

        double width;
        double height;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Whenever we know our this changes, we need to revalidate
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;
                // The layout is recomputed only when the size actually changes. For example,
                // rotating from 400x800 to 800x400 switches FrameContainer to the landscape
                // divisors.
                DialogHelper.RevalidateDialogLayout(this.FrameContainer, width, height);
            }
        }
    }
}
