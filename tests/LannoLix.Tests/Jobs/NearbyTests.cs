/*
 * Runs one end-to-end check of the Nearby page. It adds a Nearby entry to the server's venue data
 * and starts the app on a fresh data folder with no popups and no beacons. It then feeds in two
 * beacons and reads the screen text to confirm both rows appear. It also checks that tapping a row
 * shows a link with the device id, beacon id and distance, and that a refresh drops the beacon
 * taken out of range. Every UI step runs through host.Do, and long waits give ranging time to
 * report.
 */
using System;
using System.IO;
using System.Linq;
using AltBeaconOrg.BoundBeacon;
using AndroidHost;
using LannoLix.Tests.Support;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace LannoLix.Tests.Jobs
{
    /// <summary>The Nearby page (a venue menu entry the test adds to the server's data).</summary>
    [Collection("MainLoop")]
    public class NearbyTests
    {
        /// <summary>
        /// The same UUID is used for every beacon put in range. Rows show it joined to major and
        /// minor with underscores, and the link joins them with hyphens.
        /// </summary>
        const string Uuid = "921ebaaa-52ab-4fe5-bf00-aac13806630b";

        [Fact]
        public void NearbyPageListsTheBeaconsInRangeLinksThemAndDropsThoseGone()
        {
            using var server = GuideServer.Start();
            var app = Path.Combine(server.DataFolder, "app.json");
            // The Nearby entry is inserted just before the Maritime Museum's MainMenuTitle, so it
            // lands in that venue's JSON object. If that exact text is absent, Replace changes
            // nothing and no Nearby row appears.
            File.WriteAllText(app, File.ReadAllText(app).Replace("\"MainMenuTitle\": \"Maritime Museum\"",
                "\"NearbyDisplayPage\": { \"Title\": \"Nearby\", \"MenuTitle\": \"Nearby\" }, \"MainMenuTitle\": \"Maritime Museum\""));
            // A new folder per run means no settings or cached files from earlier tests reach this
            // app start.
            StandIn.DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "lannolix-nearby-" + Guid.NewGuid().ToString("N"));
            Xamarin.Forms.Platform.Android.MainLoop.Invoke(() =>
            {
                // ToList copies the stack first, so removing pages does not alter the collection
                // being enumerated.
                foreach (var popup in PopupNavigation.Instance.PopupStack.ToList())
                    PopupNavigation.Instance.RemovePageAsync(popup, false);
            });
            BeaconsInRange.Clear();
            var host = Host.Start(background: false);
            host.Settle();
            // Polls up to 20 times at 500 ms, about 10 seconds, until the venue list shows the
            // Maritime Museum.
            for (var i = 0; i < 20 && !Screen.Show(host).Contains("Maritime"); i++)
                host.Wait(500);
            host.Do(() => Screen.Tap("Maritime"));
            // Both beacons share UUID and major 100 and differ in minor and signal strength.
            host.Do(() => BeaconsInRange.Put(Uuid, 100, 1, -60));
            host.Do(() => BeaconsInRange.Put(Uuid, 100, 2, -75));
            host.Do(() => Screen.Tap("Nearby"));
            // The six-second wait lets the page range and list the beacons before the screen is
            // read.
            host.Wait(6000);

            var screen = Screen.Show(host);
            Assert.Contains(Uuid + "_100_1", screen);
            Assert.Contains(Uuid + "_100_2", screen);

            host.Do(() => Screen.Tap("_100_1"));
            Assert.Contains($"{server.BaseUrl}?loginCode={LannoLix.Util.Helpers.Settings.DeviceId}&uuid={Uuid}-100-1&address=", Screen.Show(host));
            Assert.Contains("&distance=1.12", Screen.Show(host));
            host.Do(() => Screen.Tap("Ok"));

            // The beacon leaves range; pulling the list down ranges again.
            host.Do(() => { BeaconsInRange.Clear(); BeaconsInRange.Put(Uuid, 100, 2, -75); });
            // The top page is captured here, and its ListView is looked up inside host.Do below.
            var page = (ContentPage)Screen.TopPage(Application.Current.MainPage);
            // BeginRefresh starts the list's pull-to-refresh, which ranges again and sees only
            // minor 2.
            host.Do(() => page.Descendants().OfType<ListView>().First().BeginRefresh());
            host.Wait(6000);

            screen = Screen.Show(host);
            Assert.DoesNotContain(Uuid + "_100_1", screen);
            Assert.Contains(Uuid + "_100_2", screen);
        }
    }
}
