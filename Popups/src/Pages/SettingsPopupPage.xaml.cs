using System;
using System.Linq;
using Plugin.SettingsPage.DataTemplates;
using Plugin.SettingsPage.Models;
using Plugin.SettingsPage.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Popups.Pages
{
    /// <summary>
    /// Popup setting page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopupPage : PopupPage
    {
        double width;
        double height;

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        protected SettingsViewModel ViewModel
        {
            get { return BindingContext as SettingsViewModel; }
            set { BindingContext = value; }
        }
        /// <summary>
        /// Gets or sets the items data template.
        /// </summary>
        /// <value>The items data template.</value>
        protected DataTemplateSelector ItemsDataTemplate { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsPopupPage"/> class.
        /// </summary>
        /// <param name="viewModel">View model.</param>
        /// <param name="dataTemplate">Data template.</param>
        public SettingsPopupPage(SettingsViewModel viewModel = null, DataTemplateSelector dataTemplate = null)
        {
            InitializeComponent();

            // The same selector is handed on to sub-setting pages, so nested pages render items
            // the same way.
            ItemsDataTemplate = dataTemplate ?? new SettingsDataTemplateSelector();

            SettingsList.GroupHeaderTemplate = new DataTemplate(typeof(Plugin.SettingsPage.ViewCells.HeaderTemplateViewCell));
            SettingsList.SeparatorColor = Color.Transparent;

            SettingsList.ItemTemplate = ItemsDataTemplate;

            // With no view model supplied, the page binds to a new SettingsViewModel, so ViewModel
            // is set before ItemsSource reads it.
            if (viewModel != null)
                ViewModel = viewModel;
            else
                ViewModel = new SettingsViewModel();

            SettingsList.ItemsSource = ViewModel.SettingsData;
        }
        /// <summary>
        /// Handles the tap.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        public virtual void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null; // disable highlight selection
        }

        /// <summary>
        /// Handles the item selected.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        public virtual void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var activatedItem = (((ListView)sender).SelectedItem as SettingsItem);
            // Only items that carry child items open a sub-page; plain items stop here.
            if (activatedItem?.Items == null || activatedItem.Items.Count == 0)
                return;

            try
            {
                // The push is not awaited, so failures after it starts are not caught here. The
                // child page gets the tapped item's children and title, plus this page's template
                // selector.
                PopupNavigation.Instance.PushAsync(new SettingsPopupPage(new SettingsViewModel(activatedItem.Items) { Title = activatedItem.Title }, ItemsDataTemplate), true);
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Raises the appearing event.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Values are refreshed on every appearance, so a return from a sub-page shows changes
            // made there.
            if (ViewModel != null && ViewModel.SettingsSectionsCount > 0)
            {
                foreach (var section in ViewModel.SettingsData)
                {
                    foreach (var item in section)
                    {
                        // Null entries inside a section are skipped.
                        item?.UpdateValue();
                    }
                }

            }
        }
        /// <summary>
        /// Tests the handler. NOT FOR PRODUCTION!!!
        /// </summary>
        /// <param name="s">Tapped object.</param>
        public virtual async void OnTapped(object s)
        {
            if (s != null)
                await DisplayAlert("Tapped", s?.ToString(), "ok");
            // The popup closes after the alert is dismissed, or at once when nothing was tapped.
            OnClose(this, null);

        }
        /// <summary>
        /// Gets the settings list view.
        /// </summary>
        /// <returns>The settings list view.</returns>
        public ListView GetSettingsListView()
        {
            return SettingsList;
        }
        /// <summary>
        /// Gets the settings item.
        /// </summary>
        /// <returns>The settings item.</returns>
        public virtual SettingsItem GetSettingsItem(string settingsKey)
        {
            // Null, empty or whitespace keys return null without searching.
            if (string.IsNullOrWhiteSpace(settingsKey))
                return null;

            SettingsItem item = null;
            foreach (var section in this.ViewModel.SettingsData)
            {
                foreach (var settingsitem in section)
                {
                    // Keys are compared exactly and case-sensitively. Items with a null key never
                    // match, and the first match in section order wins.
                    if (settingsitem.Key != null && settingsitem.Key.Equals(settingsKey))
                    {
                        item = settingsitem;
                        break;
                    }
                }

                // The inner break exits only one loop, so this check stops the outer loop too.
                if (item != null)
                    break;
            }

            return item;
        }
        /// <summary>
        /// On close the popup, called when tapped
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event argument.</param>
        private async void OnClose(object sender, EventArgs e)
        {
            // The page is removed only when it is on the popup stack, so repeated taps do not
            // throw.
            if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        /// <summary>
        /// Raises the size allocated event.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Layout passes that repeat the last size are skipped, so the width is recomputed only
            // when the page size changes.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;
                if (width > height) //Landscape
                {
                    // On a landscape tablet 1300 wide the frame gets 500; on a landscape phone 800
                    // wide it gets 400.
                    FrameContainer.WidthRequest = Device.Idiom.Equals(TargetIdiom.Tablet) ? (width / 2.6) : (width / 2);
                }
                else
                {
                    // In portrait a tablet 850 wide gets a 500 frame, while a phone uses the full
                    // width.
                    FrameContainer.WidthRequest = Device.Idiom.Equals(TargetIdiom.Tablet) ? (width / 1.7) : (width);
                }
            }
        }
    }
}
