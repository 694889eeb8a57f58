/*
 * Shows a list of items in a popup and returns how it was closed, along with the chosen item.
 * ShowPopupList pushes a page bound to a PopupListViewModel and awaits that view model's result.
 * Item taps and the positive, neutral and negative buttons report to the view model through
 * CheckCallBack, which decides whether the page closes itself.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Popups.Models;
using Popups.ViewModels;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Popups.Helpers;

namespace Popups.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Null whenever the binding context is not a PopupListViewModel.
        /// </summary>
        private PopupListViewModel ViewModel
        {
            get { return this.BindingContext as PopupListViewModel; }
        }

        public static async Task<Tuple<SelectionType, ListItemModel>> ShowPopupList(PopupListViewModel plvm)
        {
            // Returned when no view model is given or when awaiting the result throws, so callers
            // always get a tuple.
            var result = new Tuple<SelectionType, ListItemModel>(SelectionType.Canceled, null);
            if (plvm == null)
                return result;

            var page = new ListViewPopupPage(plvm);
            await PopupNavigation.Instance.PushAsync(page);

            try
            {
                result = await plvm.GetResult();

                // The page may already have closed itself through ClosePopup, so it is removed
                // only if still on the stack.
                if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance.PopupStack.Contains(page))
                    await PopupNavigation.Instance.RemovePageAsync(page);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }

            return result;
        }

        public ListViewPopupPage()
        {
            Init(new PopupListViewModel());
        }

        public ListViewPopupPage(PopupListViewModel lvm)
        {
            Init(lvm);
        }

        private void Init(PopupListViewModel popupListViewModel = null)
        {
            InitializeComponent();

            this.BindingContext = popupListViewModel;

            listView.SelectedItem = ViewModel.SelectedListItem;

            listView.ItemTapped += async (sender, args) =>
            {
                if (this.listView.SelectedItem == null)
                    return;

                if (listView.SelectedItem is ListItemModel)
                {
                    ViewModel.SelectedListItem = this.listView.SelectedItem as ListItemModel;
                    // A non-selectable item is deselected again so it never stays highlighted; a
                    // selectable one closes the popup only when CheckCallBack returns true.
                    if (ViewModel.SelectedListItem.Selectable)
                    {
                        if (ViewModel.CheckCallBack(SelectionType.ListeSingleSelection))
                            await ClosePopup();
                    }
                    else
                        this.listView.SelectedItem = null;
                }
            };
        }

        protected override void OnDisappearing()
        {
            if (ViewModel != null)
                ViewModel.CleanUp();

            base.OnDisappearing();
        }

        private async void OnPositive(object sender, EventArgs e)
        {
            if (ViewModel.CheckCallBack(SelectionType.PositiveButton))
                await ClosePopup();
        }

        private async void OnNeuteral(object sender, EventArgs e)
        {
            if (ViewModel.CheckCallBack(SelectionType.NeuteralButton))
                await ClosePopup();
        }

        private async void OnNegative(object sender, EventArgs e)
        {
            // The negative button closes the popup whatever CheckCallBack returns.
            ViewModel.CheckCallBack(SelectionType.NegativeButton);

            await ClosePopup();
        }

        public async Task ClosePopup(bool animate = true)
        {
            try
            {
                // Removal happens only while this page is on the stack, so a repeated close does
                // nothing; failures are ignored.
                if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Contains(this))
                    await PopupNavigation.Instance.RemovePageAsync(this, animate);
            }
            catch
            {
            }
        }

        public async Task<Tuple<SelectionType, ListItemModel>> ShowPopup()
        {
            // ShowPopupList builds and pushes a new page on this page's view model.
            return await ListViewPopupPage.ShowPopupList(this.BindingContext as PopupListViewModel);
        }

        private double width = 0;
        private double height = 0;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called

            // Layout is redone only when the size changes; the fields start at 0, so the first
            // non-zero allocation always triggers it.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                DialogHelper.RevalidateDialogLayout(this.FrameContainer, width, height, false);
            }
        }
    }
}
