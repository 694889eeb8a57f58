/*
 * Developer test page whose handlers exercise the app configuration file, notifications, popups,
 * permission and settings prompts, and install links. Every config handler reads, writes or
 * deletes the same file named by Constants.APP_CONFIG_JSON_FILE through the shared FileService, so
 * one handler's output is the next one's input: the embedded save or remote save writes the file,
 * the load handler parses it and may switch the running configuration, and the delete handler
 * removes it and resets the stored timestamp. The "Show" handlers only display JSON and offer
 * sharing, and the three dialog fields hold the last dialog of each kind so a repeat tap closes it
 * before opening another.
 */
using ExtendedMap.Pages;
using Xamarin.Essentials;
using LannoLix.Common;
using LannoLix.Common.Data;
using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Common.ViewModels;
using Newtonsoft.Json;
using Plugin.CrossNotifications;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Popups;
using Popups.Models;
using Popups.Pages;
using Popups.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;


namespace LannoLix.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeveloperSettingsPage : ContentPage
    {
        /// <summary>
        /// Resolved once when the page is constructed; every load, save and delete of the config
        /// file on this page goes through this one instance.
        /// </summary>
        private IFileHelper FileService = DependencyService.Get<IFileHelper>();

        /// <summary>
        /// Last location-provider dialog opened by TestDialogLocationSettings; kept so the next tap
        /// can close it first, which keeps the same dialog from stacking on itself.
        /// </summary>
        private DialogPopupPage locationProviderdialog = null;

        /// <summary>
        /// Same role as the field above, for the dialog opened by TestDialogBetterLocationSettings.
        /// </summary>
        private DialogPopupPage betterLocationProviderdialog = null;

        /// <summary>
        /// Same role as the fields above, for the dialog opened by TestDialogBluetoothSettings.
        /// </summary>
        private DialogPopupPage bluetoothdialog = null;

        public DeveloperSettingsPage()
        {
            // Loads the compiled XAML, which creates the page's controls and attaches the handlers
            // below; it has to run before anything touches those controls.
            InitializeComponent();

            // Set after InitializeComponent, so these values take precedence over any background
            // or title given in the markup.
            BackgroundColor = Color.White;
            Title = "Developer options page";
        }

        private async Task NavigateTo(Page page)
        {
            // The current page is passed along so navigation starts from this page.
            await LannoLixImpl.NavigateToPageAsync(this, page);
        }

        /// <summary>
        /// Takes a test configuration bundled with the app, checks that it parses as an
        /// AppConfiguration, and then writes the raw JSON text to the config file, replacing
        /// whatever was stored there.
        /// </summary>
        private async void TestSaveEmbeddedAppConfig(object sender, EventArgs ev)
        {
            var testConfigFile = global::LannoLix.Common.Helpers.Constants.APP_CONFIG_JSON_FILE;
            var embeddedConfigFile = "AppConfigurationTest.json";
            var json = LannoLixImpl.GetEmbeddedJsonAppSetup(embeddedConfigFile);

            // The `is` check below fails whenever the helper gives back no AppConfiguration, so a
            // missing embedded resource and unparseable JSON both end in the same error alert.
            var appConfig = LannoLix.Common.Helpers.AppConfigHelper.DeserializeConfigJsonData<Forum.Models.AppConfig.AppConfiguration>(json);

            // test load embedded config file
            if (appConfig is Forum.Models.AppConfig.AppConfiguration)
            {
                // The original JSON string is saved rather than a re-serialized object, so the
                // file holds exactly the embedded text.
                try
                {
                    // try store embedded config file
                    await FileService.SaveTextToFileAsync(testConfigFile, json);
                    await DialogUtils.DisplayAlert("Saved", $"Saved embedded {embeddedConfigFile} to {testConfigFile}");

                }
                catch (Exception e)
                {
                    // Save failures are shown as an alert instead of escaping this async void
                    // handler, where an exception would not be observed by any caller.
                    await DialogUtils.DisplayAlert("Error Saving", e.Message);
                }
            }
            else
            {
                await DialogUtils.DisplayAlert("Error Saving", $"Failed to parse {embeddedConfigFile} or embedded file is missing");
            }
        }

        /// <summary>
        /// Downloads the remote configuration, compares its LastModified with the stored file's,
        /// and overwrites the stored file with the remote JSON only after the tester confirms.
        /// </summary>
        private async void TestSaveRemoteAppConfig(object sender, EventArgs ev)
        {
            var testConfigFile = global::LannoLix.Common.Helpers.Constants.APP_CONFIG_JSON_FILE;

            // get previous save configFile
            Forum.Models.AppConfig.AppConfiguration storedConfig = null;
            string storedAppconfigJson = "";

            // Any failure while reading or parsing the stored file is swallowed and leaves
            // storedConfig null, so the flow later shows the "New" prompt instead of the "Exist"
            // prompt.
            try
            {
                storedAppconfigJson = await FileService.LoadTextFromFileAsync(testConfigFile);
                if (LannoLix.Common.Helpers.AppConfigHelper.DeserializeConfigJsonData<Forum.Models.AppConfig.AppConfiguration>(storedAppconfigJson) is Forum.Models.AppConfig.AppConfiguration config) storedConfig = config;
            }
            catch (Exception) { }

            // get remote configuration
            ForumWebApiResponse response = new ForumWebApiResponse { AppStatus = LannoLixStatus.NotReachable };
            // The API call runs on a thread-pool task while the handler awaits it; the lambda
            // assigns the captured response variable, which is read only after the await
            // completes.
            await Task.Run(async () =>
            {
                response = await LannoLixImpl.GetWebApiManager().GetAppConfigurationAsync();
            });

            // Stays null unless the call succeeded and Data is a string; a null here goes to the
            // parse check below, which sends the flow to the failure alert when no
            // AppConfiguration comes back.
            string remoteAppConfigJson = null;
            if (response.Success)
            {
                remoteAppConfigJson = response.Data as string;
            }

            if (LannoLix.Common.Helpers.AppConfigHelper.DeserializeConfigJsonData<Forum.Models.AppConfig.AppConfiguration>(remoteAppConfigJson) is Forum.Models.AppConfig.AppConfiguration remoteConfig)
            {
                if (storedConfig != null)
                {
                    // Both timestamps are shown side by side so the tester can judge which is
                    // newer; a Negative or Neutral choice returns before the file is touched.
                    var decision = await DialogUtils.DisplayAlert("Exist, update?", $"Remote updated: {remoteConfig.LastModified}\nLocal updated: {storedConfig.LastModified}", "Update", "Cancel");
                    if (decision == SelectionType.Negative || decision == SelectionType.Neutral)
                    {
                        return;
                    }
                }
                else
                {
                    // With no readable local file, the local side of the comparison comes from the
                    // AppConfigLastUpdated setting instead, which TestDeleteAppConfig resets to
                    // DateTime.MinValue.
                    var decision = await DialogUtils.DisplayAlert("New, update?", $"Remote updated: {remoteConfig.LastModified}\nLocal updated: {LannoLix.Util.Helpers.Settings.AppConfigLastUpdated}", "Overwrite", "Cancel");
                    if (decision == SelectionType.Negative || decision == SelectionType.Neutral)
                    {
                        return;
                    }
                }

                // overwrite stored configFile
                try
                {
                    // try store newest config file
                    await FileService.SaveTextToFileAsync(testConfigFile, remoteAppConfigJson);
                    // The remote JSON text is written unchanged, so a later TestLoadAppConfig
                    // parses exactly what the server returned.
                    await DialogUtils.DisplayAlert("Saved", $"Saved remote ConfigFile to {testConfigFile}");

                }
                catch (Exception e)
                {
                    await DialogUtils.DisplayAlert("Error Saving", e.Message);
                }
            }
            else
            {
                await DialogUtils.DisplayAlert("Error Saving", "Failed to parse remote ConfigFile");
            }
        }

        /// <summary>
        /// Loads the stored config file and compares its Version with the running root
        /// configuration's Version to decide which prompt, if any, to show.
        /// </summary>
        private async void TestLoadAppConfig(object sender, EventArgs ev)
        {
            var testConfigFile = global::LannoLix.Common.Helpers.Constants.APP_CONFIG_JSON_FILE;

            string json = null;
            // Typed as object so one variable can carry either the parsed AppConfiguration or the
            // exception from loading; the type checks below choose the branch from whichever it
            // holds.
            object config = null;
            try
            {
                json = await FileService.LoadTextFromFileAsync(testConfigFile);
            }
            catch (Exception e)
            {
                // Kept so the error alert can show the reason; a later successful parse would
                // replace it, but when loading throws json stays null and no parse happens.
                config = e;
            }

            // test load config file
            if (!string.IsNullOrWhiteSpace(json)) config = LannoLix.Common.Helpers.AppConfigHelper.DeserializeConfigJsonData<Forum.Models.AppConfig.AppConfiguration>(json);
            // Traced cases: the read throws, so config is the Exception and the alert shows its
            // message; the file is empty or blank, so parsing is skipped, config stays null and
            // the generic alert shows.
            if (config is Forum.Models.AppConfig.AppConfiguration)
            {
                var appConfig = config as Forum.Models.AppConfig.AppConfiguration;

                // Temp message, for testing
                if (appConfig.Version == LannoLixImpl.RootConfiguration.Version)
                {
                    var popup = new PopupDialogViewModel
                    {
                        Title = $"AppConfig Loaded",
                        Subtitle = $"File Version {appConfig.Version} / App Version {LannoLixImpl.RootConfiguration.Version}",
                        Message = "Switch to this AppConfig now",
                        LabelNegativeButton = "Cancel",
                        LabelPositiveButton = "Switch",
                    };

                    var dialogResult = await DialogPopupPage.ShowPopupDialog(popup);
                    if (dialogResult == SelectionType.Positive)
                    {
                        // Receives the raw json string rather than the parsed object, with a
                        // default token that can never be cancelled.
                        LannoLixImpl.UpdateCurrentAppConfiguration(default(System.Threading.CancellationToken),
                            json);
                    }
                }
                else if (appConfig.Version > LannoLixImpl.RootConfiguration.Version)
                {
                    var popup = new PopupDialogViewModel
                    {
                        Title = $"AppConfig Error",
                        Subtitle = $"File Version {appConfig.Version} / App Version {LannoLixImpl.RootConfiguration.Version}",
                        Message = "Update App to load this configuration (Testing with Must App)",
                        LabelNegativeButton = "Cancel",
                        LabelPositiveButton = "Update",
                    };

                    var dialogResult = await DialogPopupPage.ShowPopupDialog(popup);
                    if (dialogResult == SelectionType.Positive)
                    {
                        // The install page is reached by appending "/installapp" to the root
                        // configuration's BaseUrl.
                        LannoLixImpl.OpenUrlInBrowser(LannoLixImpl.RootConfiguration.BaseUrl + "/installapp");
                    }
                }
            }
            else if (config is Exception)
            {
                var e = config as Exception;
                await DialogUtils.DisplayAlert("Error Loading", $"Failed to load and parse {testConfigFile} with Error: {e.Message}");
            }
            else
            {
                await DialogUtils.DisplayAlert("Error Loading", $"Failed to load and parse {testConfigFile}");
            }
        }

        /// <summary>
        /// Deletes the stored config file and reports whether DeleteFile returned true.
        /// </summary>
        private async void TestDeleteAppConfig(object sender, EventArgs ev)
        {
            var testConfigFile = global::LannoLix.Common.Helpers.Constants.APP_CONFIG_JSON_FILE;

            if (FileService.DeleteFile(testConfigFile))
            {
                // Cleared on success so the "New, update?" prompt in TestSaveRemoteAppConfig no
                // longer shows a timestamp for the deleted file.
                LannoLix.Util.Helpers.Settings.AppConfigLastUpdated = DateTime.MinValue;
                await DialogUtils.DisplayAlert("Deleted File", testConfigFile);
            }
            else
            {
                await DialogUtils.DisplayAlert("Error Deleting", testConfigFile);
            }
        }

        /// <summary>
        /// Posts one notification for each of three types with fixed ids 100, 101 and 102; each is
        /// cancelled by the same id and type before it is shown, so a repeated tap clears the
        /// earlier one first.
        /// </summary>
        private void TestNotification(object sender, EventArgs e)
        {
            CrossPlatformNotifications.Current.Cancel(100, type: NotificationType.CheckedIn);
            CrossPlatformNotifications.Current.Show(new Plugin.CrossNotifications.BaseNotification(id: 100, type: NotificationType.CheckedIn)
                .SetTitle("Test App Notification")
                .SetBody("Notification App Text")
                .SetIcon(LannoLixImpl.GetNotificationIcon(NotificationType.CheckedIn)));

            CrossPlatformNotifications.Current.Cancel(101, type: NotificationType.Geotag);
            CrossPlatformNotifications.Current.Show(new Plugin.CrossNotifications.BaseNotification(id: 101, type: NotificationType.Geotag)
                .SetTitle("Test Beacon Notification")
                .SetBody("Notification Beacon Text")
                .SetIcon(LannoLixImpl.GetNotificationIcon(NotificationType.Geotag)));

            CrossPlatformNotifications.Current.Cancel(102, type: NotificationType.Geofence);
            CrossPlatformNotifications.Current.Show(new Plugin.CrossNotifications.BaseNotification(id: 102, type: NotificationType.Geofence)
                .SetTitle("Test Geofence Notification")
                .SetBody("Notification Geofence Text")
                .SetIcon(LannoLixImpl.GetNotificationIcon(NotificationType.Geofence)));

        }

        /// <summary>
        /// Shows a three-button popup and then echoes the returned SelectionType name in a native
        /// alert, so the tester can see which button maps to which value.
        /// </summary>
        private async void TestAlertDialog(object sender, EventArgs e)
        {
            var popup = new PopupDialogViewModel
            {
                Title = "Developer Settings",
                Subtitle = "Debug Mode",
                Message = "This page is for development testing, this is a test dialog",
                LabelNegativeButton = "Close",
                LabelNeuteralButton = "Tester",
                LabelPositiveButton = "Developer",
            };

            var dialogResult = await DialogPopupPage.ShowPopupDialog(popup);
            await DisplayAlert("Result", dialogResult.ToString(), "Dialog button test");
        }

        private async void TestMap(object sender, EventArgs e)
        {
            // Opens the map page through NavigateTo, so this page is the origin of the navigation.
            await NavigateTo(new MapContentViewPage());
        }

        /// <summary>
        /// Shows a snackbar with an action button; ShowSnackbar returns a value that is compared
        /// with the ActionId string, and a match means the tester tapped the action.
        /// </summary>
        private async void TestSnackbarLocationSettings(object sender, EventArgs e)
        {
            var actionId = "AppSettingsTap";
            var result = await SnackBarPopupPage.ShowSnackbar(new PopupSnackBarViewModel
            {
                ActionId = actionId,
                Message = "Need Always Location permission",
                Icon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NEARBY_POINT),
                DismissTimeInMilli = 5000,
                FillColor = "Green",
                TextColorActionButton = "White",
                TextColorMessage = "White",
                LabelActionButton = TextRes.Label_OK,
            });

            if (actionId.Equals(result))
            {
                // When the platform service reports it could not open the location settings page,
                // a platform-specific fallback is shown: a task-list popup on iOS and an alert on
                // other platforms.
                if (!DependencyService.Get<IAppDependencyService>().RequestLocationSettingsPage())
                {
                    if (Device.RuntimePlatform.Equals(Device.iOS))
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(DialogUtils
                            .iOSEnableLocationTaskListDialog());
                    }
                    else
                    {
                        await DialogUtils.DisplayAlert("Android Location Setting",
                            "TODO: create a dialog that explains to the user how to open location settings", "");
                    }
                }
            }
        }

        private async void TestDialogLocationSettings(object sender, EventArgs e)
        {
            // The previous dialog is closed before the field is replaced, so only one location
            // dialog from this page is open at a time.
            if (locationProviderdialog != null) await locationProviderdialog.ClosePopup(false);

            locationProviderdialog = DialogUtils.EnableLocationDialog();
            // Showing is guarded because the helper's result is checked for null here, and it is
            // dispatched to the main thread because showing a popup is UI work.
            if (locationProviderdialog != null) Device.BeginInvokeOnMainThread(async () =>
            {
                await locationProviderdialog.ShowPopup(true);
            });
        }

        private async void TestDialogBetterLocationSettings(object sender, EventArgs e)
        {
            // Same close-then-replace sequence as TestDialogLocationSettings, for the
            // better-location-provider dialog.
            if (betterLocationProviderdialog != null) await betterLocationProviderdialog.ClosePopup(false);

            betterLocationProviderdialog =
                DialogUtils.BetterLocationProviderRequiredDialog();
            // This handler shows the new dialog without a null check on the helper's result.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await betterLocationProviderdialog.ShowPopup(true);
            });
        }

        private async void TestDialogBluetoothSettings(object sender, EventArgs e)
        {
            // Same close-then-replace sequence as above, for the Bluetooth dialog.
            if (bluetoothdialog != null) await bluetoothdialog.ClosePopup(false);

            bluetoothdialog = DialogUtils.BluetoothRequiredDialog();
            // This handler also shows the new dialog without a null check.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await bluetoothdialog.ShowPopup(true);
            });
        }

        private async void TestCroutonMessage(object sender, EventArgs e)
        {
            // Pushes a crouton with a red fill and the localized "no content found nearby" text.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(
                new CroutonPopupPage(new PopupCroutonViewModel
                { Message = TextRes.Status_message_no_content_found_nearby, FillColor = "#F00" }));
        }

        private async void TestLocationPermissionMessage(object sender, EventArgs e)
        {
            // The current location permission status is shown as its enum name, with a green fill
            // for Granted and red for every other status.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(
                new CroutonPopupPage(new PopupCroutonViewModel
                { Message = status.ToString(), FillColor = status == PermissionStatus.Granted ? "Green" : "Red" }));
        }

        private void TestPermissionDeniedDialog(object sender, EventArgs e)
        {
            // The Android message is the default, and iOS swaps in its own message before the
            // app-settings dialog is built.
            var dialogText = TextRes.Android_Dialog_app_location_permission_settings_MESSAGE;

            if (Device.RuntimePlatform.Equals(Device.iOS)) dialogText = TextRes.iOS_Dialog_check_location_settings_MESSAGE;

            var appSettingsdialog = DialogUtils.OpenAppSettingsDialog(TextRes.Dialog_Location_Permission_Title, dialogText);

            // The dialog is shown on the main thread, and this handler returns before it appears.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await appSettingsdialog.ShowPopup(true);
            });
        }

        /// <summary>
        /// Reports whether the venue localization has a games page and whether the guide says games
        /// are available.
        /// </summary>
        private void CheckGame(object sender, EventArgs e)
        {
            var hasGamePage = false;
            var isGamesAvailable = false;
            // Only a VenueConfiguration sets the two flags; for any other config both stay false,
            // so the "Org" alert always shows false for both.
            if (LannoLixImpl.GetCurrentAppConfig() is VenueConfiguration v)
            {
                hasGamePage = v.VenueLocalization?.GamesPage != null;
                isGamesAvailable = LannoLixImpl.GuideConfiguration?.GamesAreAvailable ?? false;
                DialogUtils.DisplayAlert("Venue Game Info", $"Has Game Page: {hasGamePage}\nAre Games Available: {isGamesAvailable}", "");
            }
            else
            {
                DialogUtils.DisplayAlert("Org Game Info", $"Has Game Page:{hasGamePage}\nAre Games Available: {isGamesAvailable}", "");
            }
        }

        /// <summary>
        /// Shows the embedded app configuration JSON and offers to share it.
        /// </summary>
        private void ShowEmbeddedAppConfiguration(object sender, EventArgs e)
        {
            // Read on the calling thread before the UI work is dispatched; a null result is shown
            // as an empty message rather than passed on.
            var embeddedConfigJson = LannoLixImpl.GetEmbeddedJsonAppSetup();

            Device.BeginInvokeOnMainThread(async () =>
            {
                // The try sits inside the lambda because BeginInvokeOnMainThread gives this
                // handler no way to observe exceptions thrown there.
                try
                {
                    var result = await DialogUtils.DisplayAlert("Embedded App Configuration", embeddedConfigJson ?? "",
                        TextRes.Label_Action_Item_Share, TextRes.Label_CANCEL);

                    if (result == SelectionType.Positive)
                    {
                        await CrossShare.Current.Share(new ShareMessage
                        {
                            Text = embeddedConfigJson,
                            Title = $"{TextRes.Label_Action_Item_Share}: Embedded App Configuration"
                        });
                    }
                }
                catch (Exception exception)
                {
                    await DialogUtils.DisplayAlert("Error", exception.Message ?? "", "");
                }
            });
        }

        /// <summary>
        /// Shows the stored config file's JSON with a share option; loading, display and the error
        /// path all run inside one main-thread lambda.
        /// </summary>
        private void ShowStoredAppConfiguration(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var testConfigFile = global::LannoLix.Common.Helpers.Constants.APP_CONFIG_JSON_FILE;

                    string json = null;
                    // Holds the load exception's message so it can be appended to the "no file
                    // stored" alert; it stays empty when the file loaded but was blank.
                    string error = string.Empty;
                    
                    try
                    {
                        json = await FileService.LoadTextFromFileAsync(testConfigFile);
                    }
                    catch (Exception exception)
                    {
                        error = exception.Message;
                    }

                    // An empty or whitespace file is treated the same as a missing one.
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        var result = await DialogUtils.DisplayAlert("Stored App Configuration", json ?? "",
                            TextRes.Label_Action_Item_Share, TextRes.Label_CANCEL);

                        if (result == SelectionType.Positive)
                        {
                            await CrossShare.Current.Share(new ShareMessage
                            {
                                Text = json,
                                Title = $"{TextRes.Label_Action_Item_Share}: Stored App Configuration"
                            });
                        }
                    }
                    else
                    {
                        await DialogUtils.DisplayAlert("Error", $"no file stored for {testConfigFile}\n\n{error}", "");
                    }
                }
                catch (Exception exception)
                {
                    await DialogUtils.DisplayAlert("Error", exception.Message ?? "", "");
                }
            });
        }

        /// <summary>
        /// Fetches the guide configuration response stored under the current guide key and shows
        /// its JSON.
        /// </summary>
        private void ShowCurrentGuideConfiguration(object sender, EventArgs e)
        {
            var response =
                LannoLixImpl.GetGuideConfigurationResponse(LannoLixImpl.GetCurrentGuideConfigKey());
            var dataResult = response?.Data;
            // Only a string Data is shown; a null response, null Data or non-string Data ends the
            // handler without any message.
            if (dataResult is string guideConfigJson)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        var result = await DialogUtils.DisplayAlert("Current Guide Configuration",
                            guideConfigJson ?? "", TextRes.Label_Action_Item_Share, TextRes.Label_CANCEL);

                        if (result == SelectionType.Positive)
                        {
                            await CrossShare.Current.Share(new ShareMessage
                            {
                                Text = guideConfigJson,
                                Title = $"{TextRes.Label_Action_Item_Share}: Current Guide Configuration"
                            });
                        }
                    }
                    catch (Exception exception)
                    {
                        await DialogUtils.DisplayAlert("Error", exception.Message ?? "", "");
                    }
                });
            }
        }

        /// <summary>
        /// Loads the cached guide configuration for the current app configuration and shows it with
        /// a share option.
        /// </summary>
        private void ShowCachedGuideConfiguration(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var currentAppConfig =
                        LannoLixImpl.CurrentAppConfig;
                    // The cache file name is the guide key built from the current config's Id plus
                    // ".json"; with no current config, the key is built from a null Id.
                    var fileName = LannoLixImpl.CreateGuideConfigKey(currentAppConfig?.Id) + ".json";
                    var cashedGuideConfig = await LannoLixImpl.LoadJsonConfigFromCache(fileName);

                    if (!string.IsNullOrWhiteSpace(cashedGuideConfig))
                    {
                        var result = await DialogUtils.DisplayAlert("Cached Guide Configuration",
                            cashedGuideConfig ?? "", TextRes.Label_Action_Item_Share, TextRes.Label_CANCEL);

                        if (result == SelectionType.Positive)
                        {
                            await CrossShare.Current.Share(new ShareMessage
                            {
                                Text = cashedGuideConfig,
                                Title = $"{TextRes.Label_Action_Item_Share}: Cached Guide Configuration"
                            });
                        }
                    }
                    else
                    {
                        await DialogUtils.DisplayAlert("Error", $"no file stored for {fileName}", "");
                    }
                }
                catch (Exception exception)
                {
                    await DialogUtils.DisplayAlert("Error", exception.Message ?? "", "");
                }
            });
        }

        /// <summary>
        /// Pushes the iOS location-services task list popup directly, without the settings-page
        /// attempt that TestSnackbarLocationSettings makes first.
        /// </summary>
        private async void TestiOS11LocationServiceDialog(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(DialogUtils
                .iOSEnableLocationTaskListDialog());
        }

        /// <summary>
        /// Pushes the iOS Bluetooth task list popup directly.
        /// </summary>
        private async void TestiOS11BluetoothDialog(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(DialogUtils
                .iOSEnableBluetoothTaskListDialog());
        }

        /// <summary>
        /// When power save mode is on, shows a snackbar whose tap is routed to OnTapped; otherwise
        /// shows a crouton saying it is off.
        /// </summary>
        private async void TestDialogPowerSaveSettings(object sender, EventArgs e)
        {
            if (DependencyService.Get<IAppDependencyService>().IsPowerSaveModeEnabled())
            {
                // The ActionId "PowerSaveTap" is what OnTapped switches on, so the two strings
                // have to stay identical.
                var snackbarPage = new SnackBarPopupPage(new PopupSnackBarViewModel
                {
                    ActionId = "PowerSaveTap",
                    Message = Device.RuntimePlatform.Equals(Device.iOS) ? TextRes.Dialog_Alert_TurnOffPowerSaveMessageiOS : TextRes.Dialog_Alert_TurnOffPowerSaveMessageAndroid,
                    Icon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_SETTINGS),
                    DismissTimeInMilli = 5000,
                    FillColor = "Red",
                    TextColorActionButton = "White",
                    TextColorMessage = "White",
                    LabelActionButton = TextRes.Label_OK,
                    CallBackDelegate = OnTapped
                });

                // Only the push is dispatched to the main thread, and the handler does not wait
                // for it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(snackbarPage);
                });
            }
            else
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(
                    new CroutonPopupPage(new PopupCroutonViewModel
                    { Message = "Power savings is off" }));
            }
        }

        /// <summary>
        /// Receives the tapped action identifier from the snackbar callback and turns it into a
        /// string for the switch below.
        /// </summary>
        void OnTapped(object s)
        {
            var actionTapped = s.ToString();
            switch (actionTapped)
            {
                // Only this action is handled; any other value falls through the switch and does
                // nothing.
                case "PowerSaveTap":
                    DependencyService.Get<IAppDependencyService>().RequestIgnoreBatteryOptimalization();
                    break;
            }
        }

        /// <summary>
        /// Opens the update install page in the browser, preferring the platform-specific URL from
        /// AppRequiresUpdate whenever that URL is non-blank.
        /// </summary>
        private async void TestInstallFromBrowser(object sender, EventArgs e)
        {
            var updateAppUrl = "http://guide.forum.example//installapp";
            if (Device.RuntimePlatform.Equals(Device.Android) && !string.IsNullOrWhiteSpace(LannoLixImpl.AppRequiresUpdate?.UpdateAppUrlAndroid))
                updateAppUrl = LannoLixImpl.AppRequiresUpdate.UpdateAppUrlAndroid;
            else if (Device.RuntimePlatform.Equals(Device.iOS) && !string.IsNullOrWhiteSpace(LannoLixImpl.AppRequiresUpdate?.UpdateAppUrliOS))
                updateAppUrl = LannoLixImpl.AppRequiresUpdate.UpdateAppUrliOS;

            // CanOpenAsync is checked first, so a URI the device cannot handle ends in an alert
            // naming the platform and URL instead of a launch attempt.
            if (await Launcher.CanOpenAsync(new Uri(updateAppUrl)))
                await Browser.OpenAsync(new Uri(updateAppUrl));
            else
                await DialogUtils.DisplayAlert("Can't Open Browser for:", $"{Device.RuntimePlatform} -> {updateAppUrl}");
        }

        /// <summary>
        /// Builds a store link for the platform: a market scheme on Android, an itms-apps link on
        /// iOS, and the BaseUrl install page on every other platform.
        /// </summary>
        private async void TestInstallFromStore(object sender, EventArgs e)
        {
            var updateAppUrl = LannoLixImpl.RootConfiguration?.BaseUrl + "/installapp";
            var appId = "YOUR_ANDROID_APP_ID";
            if (Device.RuntimePlatform == Device.Android)
                updateAppUrl = "market://details?id="+appId;
            else if (Device.RuntimePlatform == Device.iOS)
            {
                appId = "YOUR_IOS_APP_ID";
                updateAppUrl = "itms-apps://itunes.apple.com/app/id"+appId;
            }

            // The URI goes to the system launcher rather than the in-app browser, so a store
            // scheme can open the platform's store app.
            if (await Launcher.CanOpenAsync(new Uri(updateAppUrl)))
                await Launcher.OpenAsync(new Uri(updateAppUrl));
            else
                await DialogUtils.DisplayAlert("Can't Open Store for:", $"{Device.RuntimePlatform} -> {updateAppUrl}");
        }
    }
}
