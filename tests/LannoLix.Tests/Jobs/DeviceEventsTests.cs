/*
 * Plays device events into the app against the local guide server: geofence entries, stays and
 * exits, beacons coming into and going out of range, and taps on the notifications these raise. It
 * also covers a headset being plugged and unplugged, pause and resume, low memory and window
 * focus. StartServer widens the fences to 150 m, can mark exhibition 12 as Test, gives the phone a
 * fresh data folder outside every fence and clears the tray. StartApp resets the static
 * configuration as a new process would and, in the foreground, waits up to ten seconds for it to
 * load. The notification tray and Settings are read afterwards to see what the app did.
 */
using System;
using System.IO;
using System.Linq;
using AltBeaconOrg.BoundBeacon;
using Android.App;
using AndroidHost;
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Tests.Support;
using Plugin.Geofence.Abstractions;
using Xunit;
using Settings = LannoLix.Util.Helpers.Settings;

namespace LannoLix.Tests.Jobs
{
    [Collection("MainLoop")]
    public class DeviceEventsTests : IDisposable
    {
        /// <summary>
        /// The beacon UUID that every beacon and region in these tests uses.
        /// </summary>
        const string Uuid = "921ebaaa-52ab-4fe5-bf00-aac13806630b";

        /// <summary>
        /// The phone leaves the venues' fences and beacons, so later tests start outside them.
        /// </summary>
        public void Dispose()
        {
            // Runs after every test, since xUnit disposes each test class instance.
            BeaconsInRange.Clear();
            StandIn.DeviceState.SetLocation(59.95, 10.80);
            StandIn.DeviceState.SetHeadset(false);
        }

        /// <summary>
        /// A server whose GPS locations are wide enough (150 m) to be monitored as geofences, and
        /// optionally a Maritime Museum with a single guide.
        /// </summary>
        static GuideServer StartServer(bool singleGuide = false)
        {
            var server = GuideServer.Start();
            foreach (var name in new[] { "guide-1.json", "guide-2.json" })
            {
                var file = Path.Combine(server.DataFolder, name);
                // Both the 30 m and the 40 m locations become 150 m.
                File.WriteAllText(file, File.ReadAllText(file).Replace("\"RadiusInMeter\": 30", "\"RadiusInMeter\": 150").Replace("\"RadiusInMeter\": 40", "\"RadiusInMeter\": 150"));
            }
            if (singleGuide)
            {
                var file = Path.Combine(server.DataFolder, "guide-1.json");
                var guide = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
                // Marking exhibition 12 as Test is what gives the Maritime Museum a single guide.
                guide["Exhibitions"].First(e => (int)e["Id"] == 12)["Test"] = true;
                File.WriteAllText(file, guide.ToString());
            }
            StandIn.DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "lannolix-device-" + Guid.NewGuid().ToString("N"));
            StandIn.DeviceState.SetLocation(59.95, 10.80);
            // Otherwise Tray would read notifications left by an earlier test.
            new NotificationManager().CancelAll();
            return server;
        }

        /// <summary>
        /// Starts the app as a new process does (no configuration loaded yet) and waits for the
        /// server's configuration.
        /// </summary>
        static Host StartApp(bool background = false)
        {
            // Without clearing these, the statics from the previous start would take the place of
            // a configuration the new process has not loaded.
            foreach (var name in new[] { nameof(LannoLixImpl.RootConfiguration), nameof(LannoLixImpl.CurrentAppConfig), nameof(LannoLixImpl.LoadAppConfigTaskSource) })
                typeof(LannoLixImpl).GetProperty(name).SetValue(null, null);
            var host = Host.Start(background);
            host.Settle();
            for (var i = 0; i < 100 && !background && LannoLixImpl.LoadAppConfigTaskSource?.Task.IsCompleted != true; i++)
                host.Wait(100);
            return host;
        }

        /// <summary>
        /// Returns null when no notification with that id is in the tray.
        /// </summary>
        static StatusBarNotification Tray(int id) => NotificationManager.ActiveNotifications.FirstOrDefault(n => n.Id == id);

        [Fact]
        public void EnteringAVenuesGeofenceShowsItsNotificationAndLeavingCancelsIt()
        {
            using var server = StartServer();
            var host = StartApp();
            host.Do(() => Screen.Tap("Maritime"));

            // This point lies inside the Maritime Museum's widened fence; the wait gives the
            // geofence event time to reach the app.
            host.Do(() => StandIn.DeviceState.SetLocation(59.9105, 10.7262));
            host.Wait(1000);
            var shown = Tray(Constants.NOTIFICATION_ID_GEOFENCE);
            Assert.Equal("Maritime Museum", shown?.Notification.Title);
            Assert.Equal("Welcome aboard!", shown.Notification.Text);
            // Entering also records venue 1 and display 13 as nearby.
            Assert.Equal(1, Settings.NearbyVenueId);
            Assert.Equal(13, Settings.NearbyDisplayId);

            // Back outside, the notification is cancelled and the nearby venue is cleared.
            host.Do(() => StandIn.DeviceState.SetLocation(59.95, 10.80));
            host.Wait(1000);
            Assert.Null(Tray(Constants.NOTIFICATION_ID_GEOFENCE));
            Assert.Null(Settings.NearbyVenueId);
        }

        [Fact]
        public void WithNearbyNotificationsOffEnteringAGeofenceShowsNothing()
        {
            using var server = StartServer();
            var host = StartApp();
            // The setting is turned off before entering, so the entry is still recorded as nearby
            // but raises no notification.
            Settings.SetBoolValue(Constants.SETTINGS_KEY_GUIDE_NEARBY_NOTIFICATION, false);
            host.Do(() => Screen.Tap("Maritime"));

            host.Do(() => StandIn.DeviceState.SetLocation(59.9105, 10.7262));
            host.Wait(1000);
            Assert.Null(Tray(Constants.NOTIFICATION_ID_GEOFENCE));
            Assert.Equal(1, Settings.NearbyVenueId);
        }

        [Fact]
        public void StayingInAGeofenceMarksItNearbyWithoutANotification()
        {
            using var server = StartServer();
            var host = StartApp();

            // Calls the geofence handler directly with a Stayed transition for the Sculpture park
            // region; Result blocks until the handler finishes, and it marks venue 2 and display
            // 23 as nearby without notifying.
            var handled = GeofenceHelper.Instance.HandleGeofenceResult(new GeofenceResult { RegionId = "Sculpture park", Transition = GeofenceTransition.Stayed }).Result;

            Assert.True(handled);
            Assert.Equal(2, Settings.NearbyVenueId);
            Assert.Equal(23, Settings.NearbyDisplayId);
            Assert.Null(Tray(Constants.NOTIFICATION_ID_GEOFENCE));
        }

        [Fact]
        public void TappingTheNotificationSwitchesToTheVenueAndOpensItsGuide()
        {
            using var server = StartServer(singleGuide: true);
            var host = StartApp();
            host.Do(() => Screen.Tap("Maritime"));
            host.Do(() => Screen.Tap("Venues"));
            // Paused, so the app is in the background when the fence is entered and the
            // notification is tapped.
            host.Pause();
            host.Do(() => StandIn.DeviceState.SetLocation(59.9105, 10.7262));
            host.Wait(1000);

            // The tap runs inside Do so that it happens on the main loop; the wait gives the
            // switch to venue 1 and its guide time to complete.
            host.Do(() => Assert.True(NotificationManager.Tap(Constants.NOTIFICATION_ID_GEOFENCE)));
            host.Wait(2000);

            Assert.Equal(1, LannoLixImpl.CurrentAppConfig.Id);
            Assert.StartsWith("== page GuideContentPage", Screen.Show(host));
        }

        [Fact]
        public void ANotificationTappedWhenTheAppWasNotRunningStartsItOnTheVenuesGuide()
        {
            using var server = StartServer(singleGuide: true);
            // This first start stores the server's configuration in the data folder, which the
            // launcher then reuses through LANNOLIX_DATA.
            StartApp();
            // A new process, as Android starts one for the region: the launcher with --background.
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            // The launcher's build lies under the same configuration and framework folder names as
            // this test's output, taken from AppContext.BaseDirectory.
            var launcher = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet",
                $"\"{Path.Combine(GuideServer.Root, "stubs", "AndroidHost", "bin", output.Parent.Name, output.Name, "AndroidHost.dll")}\" --background --server {server.Port}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                Environment = { ["LANNOLIX_DATA"] = StandIn.DeviceState.DataFolder },
            });
            // The script puts the venue beacon in range, waits for its notification, taps it,
            // waits again and quits.
            launcher.StandardInput.Write($"beacon {Uuid} 100 1 -60\nwait 6000\ntap-notification {Constants.NOTIFICATION_ID_BEACON}\nwait 3000\nquit\n");
            // All output is read before WaitForExit, so a full output pipe cannot stall the
            // launcher.
            var screen = launcher.StandardOutput.ReadToEnd();
            launcher.WaitForExit();

            // Only the screen printed after the last wait is checked.
            Assert.StartsWith("> wait 3000\n== page GuideContentPage", screen.Substring(screen.LastIndexOf("> wait 3000")));
        }

        [Fact]
        public void WithOpenGuideOffTappingTheNotificationShowsTheContentPopup()
        {
            using var server = StartServer();
            var host = StartApp();
            // With opening the guide turned off, the tapped notification still switches to venue 1
            // but shows its content in a snack bar popup.
            Settings.SetBoolValue(Constants.SETTINGS_KEY_OPEN_GUIDE_ON_NOTIFICATION, false);
            host.Do(() => Screen.Tap("Maritime"));
            host.Do(() => Screen.Tap("Venues"));
            host.Pause();
            host.Do(() => StandIn.DeviceState.SetLocation(59.9105, 10.7262));
            host.Wait(1000);

            host.Do(() => Assert.True(NotificationManager.Tap(Constants.NOTIFICATION_ID_GEOFENCE)));
            host.Wait(2000);

            var screen = Screen.Show(host);
            Assert.Equal(1, LannoLixImpl.CurrentAppConfig.Id);
            Assert.Contains("== popup SnackBarPopupPage", screen);
            Assert.Contains("Lighthouse view", screen);
        }

        [Fact]
        public void InTheBackgroundAVenuesBeaconShowsItsWelcomeAndGoingOutOfRangeItsGoodbye()
        {
            using var server = StartServer();
            // The gallery's major uses the upper half of the unsigned 16-bit range.
            var venues = Path.Combine(server.DataFolder, "venues.json");
            File.WriteAllText(venues, File.ReadAllText(venues).Replace("\"BeaconMajor\": 200", "\"BeaconMajor\": 40000"));
            StartApp();
            // A process that Android starts for the region has no activity.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = null;
            // A background start does not wait for the configuration load.
            var host = StartApp(background: true);

            // After the edit above, major 40000 names the gallery; the six-second wait lets the
            // scan report the beacon.
            host.Do(() => BeaconsInRange.Put(Uuid, 40000, 1, -60));
            host.Wait(6000);
            Assert.Equal("Welcome to Art Gallery", Tray(Constants.NOTIFICATION_ID_BEACON)?.Notification.Text);
            Assert.Equal(2, Settings.NearbyVenueId);

            // Clearing the beacons takes the gallery out of range, which replaces the welcome with
            // the goodbye and clears the nearby venue.
            host.Do(BeaconsInRange.Clear);
            host.Wait(3000);
            Assert.StartsWith("Thank you for visiting", Tray(Constants.NOTIFICATION_ID_BEACON)?.Notification.Text);
            Assert.Null(Settings.NearbyVenueId);
        }

        [Fact]
        public void LeavingABackgroundRegionSaysGoodbyeForTheVenueKeptAsNearby()
        {
            using var server = StartServer();
            StartApp();
            // Set directly, so the goodbye names venue 2 without any beacon having been seen.
            Settings.NearbyVenueId = 2;

            // The false argument stands for leaving the region, as the goodbye asserted below
            // shows.
            Assert.True(LannoLixImpl.HandleBeaconRegionResult(new Plugin.Beacon.BeaconRegion("Forum", Uuid), false).Result);

            Assert.Equal("Thank you for visiting Art Gallery", Tray(Constants.NOTIFICATION_ID_BEACON)?.Notification.Text);
            Assert.Null(Settings.NearbyVenueId);
        }

        [Fact]
        public void UnpluggingTheHeadsetBlocksAVideoThatRequiresEarphonesAndPluggingItInFreesIt()
        {
            using var server = StartServer();
            var host = StartApp();
            host.Do(() => Screen.Tap("Maritime"));
            host.Do(() => Screen.Tap("Explore"));
            host.Do(() => Screen.Tap("Start"));
            // Puts a beacon in range of the started explore guide; the eleven-second wait lets it
            // offer the content behind Open.
            host.Do(() => BeaconsInRange.Put(Uuid, 100, 2, -60));
            host.Wait(11000);
            host.Do(() => Screen.Tap("Open"));
            const string block = "plugged in your EarPhones";

            // Only unplugging while the video is open shows the earphones block; plugging back in
            // removes it.
            host.Do(() => StandIn.DeviceState.SetHeadset(true));
            Assert.True(LannoLixImpl.IsAudioHeadsetConnected);
            host.Do(() => StandIn.DeviceState.SetHeadset(false));
            Assert.False(LannoLixImpl.IsAudioHeadsetConnected);
            Assert.Contains(block, Screen.Show(host));
            host.Do(() => StandIn.DeviceState.SetHeadset(true));
            Assert.DoesNotContain(block, Screen.Show(host));
        }

        [Fact]
        public void PauseAndResumeSetTheBackgroundStateAndTheFileChooserGetsOneResult()
        {
            using var server = StartServer();
            var host = StartApp();

            // Pause sets the background flag at once; after 600 ms, Resume clears it.
            host.Pause();
            Assert.True(LannoLixImpl.AppIsInBackground);
            host.Wait(600);
            host.Resume();
            Assert.False(LannoLixImpl.AppIsInBackground);

            var chooser = new ChooserCallback();
            host.Activity.Callback = chooser;
            var data = new Android.Content.Intent().SetData(Android.Net.Uri.Parse("content://files/1"));
            // The same file-chooser result is delivered twice, yet the callback must be called
            // only once.
            host.Activity.PerformActivityResult(host.Activity.FILE_CHOOSER_RESULT_CODE, Result.Ok, data);
            host.Activity.PerformActivityResult(host.Activity.FILE_CHOOSER_RESULT_CODE, Result.Ok, data);
            Assert.Equal(1, chooser.Calls);
        }

        [Fact]
        public void LowMemoryClearsTheImageCacheOnlyAtTheLevelsNamed()
        {
            using var server = StartServer();
            var host = StartApp();
            // The image service's cache is a private field, so it is read by reflection to count
            // its entries.
            var cache = (System.Collections.ICollection)typeof(FFImageLoading.ImageService).GetField("Cache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(FFImageLoading.ImageService.Instance);
            LannoLix.Common.BeaconGuide.Helpers.GuideContentHelper.PreLoadImagesFromUrl(server.BaseUrl + "files/image.png");
            // Waits up to two seconds for the preloaded image to land in the cache.
            for (var i = 0; i < 20 && cache.Count == 0; i++)
                host.Wait(100);

            // UiHidden leaves the cache as it is; RunningLow empties it.
            host.Application.OnTrimMemory(Android.Content.TrimMemory.UiHidden);
            Assert.NotEmpty(cache);
            host.Application.OnTrimMemory(Android.Content.TrimMemory.RunningLow);
            Assert.Empty(cache);
        }

        [Fact]
        public void TheFullScreenAppHidesTheNavigationBarAgainOnlyWhenItWasJustShown()
        {
            using var server = StartServer();
            var host = StartApp();
            var decor = host.Activity.Window.DecorView;
            // The Fullscreen UI flag is cast to StatusBarVisibility so it can be combined and
            // compared with HideNavigation.
            const Android.Views.StatusBarVisibility statusBarHidden = (Android.Views.StatusBarVisibility)Android.Views.SystemUiFlags.Fullscreen;
            host.Do(() => host.Activity.OnWindowFocusChanged(true));
            Assert.True(decor.SystemUiVisibility.HasFlag(Android.Views.StatusBarVisibility.HideNavigation | statusBarHidden));

            // Clearing only the status bar flag leaves it cleared, while clearing HideNavigation
            // brings both flags back.
            host.Do(() => decor.SystemUiVisibility &= ~statusBarHidden);
            Assert.False(decor.SystemUiVisibility.HasFlag(statusBarHidden));

            host.Do(() => decor.SystemUiVisibility &= ~Android.Views.StatusBarVisibility.HideNavigation);
            Assert.True(decor.SystemUiVisibility.HasFlag(Android.Views.StatusBarVisibility.HideNavigation | statusBarHidden));

            // Full screen is the app's: inside a venue too.
            host.Do(() => Screen.Tap("Maritime"));
            // After a venue opens, clearing both flags still brings both back.
            host.Do(() => decor.SystemUiVisibility &= ~(Android.Views.StatusBarVisibility.HideNavigation | statusBarHidden));
            Assert.True(decor.SystemUiVisibility.HasFlag(Android.Views.StatusBarVisibility.HideNavigation | statusBarHidden));
        }

        /// <summary>
        /// Counts the file-chooser results handed to the activity's callback and fails on a null
        /// one.
        /// </summary>
        class ChooserCallback : Java.Lang.Object, Android.Webkit.IValueCallback
        {
            public int Calls { get; private set; }

            public void OnReceiveValue(object value)
            {
                Assert.NotNull(value);
                Calls++;
            }
        }
    }
}
