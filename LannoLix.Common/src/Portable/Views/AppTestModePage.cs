/*
 * Builds the test-mode settings page: red-headed sections with a switch to leave test mode, API
 * and developer entries, beacon info, venue content, game and guide overrides when the current
 * configuration is a venue, and device details. Items built with CrossSettings and a key are tied
 * to persisted settings, and OnAppearing re-notifies their Value so cells show what is stored.
 * Handle_ItemTapped dispatches on the tapped item's Key or ItemTapAction. Leaving test mode, or
 * cancelling a clear while a game runs, returns before the base handler. Every other tap reaches
 * the base handler after its own work.
 */
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Portable.Views;
using LannoLix.Util.Helpers;
using Popups.Models;
using Forum.Models.GameApi;
using Plugin.Settings;
using Plugin.SettingsPage.Models;
using Plugin.SettingsPage.ViewModels;
using Plugin.SettingsPage.Views;
using System;
using Xamarin.Forms;

namespace LannoLix.Portable.Views
{
    public class AppTestModePage : SettingsContentPage
    {
        /// <summary>
        /// Key shared by the turn-off switch and the Handle_ItemTapped check; the constructor
        /// writes false to it before the item is built.
        /// </summary>
        const string Test_Mode_Disabled_Key = "disabled_test_mode";
        const string Open_Developer_Page_Action = "Developer_page";
        /// <summary>
        /// Static, so every section header on every instance of this page uses the same color
        /// value.
        /// </summary>
        public static Color AppTestColor = Color.FromHex("#c62828");

        public AppTestModePage() : base()
        {
            BackgroundColor = Color.White;
            Title = "App Test Mode Page";

            // Resetting the stored value first makes the turn-off switch start in the off position
            // each time the page is built, whatever was saved on the previous visit.
            Util.Helpers.Settings.SetBoolValue(Test_Mode_Disabled_Key, false);

            var testModeSec = new SettingsSection { LongName = "Turn Off", SectionTextColor = AppTestColor };
            ViewModel.SettingsData.Add(testModeSec);
                // Set up for two taps within a 200 ms tolerance, which the description tells the
                // user. A tap that leaves Value true triggers the exit path in Handle_ItemTapped.
                testModeSec.Add(new SettingsEnableItem(CrossSettings.Current, Test_Mode_Disabled_Key, false)
                {
                    Title = "Turn off Test Mode",
                    Description = "(double tapp this first)",
                    CellType = SettingsItem.SettingsType.OnOff,
                    NumberOfTapsRequired = 2,
                    ToleranceInMs = 200
                });
            var testApiSec = new SettingsSection { LongName = "Api Service Test", SectionTextColor = AppTestColor };
            ViewModel.SettingsData.Add(testApiSec);
                testApiSec.Add(new SettingsItem(CrossSettings.Current)
                {
                    Title = "All requests includes test param",
                    Description = "Query param: ..&test=true"
                });
                // No settings key; the tap handler matches ItemTapAction against
                // Open_Developer_Page_Action to push the developer page.
                testApiSec.Add(new SettingsItem { Title = "Developer options", ItemTapAction = Open_Developer_Page_Action });

            var testBeaconSec = new SettingsSection { LongName = "Beacon Info", SectionTextColor = AppTestColor };
            ViewModel.SettingsData.Add(testBeaconSec);
                // Shows the configured BeaconUUID, or the built-in region constant when the root
                // configuration has none.
                testBeaconSec.Add(new SettingsEntryItem
                {
                    Title = "Beacon Region Identifier (UUID)",
                    Description = "Config Value: BeaconUUID",
                    Value = (LannoLixImpl.RootConfiguration.BeaconUUID ?? Constants.FORUM_BEACON_REGION_UUID)
                });

            // Venue sections are added only when the current configuration is a
            // VenueConfiguration; otherwise the page goes straight to device info.
            if (LannoLixImpl.CurrentAppConfig is VenueConfiguration venueConfig)
            {
                var venueInfoSec = new SettingsSection { LongName = $"Venue {venueConfig.Id} Info:", SectionTextColor = AppTestColor };
                ViewModel.SettingsData.Add(venueInfoSec);
                    venueInfoSec.Add(new SettingsItem
                    {
                        Title = $"'GPS' Accuracy In Meter: {venueConfig.GeoLocationAccuracyInMeter}",
                        Description = "Config Value: GeoLocationAccuracyInMeter"
                    });

                    venueInfoSec.Add(new SettingsItem
                    {
                        Title = $"Beacon Major: {venueConfig.BeaconMajor}",
                        Description = "Config Value: BeaconMajor"
                    });

                var escapePrefSec = new SettingsSection { LongName = $"Content Config: {venueConfig.Id}", SectionTextColor = AppTestColor };
                // The key string must match the literal checked in Handle_ItemTapped. The
                // description shows the current language name, or "Not set" when it is null, until
                // a tap replaces it with "Cleared".
                var contentLanguageItem = new SettingsItem(CrossSettings.Current, "ClearContentLanguageKey")
                {
                    Title = "Clear content language",
                    Description = LannoLixImpl.ContentLanguage?.Name ?? "Not set"
                };
                escapePrefSec.Add(contentLanguageItem);

                var contentAudienceItem = new SettingsItem(CrossSettings.Current, "ClearContentAudienceKey")
                {
                    Title = "Clear content audience",
                    Description = LannoLixImpl.ContentAudience?.Name ?? "Not set"
                };
                escapePrefSec.Add(contentAudienceItem);

                ViewModel.SettingsData.Add(escapePrefSec);

                // The game section appears only when games are available at construction time.
                if (LannoLixImpl.IsGamesAvailable())
                {
                    var gamePrefSec = new SettingsSection { LongName = $"Game Config: {venueConfig.Id}", SectionTextColor = AppTestColor };
                    // Stays empty when GamesList is null or has no entries, giving an item with a
                    // blank description.
                    var gameDesc = "";
                    if (LannoLixImpl.GamesList?.Count > 0)
                    {
                        gameDesc = "Click to reset:\n";
                        foreach (Game game in LannoLixImpl.GamesList)
                        {
                            // An active game is listed as False without asking GameHelper.
                            // Example: active "Quiz" and inactive "Hunt" give "Click to
                            // reset:\nShow dialog for Quiz: False (Active)\nShow dialog for Hunt:
                            // <helper result>\n".
                            if (game.IsActive)
                                gameDesc += "Show dialog for " + game.ShortTitle + ": False (Active)\n";
                            else
                                gameDesc += $"Show dialog for {game.ShortTitle}: {GameHelper.ShowDialogToPlayGame(game)}\n";
                        }
                    }
                    SettingsItem gameItem = new SettingsItem(CrossSettings.Current, "ResetPlayGameDialogKey", false)
                    {
                        Title = "Show 'Play a game' dialogs",
                        Description = gameDesc,
                        CellType = SettingsItem.SettingsType.Select
                    };
                    gamePrefSec.Add(gameItem);

                    ViewModel.SettingsData.Add(gamePrefSec);
                }

                // Guide overrides, each stored under a Constants key. Defaults come from the venue
                // configuration or are fixed, and apply only until the user changes a switch.
                var guideSec = new SettingsSection { LongName = "Guide Test Setup", SectionTextColor = AppTestColor };
                ViewModel.SettingsData.Add(guideSec);
                    guideSec.Add(new SettingsItem(CrossSettings.Current, Constants.OnAppTestModeGuideShowModalDetailsPage, venueConfig.GuideShowModalDetailsPage)
                    {
                        Title = "Show Guide Details Page",
                        Description = "For multiple guides list selection",
                        CellType = SettingsItem.SettingsType.Select
                    });
                    guideSec.Add(new SettingsItem(CrossSettings.Current, Constants.OnAppTestModeGamePlayEmbedded, true)
                    {
                        Title = "Embedded Gameplay",
                        Description = "Enables swipe on a game task page",
                        CellType = SettingsItem.SettingsType.Select
                    });
                    // The default follows IsGamesAvailable() at the moment the page is built.
                    guideSec.Add(new SettingsItem(CrossSettings.Current, Constants.OnAppTestModeGamesAvaialable, LannoLixImpl.IsGamesAvailable())
                    {
                        Title = "Games available",
                        Description = "Enables games",
                        CellType = SettingsItem.SettingsType.Select
                    });
                    guideSec.Add(new SettingsItem(CrossSettings.Current, Constants.OnAppTestModeShowGuideMap, false)
                    {
                        Title = "Show guide map",
                        Description = "Display a map from Configuration",
                        CellType = SettingsItem.SettingsType.Select
                    });
                    // Shows the venue flag, plus the selected guide exhibition's flag when one
                    // exists, so both sources of content access are visible next to the override.
                    var alwaysAccessCfgDesc = "Open content from map and enable game tasks outside guide.\n\n" +
                        $"VenueConfig: AlwaysAllowContent = {venueConfig.AlwaysAllowContent}";

                    if (LannoLixImpl.SelectedGuideExhibition != null)
                        alwaysAccessCfgDesc += $"\nRouteExhibition: AlwaysAvailableContent = {LannoLixImpl.SelectedGuideExhibition.AlwaysAvailableContent}";

                    guideSec.Add(new SettingsItem(CrossSettings.Current, Constants.OnAppTestModeGuideAlwaysAllowContent, venueConfig.AlwaysAllowContent)
                    {
                        Title = "Always Allow Content",
                        Description = alwaysAccessCfgDesc,
                        CellType = SettingsItem.SettingsType.Select
                    });

                    guideSec.Add(new SettingsItem(CrossSettings.Current, Constants.OnAppTestModeShow360Embedded, true)
                    {
                        Title = "Embedded 360 video",
                        Description = "Disables 360 fullscreen page",
                        CellType = SettingsItem.SettingsType.Select
                    });
            }

            var deviceInfoSec = new SettingsSection { LongName = "Device Info", SectionTextColor = AppTestColor };
            ViewModel.SettingsData.Add(deviceInfoSec);

            // The device string is used as the title so it is the prominent text, with the format
            // spelled out in the description.
            deviceInfoSec.Add(new SettingsItem()
            {
                Title = GetDeviceInfoString(),
                Description = "Device-Type: Manufactor-Model, Platform-Version"
            });
        }

        /// <summary>
        /// Joins Xamarin.Essentials DeviceInfo values as "DeviceType-Idiom: Manufacturer-Model,
        /// Platform-VersionString". The Description of the device item above spells out this
        /// layout.
        /// </summary>
        public static string GetDeviceInfoString()
        {
            return $"{Xamarin.Essentials.DeviceInfo.DeviceType}-{Xamarin.Essentials.DeviceInfo.Idiom.ToString()}" +
                $": {Xamarin.Essentials.DeviceInfo.Manufacturer}-{Xamarin.Essentials.DeviceInfo.Model}" +
                $", {Xamarin.Essentials.DeviceInfo.Platform.ToString()}-{Xamarin.Essentials.DeviceInfo.VersionString}";
        }
     
        /// <summary>
        /// Walks every item in every section and raises a Value change only for keyed items. Cells
        /// then reread persisted settings, for example after returning from the developer page.
        /// Items without a key are skipped.
        /// </summary>
        protected override void OnAppearing()
        {
            foreach (var section in ViewModel.SettingsData)
            {
                foreach (var item in section)
                {
                    if (!string.IsNullOrWhiteSpace(item.Key))
                        item.OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Casts the item's Id to a DEBUG_FLAGS value. It acts only when Test_ALL contains that
        /// flag and Value is a bool: true adds the flag and false removes it.
        /// </summary>
        private void OnSwitchDebugFlagTapped(object s)
        {
            if (s is SettingsItem item && Constants.DEBUG_FLAGS.Test_ALL.HasFlag((Constants.DEBUG_FLAGS)item.Id))
            {
                if (item.Value is bool newValue)
                {
                    if (newValue)
                        LannoLixImpl.AddDebugFlag((Constants.DEBUG_FLAGS)item.Id);
                    else
                        LannoLixImpl.RemoveDebugFlag((Constants.DEBUG_FLAGS)item.Id);
                }
            }
        }

        /// <summary>
        /// Handles each tapped entry in order: the test-mode key, the language and audience clear
        /// keys, the dialog reset key, then ItemTapAction. Because this is async void, the base
        /// handler runs after any awaited dialog or navigation has finished.
        /// </summary>
        public override async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                if (e.Item is SettingsItem item)
                {
                    // Acts only when the switch now reads true. It clears "TestModeToggledKey",
                    // drops the in-memory test flag, reloads the app configuration, and returns
                    // without calling the base handler. A false value falls through to the base
                    // handler.
                    if (Test_Mode_Disabled_Key.Equals(item?.Key))
                    {
                        if ((item.Value is bool newValue) && newValue)
                        {
                            Util.Helpers.Settings.SetBoolValue("TestModeToggledKey", false);
                            LannoLixImpl.IsAppInTestMode = false;
                            LannoLixImpl.UpdateCurrentAppConfiguration();
                            return;
                        }  
                    }
                    else if ("ClearContentLanguageKey".Equals(item?.Key))
                    {
                        // While a game is running the user must confirm. Cancel returns before
                        // anything is cleared and before the base handler runs.
                        if ((LannoLixImpl.ActiveGame?.IsActive) == true)
                        {
                            var confirm = await DialogUtils.DisplayAlert(TextRes.Dialog_Alert_TITLE, TextHelper.FormatText(TextRes.game_started_warning, TextRes.Dialog_Language_TITLE?.ToLowerInvariant()), TextRes.Label_CANCEL, TextRes.Label_OK);
                            if (confirm == SelectionType.CANCEL)
                            {
                                return;
                            }
                        }

                        // The key is scoped by ConfigPreferenceKey, so only the stored selection
                        // for the current configuration is cleared. The in-memory language is
                        // cleared as well, and the active game is stopped afterwards.
                        var key = LannoLixImpl.ConfigPreferenceKey("LanguageSelectedIdKey");
                        Util.Helpers.Settings.SetGuideLanguageSelectedId(key, null);
                        LannoLixImpl.ContentLanguage = null;
                        item.Description = "Cleared";

                        await GameHelper.StopGame(LannoLixImpl.ActiveGame);
                    }
                    else if ("ClearContentAudienceKey".Equals(item?.Key))
                    {
                        if ((LannoLixImpl.ActiveGame?.IsActive) == true)
                        {
                            var confirm = await DialogUtils.DisplayAlert(TextRes.Dialog_Alert_TITLE, TextHelper.FormatText(TextRes.game_started_warning, TextRes.Dialog_Audience_TITLE?.ToLowerInvariant()), TextRes.Label_CANCEL, TextRes.Label_OK);
                            if (confirm == SelectionType.CANCEL)
                            {
                                return;    
                            }
                        }

                        // Same sequence as the language branch, applied to the audience selection
                        // and its scoped key.
                        var key = LannoLixImpl.ConfigPreferenceKey("AudienceSelectedIdKey");
                        Util.Helpers.Settings.SetGuideAudienceSelectedId(key, null);
                        LannoLixImpl.ContentAudience = null;
                        item.Description = "Cleared";

                        await GameHelper.StopGame(LannoLixImpl.ActiveGame);
                    }
                    else if ("ResetPlayGameDialogKey".Equals(item?.Key))
                    {
                        // Marks every game as not yet asked, then rebuilds the description from
                        // GameHelper. This version has no "Click to reset" header and no
                        // active-game special case, so an active game also shows the helper's
                        // result.
                        var desc = "";
                        if (LannoLixImpl.GamesList?.Count > 0)
                        {
                            foreach (Game game in LannoLixImpl.GamesList)
                            {
                                GameHelper.SetAskedToPlayGame(game, false);
                                desc += $"Show dialog for {game.ShortTitle}: {GameHelper.ShowDialogToPlayGame(game)}\n";
                            }
                        }
                        if (item != null)
                            item.Description = desc;

                        await GameHelper.StopGame(LannoLixImpl.ActiveGame);
                    }
                    else if (!string.IsNullOrWhiteSpace(item.ItemTapAction))
                    {
                        // Navigation exceptions are swallowed, so a failed push leaves this page
                        // in place and still calls the base handler.
                        if (item.ItemTapAction.Equals(Open_Developer_Page_Action))
                        {
                            try
                            {
                                await Navigation.PushAsync(new DeveloperSettingsPage());
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
                // Reached for every non-null tapped item that did not return early above,
                // including those that did none of the branches.
                base.Handle_ItemTapped(sender, e);
            }
        }
    }
}
