/*
 * Startup page that shows a title, hero image and loading message while the app and a guide
 * configuration load. On appearing it first loads the app if that has not been started. For a
 * venue config it then reloads that venue's guide configuration. Otherwise it looks for a nearby
 * venue, loads its configuration if not cached, and switches the app config to it. In every case
 * it finally marks the initialization page as loaded.
 */
using System;
using Forum.Models;
using Forum.Models.AppConfig;
using FFImageLoading.Forms;
using LannoLix.Common.Controls;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.Pages;
using LannoLix.Common.Resources;
using LannoLix.Common.Views;
using LannoLix.Portable;
using LannoLix.Portable.Pages;
using LannoLix.Util.Helpers;
using Lottie.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static LannoLix.Common.Helpers.Constants;

namespace LannoLix.Common.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitializationPage : ContentListPage
    {
        /// <summary>
        /// Its Id selects the guide configuration loaded in OnAppearing.
        /// </summary>
        readonly BaseConfig Config;
        public InitializationPage(BaseConfig config)
        {
            InitializeComponent();
            GetListView().IsPullToRefreshEnabled = false;
            Config = config;
            // The title falls back from the main menu info title, to the page title, to the
            // localization name.
            string title = config.Localization?.MainMenuPage?.PageInfoTitle ?? config.Localization?.MainMenuPage?.PageTitle;
            if (string.IsNullOrWhiteSpace(title)) title = config.Localization?.Name;
            var bgDefaultColor = Color.Gray;
            // The primary color is validated, with gray as the default. The banner color is that
            // result with its alpha multiplied by 0.7.
            var bgColor = ColorHelper.ColorValidateHexColorAndAlpha(config.ColorPrimary, bgDefaultColor, 0.7);
            string pageInfoColor = ColorHelper.GetHexColorString(bgColor.MultiplyAlpha(0.7));
            var uiSettings = new PageConfig()
            {
                PageTitle = title,
                PageInfoHeroImage = config.FeatureImage,
                PageInfoColor = pageInfoColor
            };
            BindingContext = new ContentListPageViewModel(uiSettings, new Command(PageCallback));
        }

        public ContentListPageViewModel ViewModel => BindingContext as ContentListPageViewModel;

        /// <summary>
        /// Normalizes the message. For example "Loading {0}" becomes "Loading...", while "Please
        /// wait..." stays unchanged. A blank value uses TextRes.Page_Loading.
        /// </summary>
        public void UpdatePageLoading(string loading)
        {
            if (string.IsNullOrWhiteSpace(loading))
                loading = TextRes.Page_Loading;
            loading = loading.Replace("{0}", "").Trim();
            if (!loading.EndsWith("..."))
                loading += "...";
            // Pushes a LOADING placeholder through the view model's callback; nothing happens when
            // there is no view model.
            ViewModel?.PageCallback?.Execute(new EmptyModel(EmptyType.LOADING) { Description = loading });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LannoLixImpl.PageHasiOSSafeAreaOffset(this);
            // The work is queued on the main thread, so OnAppearing returns at once.
            Device.BeginInvokeOnMainThread(async () =>
            {
                LannoLixImpl.CheckIfConnectedToInternet();
                // LoadApp runs only when its task source has not been created yet.
                if (LannoLixImpl.LoadAppConfigTaskSource == null)
                    await LannoLixImpl.LoadApp();

                // Cached responses are cleared only when online, so offline runs keep cached data.
                if (LannoLixImpl.IsConnectedToInternet) LannoLixImpl.ClearGuideConfigurationResponses();

                var currentConfig = LannoLixImpl.CurrentAppConfig;
                if (currentConfig is VenueConfiguration venuConfig)
                {
                    // Any earlier load is cancelled before a fresh token is issued.
                    LannoLixImpl.loadingGuideConfigurationTask?.Cancel();
                    LannoLixImpl.loadingGuideConfigurationTask = new System.Threading.CancellationTokenSource();
                    try
                    {
                        await LannoLixImpl.LoadGuideConfiguration(Config?.Id, LannoLixImpl.loadingGuideConfigurationTask.Token, "LoadCurrentGuideConfiguration");
                        LannoLixImpl.loadingGuideConfigurationTask = null;
                    }
                    catch (Exception exCnfg)
                    {
                        // On failure the guide configuration is cleared and the error is logged as
                        // a debug message.
                        LannoLixImpl.GuideConfiguration = null;
                        LannoLixImpl.loadingGuideConfigurationTask = null;
                        LannoLixImpl.ShowDebugMessage(exCnfg.Message, DEBUG_FLAGS.APP_CONFIG | DEBUG_FLAGS.APP_ERROR, false);
                    }
                }
                else
                {
                    // The token source doubles as an in-progress flag, so a second search never
                    // starts while one runs. It is reset to null on every exit path.
                    if (LannoLixImpl.LoadNearbyVenueAndCheckLastNotificationTask == null)
                    {
                        try
                        {
                            UpdatePageLoading(LannoLixImpl.RootConfiguration.AppLocalization?.VenuesPage?.PageLoadingMessage);
                            LannoLixImpl.LoadNearbyVenueAndCheckLastNotificationTask = new System.Threading.CancellationTokenSource();
                            var nearestVenue = await LannoLixImpl.GetNearbyAppConfig(LannoLixImpl.LoadNearbyVenueAndCheckLastNotificationTask.Token);
                            if (nearestVenue != null)
                            {
                                var currentConfigKey = LannoLixImpl.CreateGuideConfigKey(nearestVenue.Id);
                                // The configuration is loaded only if no cached response data
                                // exists for that venue's key.
                                if (LannoLixImpl.GetGuideConfigurationResponse(currentConfigKey)?.Data == null)
                                    await LannoLixImpl.LoadGuideConfiguration(nearestVenue.Id, LannoLixImpl.LoadNearbyVenueAndCheckLastNotificationTask.Token, $"load nearest config {nearestVenue.Id}");
                                LannoLixImpl.LoadNearbyVenueAndCheckLastNotificationTask = null;
                                LannoLixImpl.ChangeAppConfig(nearestVenue.Id);
                            }
                            else
                                LannoLixImpl.LoadNearbyVenueAndCheckLastNotificationTask = null;
                        }
                        catch (Exception exNearby)
                        {
                            LannoLixImpl.LoadNearbyVenueAndCheckLastNotificationTask = null;
                            LannoLixImpl.ShowDebugMessage($"Get nearest venue: {exNearby.Message}", DEBUG_FLAGS.APP_CONFIG | DEBUG_FLAGS.APP_ERROR, false);
                        }
                    }
                }
                // Set after either branch, including failures.
                LannoLixImpl.IsAppInitializePageLoaded = true;
            });
        }
    }
}
