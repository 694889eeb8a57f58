/*
 * Shows beacon ranging results from a BeaconRangingViewModel built from the given menu item and
 * region. Tapping a row shows an alert with a link built from the beacon, the configured base URL
 * and the device id. On appearing, the page starts the first load only when the list is empty,
 * more items can load and no load is running.
 */
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Portable.Helpers;
using LannoLix.Portable.ViewModels;
using LannoLix.Util.Helpers;
using Plugin.Beacon;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoLix.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BeaconPage : ContentPage
    {
        BeaconRangingViewModel ViewModel
        {
            // Yields null if the binding context is not a BeaconRangingViewModel, which
            // OnAppearing checks for.
            get { return BindingContext as BeaconRangingViewModel; }
        }

        public BeaconPage(MenuItem item, BeaconRegion beaconRegion)
        {
            InitializeComponent();

            BindingContext = new BeaconRangingViewModel(item, beaconRegion);

            listView.ItemTapped += (sender, args) =>
            {
                // Taps that leave no selected item are ignored, so no link is built for a missing
                // beacon.
                if (listView.SelectedItem == null)
                {
                    return;
                }

                DialogUtils.DisplayAlert("Selected Beacon", BeaconUtils.GetBeaconLink(listView.SelectedItem as BeaconPingItem, LannoLixImpl.RootConfiguration.BaseUrl, Settings.DeviceId));

                listView.SelectedItem = null;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModel != null)
            {
                if (ViewModel.CanLoadMore && !ViewModel.IsBusy)
                {
                    // The empty-list check stops a return to this page from reloading items that
                    // are already shown.
                    if (ViewModel.BeaconPingItems.Count == 0)
                    {
                        ViewModel.LoadItemsCommand.Execute(null);
                    }
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
