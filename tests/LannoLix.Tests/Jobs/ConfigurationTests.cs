/*
 * Starts the app as a new process would, against a local guide server that is up, down, restarted
 * or edited on disk, and checks which configuration the screens show: the server's, the embedded
 * one, or the one stored in the data folder. StartApp clears the static configuration properties
 * by reflection, starts the host in the foreground and waits up to ten seconds (100 × 100 ms) for
 * the configuration load to finish. Reusing a data folder restarts the same phone; a fresh folder
 * is a new phone.
 */
using System;
using System.IO;
using System.Linq;
using AndroidHost;
using LannoLix.Common;
using LannoLix.Tests.Support;
using Rg.Plugins.Popup.Services;
using Xunit;

namespace LannoLix.Tests.Jobs
{
    [Collection("MainLoop")]
    public class ConfigurationTests
    {
        /// <summary>A fresh phone (its own data folder), started with the launcher's steps.</summary>
        static Host StartApp(string dataFolder = null)
        {
            // Passing the previous data folder keeps what the earlier start stored; null gives a
            // new temporary folder.
            StandIn.DeviceState.DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "lannolix-configuration-" + Guid.NewGuid().ToString("N"));
            // A new process: no configuration is loaded yet.
            foreach (var name in new[] { nameof(LannoLixImpl.RootConfiguration), nameof(LannoLixImpl.CurrentAppConfig), nameof(LannoLixImpl.LoadAppConfigTaskSource) })
                typeof(LannoLixImpl).GetProperty(name).SetValue(null, null);
            var host = Host.Start(background: false);
            host.Settle();
            // The server's first answer may come after the main thread has gone quiet.
            for (var i = 0; i < 100 && LannoLixImpl.LoadAppConfigTaskSource?.Task.IsCompleted != true; i++)
                host.Wait(100);
            return host;
        }

        [Fact]
        public void WithTheServerUpTheServersConfigurationShowsAndAVenueLoadsItsGuide()
        {
            using var server = GuideServer.Start();
            var host = StartApp();
            var screen = Screen.Show(host);
            // The root configuration's base URL matching the server's shows that the server
            // answered.
            Assert.Equal(server.BaseUrl, LannoLixImpl.RootConfiguration.BaseUrl);
            Assert.StartsWith("== page VenuesListPage", screen);
            Assert.Contains("== menu MenuPage \"Forum Museums\"", screen);
            Assert.Contains("| News |", screen);

            // Tapping a venue loads that venue's guide configuration, which fills the menu with
            // the venue's title and pages.
            host.Do(() => Screen.Tap("Maritime"));
            screen = Screen.Show(host);
            Assert.NotNull(LannoLixImpl.GuideConfiguration);
            Assert.Contains("== menu MenuPage \"Maritime Museum\"", screen);
            Assert.Contains("| Opening hours", screen);
        }

        [Fact]
        public void WithTheServerDownTheEmbeddedConfigurationShowsAndTryAgainLoadsTheGuideOnceItIsUp()
        {
            using var server = GuideServer.Start();
            // The server is stopped before the app starts, so the first start finds no server and
            // falls back to the embedded configuration, whose base URL is checked next.
            server.Stop();
            var host = StartApp();
            Assert.Equal("http://127.0.0.1:5080/", LannoLixImpl.RootConfiguration.BaseUrl);
            host.Do(() => Screen.Tap("Maritime"));
            Assert.StartsWith("== page LandingPage", Screen.Show(host));

            // Tapping StreamImageSource on the landing page while the server is down opens the
            // no-connection dialog.
            host.Do(() => Screen.Tap("StreamImageSource"));
            Assert.Contains("== popup DialogPopupPage", Screen.Show(host));
            Assert.Contains("[Try Again]", Screen.Show(host));
            // Retrying while the server is still down leaves the dialog up and no guide loaded.
            host.Do(() => Screen.Tap("Try again"));
            Assert.Contains("[Try Again]", Screen.Show(host));
            Assert.Null(LannoLixImpl.GuideConfiguration);

            server.Restart();
            host.Do(() => Screen.Tap("Try again"));
            Assert.NotNull(LannoLixImpl.GuideConfiguration);
            Assert.StartsWith("== page ExhibitionGuidesPage", Screen.Show(host));
        }

        [Fact]
        public void BackClosesTheNoConnectionDialogBeforeAnythingElse()
        {
            using var server = GuideServer.Start();
            server.Stop();
            var host = StartApp();
            host.Do(() => Screen.Tap("Maritime"));
            host.Do(() => Screen.Tap("StreamImageSource"));
            // The dialog is the only popup, so one back press must remove it and leave the landing
            // page underneath.
            Assert.Single(PopupNavigation.Instance.PopupStack);

            host.Back();
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Contains("== page LandingPage", Screen.Show(host));
        }

        [Fact]
        public void AVersionTheServerNoLongerSupportsShowsTheUpdatePageExceptForSettings()
        {
            using var server = GuideServer.Start();
            var status = Path.Combine(server.DataFolder, "appstatus.json");
            // Raising Version from 1 to 4 still leaves the first start on the venues list.
            File.WriteAllText(status, File.ReadAllText(status).Replace("\"Version\": 1", "\"Version\": 4"));
            Assert.StartsWith("== page VenuesListPage", Screen.Show(StartApp()));
            // The app (version code 1) is below the minimum on every start, whatever revision its stored configuration has.
            File.WriteAllText(status, File.ReadAllText(status).Replace("\"MinimumAppVersion\": 1", "\"MinimumAppVersion\": 3"));
            // The same data folder is used, so this start has a stored configuration but now meets
            // a minimum app version of 3.
            var host = StartApp(StandIn.DeviceState.DataFolder);
            Assert.StartsWith("== page LandingPage \"Update\"", Screen.Show(host));

            // Settings stays reachable from the update page, while Venues leads straight back to
            // the update page.
            host.Do(() => Screen.Tap("Settings"));
            Assert.StartsWith("== page AppSettingsPage", Screen.Show(host));
            host.Do(() => Screen.Tap("Venues"));
            Assert.StartsWith("== page LandingPage \"Update\"", Screen.Show(host));

            host.Do(() => Screen.Tap("StreamImageSource"));
            // The update page's image opens the server's install address in the browser.
            Assert.Equal(server.BaseUrl + "installapp", Xamarin.Essentials.Browser.OpenedUris.Last().ToString());
        }

        [Fact]
        public void TheVenueChosenLastIsShownOnTheNextStartFromTheStoredConfiguration()
        {
            using var server = GuideServer.Start();
            // The server's Art Gallery is venue 3, which the embedded configuration does not hold.
            foreach (var file in new[] { "venues.json", "app.json" })
            {
                var path = Path.Combine(server.DataFolder, file);
                // Renumbers venue 2 to 3 in both venues.json and app.json; the guide file is then
                // renamed to match the new id.
                File.WriteAllText(path, File.ReadAllText(path).Replace("\"Id\": 2, \"CustomerId\"", "\"Id\": 3, \"CustomerId\"").Replace("\"VenueId\": 2", "\"VenueId\": 3"));
            }
            File.Move(Path.Combine(server.DataFolder, "guide-2.json"), Path.Combine(server.DataFolder, "guide-3.json"));
            var host = StartApp();
            host.Do(() => Screen.Tap("Art Gallery"));
            Assert.Equal(3, LannoLixImpl.CurrentAppConfig.Id);

            // A second start on the same data folder opens on the Art Gallery with id 3, which
            // only the stored server configuration can supply.
            Assert.Contains("== menu MenuPage \"Art Gallery\"", Screen.Show(StartApp(StandIn.DeviceState.DataFolder)));
            Assert.Equal(3, LannoLixImpl.CurrentAppConfig.Id);
        }

        [Fact]
        public void TheStoredServerConfigurationIsUsedWhenTheServerHasNothingNewerOrIsDown()
        {
            using var server = GuideServer.Start();
            // The first start stores the server's configuration, which shows News; the second
            // start on that folder still shows it.
            StartApp();
            var folder = StandIn.DeviceState.DataFolder;
            Assert.Contains("| News |", Screen.Show(StartApp(folder)));

            server.Stop();
            // With the server down, a new folder gets only the embedded configuration, without
            // News, while the stored folder keeps News and the server's base URL.
            Assert.DoesNotContain("| News |", Screen.Show(StartApp()));
            Assert.Contains("| News |", Screen.Show(StartApp(folder)));
            Assert.Equal(server.BaseUrl, LannoLixImpl.RootConfiguration.BaseUrl);
        }
    }
}
