/*
 * Lists venues as ImageContentModel items. On tap, it makes sure the venue's guide configuration
 * is loaded, then switches the app to that venue through LannoLixImpl.ChangeAppConfig.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Forum.Models.AppConfig;

using LannoLix.Common;
using LannoLix.Portable;
using LannoLix.Portable.Pages;

namespace LannoLix.Common.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class VenuesListPage : ContentListPage
	{
		public VenuesListPage()
		{
			InitializeComponent();
		}

        public VenuesListPage (PageConfig pageInfo, IList<ImageContentModel> venues):base()
		{
			InitializeComponent();

            // The view model gets its own ObservableCollection copied from the venues list, so
            // later changes to that list do not reach the page. Fast scroll and pull to refresh
            // are then turned off.
            BindingContext = new ContentListPageViewModel(pageInfo)
			{
				Items = new ObservableCollection<ImageContentModel>(venues)
			};

			var pageListView = GetListView();

			pageListView.On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsFastScrollEnabled(false);
			pageListView.ItemTapped += Handle_ItemTapped;
			pageListView.IsPullToRefreshEnabled = false;
		}


		public void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var listItem = e.Item;

			var venue = listItem as ImageContentModel;

			if (venue != null)
			{
				// Taps on items that are not ImageContentModel are ignored. The work runs on the
				// main thread, and a load happens only when no stored configuration response with
				// data exists for the venue. An exception clears the list selection.
				Device.BeginInvokeOnMainThread(async () => {
					try 
					{
						IsBusy = true; 
						venue.IsBusy = true;

						var venueId = venue.Id;
						
						if(LannoLixImpl.GetGuideConfigurationResponse(LannoLixImpl.CreateGuideConfigKey(venueId))?.Data == null) 
						{
						
							// The token lives on LannoLixImpl, so a load started elsewhere cancels
							// this one. It is cleared once the load ends.
							LannoLixImpl.loadingGuideConfigurationTask?.Cancel();
							LannoLixImpl.loadingGuideConfigurationTask = new System.Threading.CancellationTokenSource();

							await LannoLixImpl.LoadGuideConfiguration(venueId,LannoLixImpl.loadingGuideConfigurationTask.Token,$"Selected venue config {venueId}");
							
							LannoLixImpl.loadingGuideConfigurationTask = null;
						}

						// When switching fails, the selection and both busy flags are reset so the
						// venue can be tapped again; on success they stay set.
						if (!LannoLixImpl.ChangeAppConfig(venue.Id))
						{
							((Xamarin.Forms.ListView)sender).SelectedItem = null;
							IsBusy = false; 
							venue.IsBusy = false;
						}
					}
					catch (Exception)
					{
						((Xamarin.Forms.ListView)sender).SelectedItem = null;
					}
				});
			}
		}
	}
}
