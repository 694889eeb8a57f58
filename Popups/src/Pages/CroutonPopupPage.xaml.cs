/*
 * Shows a crouton popup bound to a PopupCroutonViewModel, then closes itself with animation four
 * seconds after it appears, provided it is still on the popup stack.
 */
using Popups.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Popups.Pages
{
    public partial class CroutonPopupPage : PopupPage
    {
        PopupCroutonViewModel ViewModel => BindingContext as PopupCroutonViewModel;
        public CroutonPopupPage()
            : this(new PopupCroutonViewModel())
        { }

        public CroutonPopupPage(PopupCroutonViewModel vm)
        {
            // The view model is assigned before InitializeComponent, so XAML bindings resolve
            // against it as they are created.
            BindingContext = vm;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so OnAppearing returns at once while the delay runs.
            HidePopup();
        }

        private async void HidePopup()
        {
            await Task.Delay(4000);
            // The page may already have been closed during the delay, so it is removed only if
            // still on the stack.
            if ((PopupNavigation.Instance?.PopupStack != null) &&
                (PopupNavigation.Instance.PopupStack.Count > 0) &&
                (PopupNavigation.Instance.PopupStack.Contains(this)))
                await PopupNavigation.Instance.RemovePageAsync(this, true);
        }
    }
}
