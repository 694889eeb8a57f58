using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using LannoLix.Common;
using LannoLix.Portable;
using LannoLix.Portable.Views;
using LannoLix.Tests.Support;
using Rg.Plugins.Popup.Services;
using Xunit;

namespace LannoLix.Tests.Jobs
{
    [Collection("MainLoop")]
    public class SettingsTests
    {
        /// <summary>Gives the Maritime Museum a settings page (and, when asked, a static page only test mode sees), starts the app and opens the venue.</summary>
        static Host StartInVenue(GuideServer server, bool testMode = false, bool testPage = false)
        {
            var app = Path.Combine(server.DataFolder, "app.json");
            // Inserting before MainMenuTitle puts the Settings entry into the Maritime Museum's
            // object; without that exact text the Settings row is missing.
            File.WriteAllText(app, File.ReadAllText(app).Replace("\"MainMenuTitle\": \"Maritime Museum\"",
                "\"SettingsPage\": { \"Title\": \"Settings\", \"MenuTitle\": \"Settings\" }, \"MainMenuTitle\": \"Maritime Museum\""));
            if (testPage)
            {
                var guide = Path.Combine(server.DataFolder, "guide-1.json");
                // The first Replace adds a static page with Id 12 flagged Test ahead of the page
                // with Id 11. The second flags the route entry with Id 12 as Test, so only test
                // mode shows either.
                File.WriteAllText(guide, File.ReadAllText(guide).Replace("{ \"Id\": 11, \"Texts\"",
                    "{ \"Id\": 12, \"Test\": true, \"Texts\": [ { \"LanguageId\": 1, \"ShortTitle\": \"Draft page\", \"LongTitle\": \"Draft page\", \"Html\": \"<p>Draft</p>\" } ] }, { \"Id\": 11, \"Texts\"")
                    .Replace("\"Id\": 12, \"Route\": true", "\"Id\": 12, \"Test\": true, \"Route\": true"));
            }
            // A new temporary folder per run keeps settings.json from earlier tests out of this
            // one.
            StandIn.DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "lannolix-settings-" + Guid.NewGuid().ToString("N"));
            if (testMode)
            {
                // The folder must exist before settings.json is written into it.
                Directory.CreateDirectory(StandIn.DeviceState.DataFolder);
                // Presetting this key makes the app start already in test mode, without the tap
                // sequence.
                File.WriteAllText(Path.Combine(StandIn.DeviceState.DataFolder, "settings.json"), "{ \"TestModeToggledKey\": \"True\" }");
            }
            var host = Host.Start(background: false);
            host.Settle();
            // Polls up to 20 times at 500 ms for the venue list before tapping the museum.
            for (var i = 0; i < 20 && !Screen.Show(host).Contains("Maritime"); i++)
                host.Wait(500);
            host.Do(() => Screen.Tap("Maritime"));
            return host;
        }

        [Fact]
        public void NearbyNotificationSwitchIsStoredAndDecidesWhetherTheNotificationShows()
        {
            using var server = GuideServer.Start();
            var host = StartInVenue(server);
            host.Do(() => Screen.Tap("Settings"));
            Assert.Contains("== page AppSettingsPage", Screen.Show(host));

            // With the switch still on, showing the notification is expected to put the geofence
            // notification in the tray.
            host.Do(() => LannoLixImpl.ShowNotification(null));
            Assert.True(GeofenceNotificationShown());
            // Hiding it again means the later check sees only what happens after the switch is
            // turned off.
            host.Do(() => LannoLixImpl.HideNotification(null, false));

            host.Do(() => Screen.Tap("toggle Notifications"));
            host.Do(() => LannoLixImpl.ShowNotification(null));
            var screen = Screen.Show(host);
            Console.WriteLine(screen);
            // The dumped row reads title, description and switch state, separated by pipes.
            Assert.Contains("Notifications | Activate or deactivate, how nearby content is notified. | switch: off", screen);
            Assert.False(GeofenceNotificationShown());
        }

        /// <summary>
        /// Looks for an active Android notification carrying the geofence notification id.
        /// </summary>
        static bool GeofenceNotificationShown() =>
            Android.App.NotificationManager.ActiveNotifications.Any(n => n.Id == LannoLix.Common.Helpers.Constants.NOTIFICATION_ID_GEOFENCE);

        [Fact]
        public void FourQuickTapsOnTheVersionRowTurnOnTestModeAndTheServerAnswersWithTestContent()
        {
            using var server = GuideServer.Start();
            // testPage adds draft content that test mode should reveal once it is on.
            var host = StartInVenue(server, testPage: true);
            host.Do(() => Screen.Tap("Settings"));
            Assert.DoesNotContain("Draft page", Screen.Show(host));

            // The first four taps run inside one host.Do, so they arrive back to back.
            host.Do(() => { for (var i = 0; i < 4; i++) Screen.Tap("App Version"); });
            // A fifth tap follows in its own step, after which test mode is expected on.
            host.Do(() => Screen.Tap("App Version"));
            // The two-second wait lets the app fetch content again, now including the test-only
            // items.
            host.Wait(2000);
            Assert.True(LannoLixImpl.IsAppInTestMode);
            Assert.Contains("Draft page", Screen.Show(host));
            // Route exhibition 12 is flagged Test in the server data, so it only appears in test
            // mode.
            Assert.Contains(LannoLixImpl.GuideConfiguration.RouteExhbitions, e => e.Id == 12);

            // Tapping Settings again and then the version row opens the test-mode page now that
            // the mode is on.
            host.Do(() => Screen.Tap("Settings"));
            host.Do(() => Screen.Tap("App Version"));
            var screen = Screen.Show(host);
            Console.WriteLine(screen);
            Assert.StartsWith("== page AppTestModePage", screen);
        }

        [Fact]
        public void SlowTapsOnTheVersionRowLeaveTestModeOff()
        {
            using var server = GuideServer.Start();
            var host = StartInVenue(server);
            host.Do(() => Screen.Tap("Settings"));
            // Each tap gets its own host.Do, unlike the batched taps above, and test mode is
            // expected to stay off.
            for (var i = 0; i < 6; i++)
                host.Do(() => Screen.Tap("App Version"));
            Assert.False(LannoLixImpl.IsAppInTestMode);
            Assert.StartsWith("== page AppSettingsPage", Screen.Show(host));
        }

        [Fact]
        public void TestModePageClearsTheLanguageAndTurnsTestModeOff()
        {
            using var server = GuideServer.Start();
            // Starting in test mode lets the version row open the test-mode page with a single
            // tap.
            var host = StartInVenue(server, testMode: true, testPage: true);
            host.Do(() => Screen.Tap("Settings"));
            host.Do(() => Screen.Tap("App Version"));
            Assert.Contains("Clear content language | English", Screen.Show(host));

            host.Do(() => Screen.Tap("Clear content language"));
            Assert.Contains("Clear content language | Cleared", Screen.Show(host));
            Assert.Null(LannoLixImpl.ContentLanguage);
            // Clearing stores 0 under the language key suffixed with venue id 1.
            Assert.Contains("\"LanguageSelectedIdKey1\": \"0\"", File.ReadAllText(Path.Combine(StandIn.DeviceState.DataFolder, "settings.json")));

            // Two taps in one step and a third in its own step are what turn test mode off here.
            host.Do(() => { Screen.Tap("Turn off Test Mode"); Screen.Tap("Turn off Test Mode"); });
            host.Do(() => Screen.Tap("Turn off Test Mode"));
            host.Wait(2000);
            Assert.False(LannoLixImpl.IsAppInTestMode);
            Assert.DoesNotContain("== page AppTestModePage", Screen.Show(host));
            // With test mode off, the Test-flagged route exhibition is dropped, leaving no route
            // exhibitions.
            Assert.Empty(LannoLixImpl.GuideConfiguration.RouteExhbitions);
        }

        [Fact]
        public void TheVenuesGuideLookIsTheGuidesAndTheSettingsPagesUntilTheVisitorChangesASwitch()
        {
            using var server = GuideServer.Start();
            // The Maritime Museum shows the guide's intro, with the title bar and in card layout.
            var host = StartInVenue(server);
            host.Do(() => Screen.Tap("Explore"));
            host.Do(() => Screen.Tap("Start"));
            // A first item of view type Main means the guide opens with its intro.
            Assert.Equal(GuideViewType.Main, Guide.ItemsSource.Cast<GuideViewItem>().First().ViewType);
            // False here is the title-bar case described above.
            Assert.False(Guide.IgnoresContainerArea);

            host.Back();
            host.Do(() => Screen.Tap("Settings"));
            var screen = Screen.Show(host);
            // Layout on, Theme off and Intro on are expected from the guide's own look before any
            // switch is touched.
            Assert.Contains("Layout | Modify how content is displayed within this app.. | switch: on", screen);
            Assert.Contains("Theme | Switch between dark and light within this app... | switch: off", screen);
            Assert.Contains("Intro | Help and Feedback | switch: on", screen);
            var settings = Path.Combine(StandIn.DeviceState.DataFolder, "settings.json");
            // No card-layout key is stored yet, so those switch states are not read from
            // settings.json.
            Assert.DoesNotContain("OnGuideUseCardLayoutKey1", File.ReadAllText(settings));

            host.Do(() => Screen.Tap("toggle Intro"));
            // Toggling Intro writes that venue's key at once, suffixed with venue id 1.
            Assert.Contains("\"OnGuideShowIntroKey1\": \"False\"", File.ReadAllText(settings));
            host.Back();
            host.Do(() => Screen.Tap("Guide"));
            host.Do(() => Screen.Tap("Explore"));
            host.Do(() => Screen.Tap("Start"));
            // With the intro switched off, the guide no longer starts on the Main item.
            Assert.NotEqual(GuideViewType.Main, Guide.ItemsSource.Cast<GuideViewItem>().First().ViewType);
        }

        /// <summary>
        /// Finds the newest GuideCarouselPage on the flyout's detail stack. It is null when none is
        /// open, so the asserts above fail instead of casting.
        /// </summary>
        static LannoLix.BeaconGuide.GuideCarouselPage Guide =>
            ((Xamarin.Forms.FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Detail.Navigation.NavigationStack.OfType<LannoLix.BeaconGuide.GuideCarouselPage>().LastOrDefault();

        [Fact]
        public void ClearingTheLanguageWhileAGameRunsAsksFirstAndCancelKeepsIt()
        {
            using var server = GuideServer.Start();
            var host = StartInVenue(server, testMode: true);
            host.Do(() => Screen.Tap("Settings"));
            host.Do(() => Screen.Tap("App Version"));
            // A running game is simulated by assigning the active game directly.
            host.Do(() => LannoLixImpl.ActiveGame = new Forum.Models.GameApi.Game { Id = 1, IsActive = true });

            host.Do(() => Screen.Tap("Clear content language"));
            Assert.Contains("A game is running", Screen.Show(host));
            host.Do(() => Screen.Tap("Cancel"));
            // Cancel leaves the language in place, so the row still shows English.
            Assert.Contains("Clear content language | English", Screen.Show(host));
            Assert.NotNull(LannoLixImpl.ContentLanguage);

            host.Do(() => Screen.Tap("Clear content language"));
            host.Do(() => Screen.Tap("Ok"));
            Assert.Contains("Clear content language | Cleared", Screen.Show(host));
            Assert.Null(LannoLixImpl.ContentLanguage);
            // ActiveGame is static, so it is reset to keep later tests from seeing a running game.
            host.Do(() => LannoLixImpl.ActiveGame = null);
        }

        [Fact]
        public void DeveloperPageShowsTestNotificationsAndSavesAndDeletesTheConfigurationFile()
        {
            using var server = GuideServer.Start();
            var host = StartInVenue(server, testMode: true);
            host.Do(() => Screen.Tap("Settings"));
            host.Do(() => Screen.Tap("App Version"));
            host.Do(() => Screen.Tap("Developer options"));
            Assert.StartsWith("== page DeveloperSettingsPage", Screen.Show(host));

            host.Do(() => Screen.Tap("Test Notification"));
            // Program.Tray returns the posted notifications as text, each with id, channel and
            // title.
            var tray = Program.Tray();
            Assert.Contains("notification 100 [CheckedIn] \"Test App Notification\"", tray);
            Assert.Contains("notification 101 [Geotag] \"Test Beacon Notification\"", tray);
            Assert.Contains("notification 102 [Geofence] \"Test Geofence Notification\"", tray);

            var file = Path.Combine(StandIn.DeviceState.DataFolder, "files", "AppConfiguration.json");
            // The configuration file is deleted first so the save runs with no file on disk.
            File.Delete(file);
            host.Do(() => Screen.Tap("Test Save Remote"));
            host.Wait(2000);
            Assert.Contains("New, update?", Screen.Show(host));
            // Overwrite accepts the prompt, and the short wait lets the file be written before it
            // is checked.
            host.Do(() => Screen.Tap("Overwrite"));
            host.Wait(1500);
            Assert.Contains("Saved remote ConfigFile to AppConfiguration.json", Screen.Show(host));
            Assert.Contains("\"Version\"", File.ReadAllText(file));
            host.Do(() => Screen.Tap("Ok"));

            host.Do(() => Screen.Tap("Test Delete"));
            Assert.Contains("Deleted File", Screen.Show(host));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void QuickSettingsShowTheLanguagePickerStoreTheChoiceAndReturnWhenClosed()
        {
            using var server = GuideServer.Start();
            var host = StartInVenue(server);
            Task<bool> shown = null;
            // The returned task is captured inside host.Do; it stays pending until the popup
            // closes.
            host.Do(() => shown = ContentQuickSettingsPopup.ShowQuicSettings());
            // Single also asserts that exactly one quick-settings popup is open.
            var popup = PopupNavigation.Instance.PopupStack.OfType<ContentQuickSettingsPopup>().Single();
            var updates = 0;
            // The handler counts update events, and one language pick must raise exactly one.
            popup.OnQuickSettingsUpdated += (s, e) => updates++;
            Assert.Contains("== popup ContentQuickSettingsPopup", Screen.Show(host));

            host.Do(() => Screen.Tap("Select Language"));
            host.Do(() => Screen.Tap("Norsk"));
            var screen = Screen.Show(host);
            Console.WriteLine(screen);
            Assert.Contains("Select Language | Norsk", screen);
            Assert.Equal(1, updates);
            // Norsk is stored as language id 2 under venue 1's key.
            Assert.Contains("\"LanguageSelectedIdKey1\": \"2\"", File.ReadAllText(Path.Combine(StandIn.DeviceState.DataFolder, "settings.json")));
            Assert.False(shown.IsCompleted);

            host.Back();
            // Back closes the popup, completing the task with true and emptying the popup stack.
            Assert.True(shown.IsCompleted && shown.Result);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }
    }
}
