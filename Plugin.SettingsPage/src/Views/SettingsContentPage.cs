/*
 * Shows grouped settings in a list whose view model is the page's binding context. Selecting an
 * item that has child items pushes another page of this type for those children and reuses the
 * same template selector, so nested pages render alike. Each time the page appears, every item's
 * value is refreshed. Size changes set the list width from orientation and device idiom.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SettingsPage.ViewModels;
using Plugin.SettingsPage.Models;

namespace Plugin.SettingsPage.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsContentPage : ContentPage
    {
        /// <summary>
        /// Last allocated size; both start at zero, so the first real allocation always counts as a
        /// change.
        /// </summary>
        double width = 0;
        double height = 0;
        /// <summary>
        /// Returns null if BindingContext is replaced with an object of another type.
        /// </summary>
        protected SettingsViewModel ViewModel
        {
            get { return BindingContext as SettingsViewModel; }
            set { BindingContext = value; }
        }
        protected DataTemplateSelector ItemsDataTemplate { get; set; }
        public SettingsContentPage(SettingsViewModel viewModel = null, DataTemplateSelector dataTemplate = null)
		{
			InitializeComponent();
            // With no selector given, the default settings selector is used; this same selector is
            // later handed to child pages.
            ItemsDataTemplate = dataTemplate ?? new DataTemplates.SettingsDataTemplateSelector();
            SettingsList.GroupHeaderTemplate = new DataTemplate(typeof(ViewCells.HeaderTemplateViewCell));
            SettingsList.SeparatorColor = Color.Transparent;
            SettingsList.ItemTemplate = ItemsDataTemplate;
            if (viewModel != null) ViewModel = viewModel;
            else ViewModel = new SettingsViewModel();
            // The list is bound to the view model's own collection, so items added to it later
            // show up without resetting ItemsSource.
            SettingsList.ItemsSource = ViewModel.SettingsData;
        }
        /// <summary>
        /// Handles the item tapped event
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public virtual void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// Handles item selected event
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public virtual void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Only items with at least one child item open a new page; plain items stop here.
            var item = ((ListView)sender).SelectedItem as SettingsItem;
            if (item == null || item.Items == null || item.Items.Count <= 0)
                return;
            try
            {
                // The child page gets a new view model wrapping the item's own child collection,
                // titled after the item.
                Navigation.PushAsync(new SettingsContentPage(new Plugin.SettingsPage.ViewModels.SettingsViewModel(item.Items) { Title = item.Title }, ItemsDataTemplate));
            }
            catch (Exception ex) 
            {
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (ViewModel != null && ViewModel.SettingsSectionsCount > 0)
            {
                foreach (var section in ViewModel.SettingsData)
                {
                    foreach (var item in section)
                    {
                        // This runs on every appearance, including a return from a child page, so
                        // values changed there are read again; null items are skipped.
                        item?.UpdateValue();
                    }
                }
            }
        }
        /// <summary>
        /// Shows an alert with the object's text; a null argument shows nothing.
        /// </summary>
        public virtual async void OnTapped(object s)
        {
            if (s != null)
            await DisplayAlert("Tapped", s?.ToString(), "ok");
        }
        public ListView GetSettingsListView()
        {
            return SettingsList;
        }
        /// <summary>
        /// Scans sections in order and returns the first item whose key is an ordinal,
        /// case-sensitive match for settingsKey. A blank key or no match returns null.
        /// </summary>
        public virtual SettingsItem GetSettingsItem(string settingsKey)
        {
            if (string.IsNullOrWhiteSpace(settingsKey))
                return null;
            SettingsItem foundItem = null;
            if (foundItem == null) 
            {
                foreach (var section in ViewModel.SettingsData)
                {
                    foreach (var item in section)
                    {
                        if (item.Key != null && item.Key.Equals(settingsKey))
                        {
                            foundItem = item;
                            break;
                        }
                    }
                    if (foundItem != null) 
                    {
                        break;
                    }
                }
            }
            return foundItem;
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // A page can be allocated the same size many times; comparing with the cached size
            // skips setting the width again.
            if (width != this.width || height != this.height) 
            {
                this.width = width;
                this.height = height;
                // Portrait tablets get width/1.2 and portrait phones the full width. Landscape
                // tablets get width/1.5 and landscape phones width/1.2, so a 1200×800 landscape
                // tablet gets a width of 800.
                if (height > width) 
                {
                    SettingsList.WidthRequest = Device.Idiom == TargetIdiom.Tablet ? width / 1.2 : width;
                } 
                else 
                {
                    SettingsList.WidthRequest = Device.Idiom == TargetIdiom.Tablet ? width / 1.5 : width / 1.2;
                }
            }
        }
    }
}
