/*
 * Scans for nearby beacons in one region and exposes them as a bindable list with a selected item.
 * LoadItemsCommand runs ExecuteLoadItemsCommand, which initializes the beacon manager, fetches
 * beacons for five seconds and rebuilds BeaconPingItems one beacon at a time through
 * BeaconUtils.UpdateBeaconList. The page texts and the error alert come from the menu item's page
 * info.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Forum.Models;
using Plugin.Beacon;
using LannoLix.Common.Resources;
using LannoLix.Common.Helpers;
using System.Collections.Generic;
using LannoLix.Util.Helpers;
using LannoLix.Portable.Helpers;
using LannoLix.Models;

namespace LannoLix.Portable.ViewModels
{
    internal class BeaconRangingViewModel : BaseViewModel
    {
        BeaconRegion BeaconRegion;

        ObservableCollection<BeaconPingItem> beaconPingItems = new ObservableCollection<BeaconPingItem>();
        public ObservableCollection<BeaconPingItem> BeaconPingItems
        {
            get => beaconPingItems;
            set
            {
                beaconPingItems = value;
                OnPropertyChanged(nameof(BeaconPingItems));
            }
        }

        BeaconPingItem selectedBeaconPingItem;
        public BeaconPingItem SelectedBeaconPingItem
        {
            get => selectedBeaconPingItem;
            set
            {
                selectedBeaconPingItem = value;
                OnPropertyChanged(nameof(SelectedBeaconPingItem));
            }
        }

        Command loadItemsCommand;
        public Command LoadItemsCommand
        {
            // The command is created on first access and then reused, so bindings always see the
            // same instance.
            get => loadItemsCommand ?? (loadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand()));
        }

        public BeaconRangingViewModel(MenuItem pageItem, BeaconRegion beaconRegion)
        {
            // With no PageInfo, the title becomes empty and the other texts null. The background
            // falls back to white, and 0.7 is passed as the alpha.
            Title = pageItem.PageInfo?.PageTitle ?? string.Empty;
            Icon = pageItem.PageInfo?.PageIcon;
            BackgroundColor = ColorHelper.ColorValidateHexColorAndAlpha(pageItem.PageInfo?.PageBackgroundColor, Color.White, 0.7);
            LoadingMessage = pageItem.PageInfo?.PageLoadingMessage;
            ErrorTitle = pageItem.PageInfo?.PageErrorTitle;
            ErrorMessage = pageItem.PageInfo?.PageErrorMessage;

            BeaconRegion = beaconRegion;
        }

        async Task ExecuteLoadItemsCommand()
        {
            // IsBusy blocks overlapping scans. A second refresh made while the five-second fetch
            // is still running returns at once.
            if (IsBusy)
                return;

            IsBusy = true;

            bool error = false;

            try
            {
                // The scan runs only after the beacon manager reports StatusInitialized. Any other status is
                // shown to the user, including the status value.
                var status = await CrossBeaconManager.Instance.Initialize(true);

                if (status != BeaconInitStatus.StatusInitialized)
                {
                    await DialogUtils.DisplayAlert(TextRes.Dialog_Alert_TITLE, $"{TextRes.Dialog_Alert_Missing_Beacon_Manager_MESSAGE} {status}", TextRes.Label_OK);
                }
                else
                {
                    var beacons = await CrossBeaconManager.Instance.FetchNearbyBeacons(BeaconRegion, false, TimeSpan.FromSeconds(5));
                    // The list is cleared before it is refilled, so beacons missing from this scan
                    // disappear. The same collection instance is kept, so no PropertyChanged for
                    // BeaconPingItems is needed.
                    BeaconPingItems.Clear();
                    foreach (IBeacon beacon in beacons)
                        LannoLix.Portable.Helpers.BeaconUtils.UpdateBeaconList(beacon, BeaconPingItems);
                }
            } 
            catch
            {
                // Any exception, whether from initialization, the fetch or the status alert, is
                // only flagged here and reported after the try block with the page's error texts.
                error = true;
            }

            if (error)
            {
                await DialogUtils.DisplayAlert(ErrorTitle, ErrorMessage, TextRes.Label_OK);
            }

            // IsBusy is reset only after any alert has been awaited, so a new scan cannot start
            // while the alert is pending.
            IsBusy = false;
        }

        async Task<List<BeaconPingItem>> ParseBeaconsResponse(string beacons)
        {
            return await Task.Run(() => {
                List<BeaconPingItem> b = new List<BeaconPingItem>();
                return b;
            });
        }

        public BeaconPingItem GetBeaconPingItem(int id)
        {
            // Returns the first item with that ID, or null when none matches.
            return BeaconPingItems.FirstOrDefault(i => i.ID == id);
        }
    }
}
