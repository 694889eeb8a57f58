/*
 * Tests the guide's map, the location reports sent to the server, and the Bluetooth dialogs, each
 * against a fresh GuideServer. OpenGuideMap resets the data folder, the ranged beacons and any
 * leftover popups, then taps from the venues into the Maritime guide, which opens on its map.
 * Tests then feed location, heading, Bluetooth state and beacons through StandIn.DeviceState and
 * BeaconsInRange, and read the map as Screen.Show renders it into text. Device state a test
 * changes is put back in a finally block, because every test in the MainLoop collection shares the
 * same process.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using AltBeaconOrg.BoundBeacon;
using AndroidHost;
using LannoLix.BeaconGuide;
using LannoLix.Portable;
using LannoLix.Tests.Support;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace LannoLix.Tests.Jobs
{
    /// <summary>The guide's map, the position reports and the status dialogs.</summary>
    [Collection("MainLoop")]
    public class GuideMapTests
    {
        /// <summary>
        /// The same beacon UUID that GuideTests ranges.
        /// </summary>
        const string Uuid = "921ebaaa-52ab-4fe5-bf00-aac13806630b";

        /// <summary>Taps the text once the screen shows it.</summary>
        static void TapWhenShown(Host host, string text)
        {
            // Polls up to 20 times at 500 ms, then taps whether or not the text appeared.
            for (var i = 0; i < 20 && !Screen.Show(host).Contains(text); i++)
                host.Wait(500);
            host.Do(() => Screen.Tap(text));
        }

        /// <summary>Starts the app and the Maritime Museum's Explore guide, which opens on its map.</summary>
        static Host OpenGuideMap()
        {
            StandIn.DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "lannolix-map-" + Guid.NewGuid().ToString("N"));
            // A returning visitor: the venue's guide intro has been shown before.
            Directory.CreateDirectory(StandIn.DeviceState.DataFolder);
            // Written into the new folder before Host.Start, so it is in place when the app reads
            // its settings.
            File.WriteAllText(Path.Combine(StandIn.DeviceState.DataFolder, "settings.json"), "{ \"OnGuideShowIntroKey1\": \"False\" }");
            BeaconsInRange.Clear();
            // Popups are one stack for the process: those an earlier test left are closed.
            Xamarin.Forms.Platform.Android.MainLoop.Invoke(() =>
            {
                // ToList takes a copy, so removing pages does not alter the collection being
                // looped over; the removal is not awaited, and false means no animation.
                foreach (var popup in PopupNavigation.Instance.PopupStack.ToList())
                    PopupNavigation.Instance.RemovePageAsync(popup, false);
            });
            var host = Host.Start(background: false);
            host.Settle();
            TapWhenShown(host, "Maritime");
            TapWhenShown(host, "Explore");
            TapWhenShown(host, "Start guide");
            return host;
        }

        static GuideCarouselPage Guide =>
            ((FlyoutPage)Application.Current.MainPage).Detail.Navigation.NavigationStack.OfType<GuideCarouselPage>().LastOrDefault();

        [Fact]
        public void GuideMapShowsTheVenuesDisplaysAndOpensATappedMarkersDisplay()
        {
            using var server = GuideServer.Start();
            var venues = Path.Combine(server.DataFolder, "venues.json");
            // Replace touches every occurrence, so all venues in venues.json get content always
            // allowed, as the Art Gallery has in GamesTests.OpenTask.
            File.WriteAllText(venues, File.ReadAllText(venues).Replace("\"AlwaysAllowContent\": false", "\"AlwaysAllowContent\": true"));
            var host = OpenGuideMap();

            var map = Screen.Show(host);
            // Map text as Screen renders it: two display markers with their icons, a 30 m zone
            // around the second, a Start marker and the line between the two points.
            Assert.Contains("radius 127 m", map);
            Assert.Contains("marker #TK_MAP_MARKER_TAG_LABEL:2:12 at 59.91120, 10.72550, icon ic_map_marker_red.png", map);
            Assert.Contains("marker #TK_MAP_MARKER_TAG_LABEL:3:13 at 59.91050, 10.72620, icon ic_map_marker_green.png", map);
            Assert.Contains("zone 30 m around 59.91050, 10.72620", map);
            Assert.Contains("marker Start at 59.91120, 10.72550", map);
            Assert.Contains("line 59.91120, 10.72550 to 59.91050, 10.72620 (#FFE65100)", map);

            // Tapping the marker shows its display's title; "Open" then takes the guide to that
            // display's video.
            host.Do(() => Screen.Tap("marker #TK_MAP_MARKER_TAG_LABEL:2:12"));
            Assert.Contains("The harbour in 1920", Screen.Show(host));
            host.Do(() => Screen.Tap("Open"));
            host.Wait(1000);

            Assert.Equal("Harbour film", Guide.Title);
            Assert.Contains("VideoView: " + server.BaseUrl + "files/harbour.mp4", Screen.Show(host));
        }

        [Fact]
        public void UserMarkerStandsAtTheLastLocationTurnedByTheCompass()
        {
            using var server = GuideServer.Start();
            // Set before the guide starts, so the first user marker already has a heading; finally
            // resets it to 0.
            StandIn.DeviceState.SetHeading(90);
            try
            {
                var host = OpenGuideMap();
                // No user marker exists until a location arrives.
                Assert.DoesNotContain("TK_MAP_MARKER_TAG_USER", Screen.Show(host));

                host.Do(() => StandIn.DeviceState.SetLocation(59.9113, 10.7253));

                var map = Screen.Show(host);
                // The marker stands at the fix, turned by the 90° heading, and the map centres on
                // it.
                Assert.Contains("marker #TK_MAP_MARKER_TAG_USER:1 at 59.91130, 10.72530, turned 90°, icon ic_map_user_direction_marker.png", map);
                Assert.Contains("map (Street) around 59.91130, 10.72530, radius 80 m", map);

                // The follow-user button turned off: the marker moves, the map stays.
                var mapPage = Guide.ItemsSource.Cast<GuideViewItem>().First(i => i.ViewType == GuideViewType.Map);
                // Runs the follow-user toggle through the map item's TapCommand, as its button
                // does.
                host.Do(() => mapPage.TapCommand.Execute("TapActionToggleMapFollowUser"));
                host.Do(() => StandIn.DeviceState.SetLocation(59.9105, 10.7262));

                map = Screen.Show(host);
                Assert.Contains("marker #TK_MAP_MARKER_TAG_USER:1 at 59.91050, 10.72620", map);
                // The map keeps the first fix as its centre while the marker moves on.
                Assert.Contains("map (Street) around 59.91130, 10.72530", map);
            }
            finally
            {
                StandIn.DeviceState.SetHeading(0);
            }
        }

        [Fact]
        public void DistancesGoToTheServerWhenRangingStops()
        {
            using var server = GuideServer.Start();
            var host = OpenGuideMap();
            host.Do(() => BeaconsInRange.Put(Uuid, 100, 1, -60));
            host.Wait(3000);

            // Presses Back up to three times until no guide is left, so ranging stops and the
            // distances are sent.
            for (var i = 0; i < 3 && Guide != null; i++)
                host.Back();
            host.Wait(1000);

            using var client = new HttpClient(new HttpClientHandler { UseProxy = false });
            // Reads the reports the server keeps for this device's ClientId.
            var reports = client.GetStringAsync(server.BaseUrl + "api/Client/GetClientLocationReports?ClientId=" + LannoLix.Util.Helpers.Settings.DeviceId).Result;
            Assert.Contains("\"NearestDisplayId\":11", reports);
            // With one beacon at a steady -60, the average is -60.0.
            Assert.Contains("\"Average\":-60.0", reports);
        }

        [Fact]
        public void BluetoothOffShowsItsDialogUntilItIsOn()
        {
            using var server = GuideServer.Start();
            // Off before Host.Start, so both the venue's start and the guide find Bluetooth off;
            // finally turns it back on for later tests.
            StandIn.DeviceState.IsBluetoothOn = false;
            try
            {
                var host = OpenGuideMap();
                // The venue's start asks once, and the guide's positioning keeps its own dialog up.
                Assert.Equal(2, BluetoothDialogs());

                StandIn.DeviceState.IsBluetoothOn = true;
                host.Do(() => BeaconsInRange.Put(Uuid, 100, 1, -60));
                host.Wait(3000);

                // Once Bluetooth is on and a beacon is ranged, one of the two dialogs has gone.
                Assert.Equal(1, BluetoothDialogs());
            }
            finally
            {
                StandIn.DeviceState.IsBluetoothOn = true;
            }
        }

        /// <summary>
        /// Counts popups holding a label with exactly this text.
        /// </summary>
        static int BluetoothDialogs() =>
            PopupNavigation.Instance.PopupStack.Count(p => p.Descendants().OfType<Label>().Any(l => l.Text == "Bluetooth is turned off"));
    }
}
