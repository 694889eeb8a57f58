/*
 * A landing page whose tap handler dispatches action names to the language and audience pickers,
 * to guide configuration loading with retry, to app store or install links, and to the exhibitions
 * page. A busy flag on the view model drops taps while one is being handled. A cancellation source
 * held by the page lets OnDisappearing stop a configuration load that is still in flight.
 */
using System;
using System.Threading;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LannoLix.Portable;
using LannoLix.Portable.Views;
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.BeaconGuide;

namespace LannoLix.Common.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class LandingPage : VPLayoutContentPage
    {
		/// <summary>
		/// Replaced on each configuration load, and the previous source is cancelled first, so only
		/// the latest load keeps running.
		/// </summary>
		public CancellationTokenSource loadingGuideConfigurationTask;

		public LandingPage ()
        {
            InitializeComponent ();
        }

		public LandingPage(VPLayoutViewModel viewModel) : base(viewModel, true)
        {
            InitializeComponent();
        }

		/// <summary>
		/// The busy check and set happen before the first await, so a second tap during a dialog or
		/// load returns at once. Unknown action names just clear the busy flag.
		/// </summary>
		public override async void OnTapped(object s)
		{
			if (ViewModel.IsBusy)
				return;
			
			ViewModel.IsBusy = true;

			switch ((string)s)
			{
				case "TapActionLanguageDialog":
					if(LannoLixImpl.IsLanguageSelectionAvailable())
					{
						// The icon changes only when the dialog reports a change; an empty symbol
						// URL falls back to the embedded language icon.
						if (await GuideContentHelper.ShowAllContentLanguagesDialog()) 
						{
							var contentLanguageSymbol = GuideContentHelper.SetSymbolParameters(LannoLixImpl.ContentLanguage?.Symbol,Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
							ViewModel.ContentLanguageImage = string.IsNullOrWhiteSpace(contentLanguageSymbol) ? EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_LANGUAGE) : contentLanguageSymbol;
						}
					}
				break;

				case "TapActionAudienceDialog":
					if (LannoLixImpl.IsAudienceSelectionAvailable())
					{
						// Same pattern as the language dialog, with the embedded audience icon as
						// the fallback.
						if (await GuideContentHelper.ShowAllContentAudienceDialog())
						{
							var contentAudienceSymbol = GuideContentHelper.SetSymbolParameters(LannoLixImpl.ContentAudience?.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
							ViewModel.ContentAudienceImage = string.IsNullOrWhiteSpace(contentAudienceSymbol) ? EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_AUDIENCE) : contentAudienceSymbol;
						}
					}
				break;

				case "TapActionCheckConfiguration":

					// When a configuration is already loaded, no load runs; only the main app
					// config is initialised.
					if (LannoLixImpl.GuideConfiguration != null)
					{
						LannoLixImpl.InitMainAppConfig();
						break;
					}

					loadingGuideConfigurationTask?.Cancel();
					loadingGuideConfigurationTask = new CancellationTokenSource();

					try
					{
						Forum.Models.Guide.Configuration config = await LannoLixImpl.LoadGuideConfiguration(LannoLixImpl.CurrentAppConfig?.Id, loadingGuideConfigurationTask.Token, "LandingPage");
						if (config != null)
                        {
							// assure that the other resources are beeing loaded in any case
							LannoLixImpl.InitMainAppConfig();
							break;
                        }

						// A null configuration shows the status dialog for the stored response of
						// this app config. Choosing retry clears the busy flag and re-enters
						// OnTapped, which sets the flag again before its first await. Returning
						// here stops this call from clearing the flag the new call now holds.
						var result = await LannoLixImpl.DisplayStatusDialogAsync(LannoLixImpl.GetGuideConfigurationResponse(LannoLixImpl.CreateGuideConfigKey(LannoLixImpl.CurrentAppConfig.Id)));
						if (result != null && result.Retry)
						{
							ViewModel.IsBusy = false;
							OnTapped("TapActionCheckConfiguration");
							return;
						}

					}
					catch (Exception e)
					{
						// Failures during the load or the dialog are only reported as an API debug
						// message.
						LannoLixImpl.ShowDebugMessage(e.Message,Constants.DEBUG_FLAGS.API);
					}
					break;

				case "TapActionGoToAppStore":

					// The default target is the base URL plus /installapp, and a non-blank
					// platform URL from AppRequiresUpdate replaces it on Android or iOS. A target
					// under the base URL opens in the browser. Anything else goes to the system
					// launcher if it can open it; otherwise the default install link opens in the
					// browser.
					var updateAppUrl = LannoLixImpl.RootConfiguration?.BaseUrl + "/installapp";

					if (Device.RuntimePlatform.Equals("Android") && !string.IsNullOrWhiteSpace(LannoLixImpl.AppRequiresUpdate?.UpdateAppUrlAndroid))
						updateAppUrl = LannoLixImpl.AppRequiresUpdate.UpdateAppUrlAndroid;
					else if (Device.RuntimePlatform.Equals("iOS") && !string.IsNullOrWhiteSpace(LannoLixImpl.AppRequiresUpdate?.UpdateAppUrliOS))
						updateAppUrl = LannoLixImpl.AppRequiresUpdate.UpdateAppUrliOS;

					if (updateAppUrl.StartsWith(LannoLixImpl.RootConfiguration?.BaseUrl))
					{
						LannoLixImpl.OpenUrlInBrowser(updateAppUrl);
						break;
					}

					if (await Xamarin.Essentials.Launcher.CanOpenAsync(new Uri(updateAppUrl)))
					{
						await Xamarin.Essentials.Launcher.OpenAsync(new Uri(updateAppUrl));
						break;
					}

					LannoLixImpl.OpenUrlInBrowser(LannoLixImpl.RootConfiguration?.BaseUrl + "/installapp");
					break;

				case "TapActionExhibitionPage":

					// Navigation happens only for a venue configuration that defines an
					// exhibitions page.
					if (LannoLixImpl.CurrentAppConfig is VenueConfiguration)
					{
						var venueConfig = LannoLixImpl.CurrentAppConfig as VenueConfiguration;

						var pageinfo = venueConfig.VenueLocalization.ExhibitionsPage;
						if (pageinfo != null)
							await LannoLixImpl.NavigateToPageAsync(this, new ExhibitionsPage(pageinfo), null, true, true, true);
					}
				break;

				case "TapActionMapPage":
					LannoLixImpl.ShowDebugMessage("Map Page not implemented", Constants.DEBUG_FLAGS.WARNING);
				break;

				case "TapActionInfoDialog":
				case "TapActionInfoPage":
					LannoLixImpl.ShowDebugMessage("Info Page not implemented",Constants.DEBUG_FLAGS.WARNING);
				break;
			}

			ViewModel.IsBusy = false;
		}

		protected override void OnDisappearing()
        {
            // Cancels any configuration load still running when the page goes away.
            loadingGuideConfigurationTask?.Cancel();
            
			base.OnDisappearing();
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Re-enables the main menu swipe gesture each time the page appears.
			LannoLixImpl.IsMainMenuSwipeGestureAwailable = true;
		}
	}
}
