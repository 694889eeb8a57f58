/*
 * Tests the Maritime venue's beacon guide: how it opens, which content it shows for the nearest
 * beacon or the GPS fence that holds the user, the HTML, image, audio and 360-video detail pages,
 * back navigation, language fallback and sharing. OpenGuide gives each test a fresh data folder
 * with stored settings, clears the beacons, turns Bluetooth and location on, and taps from the
 * venue into a named guide. ShowSchooner then ranges display 11's beacon and waits past the
 * first-launch hold. Tests that need other data edit the server's files before the guide opens,
 * then check Guide's title, its page list or the rendered screen.
 */
using System;
using System.IO;
using System.Linq;
using AndroidHost;
using LannoLix.BeaconGuide;
using LannoLix.Portable;
using LannoLix.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace LannoLix.Tests.Jobs
{
    [Collection("MainLoop")]
    public class GuideTests
    {
        /// <summary>
        /// The same beacon UUID that GuideMapTests ranges.
        /// </summary>
        const string Uuid = "921ebaaa-52ab-4fe5-bf00-aac13806630b";

        /// <summary>Starts the app, opens the Maritime Museum's guides list, picks a guide and starts it.</summary>
        static Host OpenGuide(string guide)
        {
            StandIn.DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "lannolix-guide-" + Guid.NewGuid().ToString("N"));
            // A returning visitor, who has seen the venue's guide intro and keeps the guide full screen.
            Directory.CreateDirectory(StandIn.DeviceState.DataFolder);
            File.WriteAllText(Path.Combine(StandIn.DeviceState.DataFolder, "settings.json"), "{ \"OnGuideShowIntroKey1\": \"False\", \"IsFullscreenGuide1\": \"True\" }");
            AltBeaconOrg.BoundBeacon.BeaconsInRange.Clear();
            // Reset on every open, because GuideMapTests changes the same shared device state.
            StandIn.DeviceState.IsBluetoothOn = true;
            StandIn.DeviceState.IsLocationServiceOn = true;
            var host = Host.Start(background: false);
            host.Settle();
            // Up to 20 waits of 500 ms for the venues list to show the venue.
            for (var i = 0; i < 20 && !Screen.Show(host).Contains("Maritime"); i++)
                host.Wait(500);
            host.Do(() => Screen.Tap("Maritime"));
            host.Do(() => Screen.Tap(guide));
            host.Do(() => Screen.Tap("Start"));
            return host;
        }

        static GuideCarouselPage Guide =>
            ((FlyoutPage)Application.Current.MainPage).Detail.Navigation.NavigationStack.OfType<GuideCarouselPage>().LastOrDefault();

        /// <summary>
        /// ViewType names of the guide's items in order; before any content they are {"Map",
        /// "Explore"}.
        /// </summary>
        static string[] Pages => Guide.ItemsSource.Cast<GuideViewItem>().Select(i => i.ViewType.ToString()).ToArray();

        /// <summary>
        /// The UUID and the 100 stay fixed; only the minor and the RSSI change between calls.
        /// </summary>
        static void Beacon(Host host, int minor, int rssi) => host.Do(() => AltBeaconOrg.BoundBeacon.BeaconsInRange.Put(Uuid, 100, minor, rssi));

        /// <summary>Display 11 in range; the guide shows its content once the first-launch hold (10 s) is over.</summary>
        static Host ShowSchooner()
        {
            var host = OpenGuide("Explore");
            Beacon(host, 1, -60);
            // 11 s outlasts the 10 s hold.
            host.Wait(11000);
            return host;
        }

        [Fact]
        public void GuideOpensFromTheModalLandingPageWithTheVenuesStartPages()
        {
            using var server = GuideServer.Start();
            var host = OpenGuide("Explore");

            Assert.NotNull(Guide);
            // The guide replaced the landing page it was started from, so no modal page is left.
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
            Assert.Equal(new[] { "Map", "Explore" }, Pages);
            Assert.StartsWith("== page GuideContentPage", Screen.Show(host));
        }

        [Fact]
        public void AVenueWhoseOnlyGuideIsTheFreeExhibitionOpensTheFreeGuide()
        {
            using var server = GuideServer.Start();
            var path = Path.Combine(server.DataFolder, "guide-1.json");
            var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path));
            // Removing the route exhibitions and every map leaves only the free exhibition, so the
            // guide has no Map page and no selected exhibition.
            json["Exhibitions"].Where(e => (bool?)e["Route"] == true).ToList().ForEach(e => e.Remove());
            json["Maps"] = new Newtonsoft.Json.Linq.JArray();
            File.WriteAllText(path, json.ToString());
            // The venue shows the only guide's landing page at once.
            var host = OpenGuide("Start guide");

            Assert.NotNull(Guide);
            Assert.Null(LannoLix.Common.LannoLixImpl.SelectedGuideExhibition);
            Assert.Equal(new[] { "Explore" }, Pages);
        }

        [Fact]
        public void ARouteWhoseMapCannotBeLoadedOpensOnlyOnceTryAgainGetsItAndTheFreeGuideIsNoRoute()
        {
            using var server = GuideServer.Start();
            var host = OpenGuide("Harbour walk");
            // Back to the venue, then the server goes down before the route is opened again, so
            // its map cannot load.
            host.Back();
            server.Stop();
            host.Do(() => Screen.Tap("Harbour walk"));
            host.Do(() => Screen.Tap("Start"));
            Assert.Null(Guide);
            Assert.Contains("[Try Again]", Screen.Show(host));

            // With the server back, "Try again" opens the route's guide with its exhibition
            // selected.
            server.Restart();
            host.Do(() => Screen.Tap("Try again"));
            Assert.NotNull(Guide);
            Assert.NotNull(LannoLix.Common.LannoLixImpl.SelectedGuideExhibition);

            host.Back();
            // The free guide opened afterwards clears the selected exhibition.
            host.Do(() => Screen.Tap("Explore"));
            host.Do(() => Screen.Tap("Start"));
            Assert.NotNull(Guide);
            Assert.Null(LannoLix.Common.LannoLixImpl.SelectedGuideExhibition);
        }

        [Fact]
        public void NearestConfiguredBeaconGivesTheContentAndAnUnknownOneChangesNothing()
        {
            using var server = GuideServer.Start();
            var host = ShowSchooner();
            Assert.Equal("The schooner", Guide.Title);
            // Once content is shown, Main, Detail and Game pages come before Map and Explore.
            Assert.Equal(new[] { "Main", "Detail", "Game", "Map", "Explore" }, Pages);

            // Minor 9 is not configured: even at -40 it leaves the content as it was.
            Beacon(host, 9, -40);
            host.Wait(3000);
            Assert.Equal("The schooner", Guide.Title);

            // Minor 1 drops to -90 while minor 2 comes in at -50; -50 is the stronger signal, so
            // display 2's "Harbour film" takes over.
            Beacon(host, 1, -90);
            Beacon(host, 2, -50);
            host.Wait(3000);
            Assert.Equal("Harbour film", Guide.Title);
            Assert.Contains("Harbour film", Screen.Show(host));
        }

        [Fact]
        public void WithoutBeaconsOrAfterTheyGoTheGpsDisplayWhoseRadiusHoldsTheUserBecomesTheContent()
        {
            using var server = GuideServer.Start();
            // A second display's fence overlaps the lighthouse's, 22 m north of it.
            var guide = Path.Combine(server.DataFolder, "guide-1.json");
            // Adds display 14, "Pier", 30 m fence, showing item 12, plus its map point; on map
            // points X is longitude and Y latitude. Each Replace only works if its search text
            // matches the file exactly. The 0.0002° latitude step from the lighthouse is the 22 m
            // noted above.
            File.WriteAllText(guide, File.ReadAllText(guide)
                .Replace("\"DisplayedItemId\": 13 } ]", "\"DisplayedItemId\": 13 }, { \"Id\": 14, \"Name\": \"Pier\", \"Latitude\": 59.9107, \"Longitude\": 10.7262, \"RadiusInMeter\": 30, \"DisplayedItemId\": 12 } ]")
                .Replace("\"Order\": 3 } ]", "\"Order\": 3 }, { \"DisplayId\": 14, \"X\": 10.7262, \"Y\": 59.9107, \"Order\": 4 } ]"));
            var host = OpenGuide("Harbour walk");
            // Inside the lighthouse's fence at its own point, with no beacon ranged.
            host.Do(() => StandIn.DeviceState.SetLocation(59.9105, 10.7262));
            host.Wait(11000);

            Assert.Equal("Lighthouse view", Guide.Title);
            Assert.Equal("Video_360", Guide.ItemsSource.Cast<GuideViewItem>().First(i => i.ViewType == GuideViewType.Detail).ContentType.ToString());

            // A beacon takes over; once it has gone for the empty passes' count, the next GPS fix gives the display again.
            Beacon(host, 2, -60);
            host.Wait(3000);
            Assert.Equal("Harbour film", Guide.Title);
            // After the beacon goes, 12 s covers the empty passes the guide waits for before it
            // turns back to GPS.
            host.Do(() => AltBeaconOrg.BoundBeacon.BeaconsInRange.Clear());
            host.Wait(12000);
            host.Do(() => StandIn.DeviceState.SetLocation(59.9105, 10.7262));
            host.Wait(2000);
            Assert.Equal("Lighthouse view", Guide.Title);

            // Still inside the lighthouse's fence but nearer the pier's: after the 5 s hold the pier's display takes over.
            host.Wait(6000);
            // At 59.9107 the user is at the pier's point and about 22 m from the lighthouse's, so
            // the nearer pier wins and shows item 12, "Harbour film".
            host.Do(() => StandIn.DeviceState.SetLocation(59.9107, 10.7262));
            host.Wait(2000);
            Assert.Equal("Harbour film", Guide.Title);
        }

        [Fact]
        public void HtmlDetailSendsOnlyLinksOffTheServerToTheBrowser()
        {
            using var server = GuideServer.Start();
            var host = ShowSchooner();
            host.Do(() => Screen.Tap("Open"));
            var web = Screen.TopPage(Application.Current.MainPage).Descendants().OfType<Xam.Plugin.WebView.Abstractions.FormsWebView>().Single();
            Assert.Contains("<h1>The schooner</h1>", web.Source);

            var site = LannoLix.Common.LannoLixImpl.RootConfiguration.BaseUrl;
            // A link on the server's own site stays in the web view and becomes CurrentUrl.
            host.Do(() => web.FollowLink(site + "files/more.html"));
            // A link to another site opens in the browser, as does a foreign link that names the
            // server only in its query.
            host.Do(() => web.FollowLink("https://example.org/schooner"));
            // A foreign page that only names the server in its query leaves the app too.
            host.Do(() => web.FollowLink("https://example.org/share?from=" + site));

            Assert.Equal(site + "files/more.html", web.CurrentUrl);
            Assert.Contains(new Uri("https://example.org/schooner"), Xamarin.Essentials.Browser.OpenedUris);
            Assert.Contains(new Uri("https://example.org/share?from=" + site), Xamarin.Essentials.Browser.OpenedUris);
            Assert.DoesNotContain(new Uri(site + "files/more.html"), Xamarin.Essentials.Browser.OpenedUris);
        }

        [Fact]
        public void ImageDetailShowsTheContentsImageAndTexts()
        {
            using var server = GuideServer.Start();
            var guide = Path.Combine(server.DataFolder, "guide-1.json");
            // Turns content 111 from Html into Image, so "Open" shows the image detail.
            File.WriteAllText(guide, File.ReadAllText(guide).Replace("\"Id\": 111, \"Type\": \"Html\"", "\"Id\": 111, \"Type\": \"Image\""));
            var host = ShowSchooner();
            host.Do(() => Screen.Tap("Open"));

            var screen = Screen.Show(host);
            Assert.Contains("image: " + server.BaseUrl + "files/image.png", screen);
            // Screen renders a title and its indented text as two lines.
            Assert.Contains("The schooner\n  Built in 1890", screen);
        }

        [Fact]
        public void AudioDetailForTheChosenAudiencePlaysSeeksAndPausesWithTheApp()
        {
            using var server = GuideServer.Start();
            var host = OpenGuide("Explore");
            // The last carousel page is Explore, where audience and language are chosen.
            host.Do(() => Guide.CurrentPage = Guide.Children.Last());
            host.Do(() => Screen.Tap("Audiences"));
            host.Do(() => Screen.Tap("Children"));
            Beacon(host, 1, -60);
            host.Wait(11000);
            Assert.Equal("The schooner for kids", Guide.Title);

            host.Do(() => Screen.Tap("Open"));
            // 1.5 s of playback makes Progress greater than zero.
            host.Wait(1500);
            var player = Screen.TopPage(Application.Current.MainPage).Descendants().OfType<LannoLix.Portable.Helpers.AudioPlayer>().Single();
            Assert.Equal(LannoLix.Portable.Helpers.AudioPlayer.StatePlaying, player.PlaybackState);
            Assert.EndsWith("files/schooner.mp3", player.Url);
            Assert.True(player.Progress > 0);

            var slider = Screen.TopPage(Application.Current.MainPage).Descendants().OfType<Slider>().Single();
            host.Do(() => slider.Value = 0.5);
            // Moving the slider to 0.5 seeks there; the upper bound of 0.7 leaves room for
            // playback moving on.
            Assert.InRange(player.Progress, 0.5m, 0.7m);

            // Pausing the app stops playback.
            host.Pause();
            Assert.NotEqual(LannoLix.Portable.Helpers.AudioPlayer.StatePlaying, player.PlaybackState);
        }

        [Fact]
        public void Video360DetailAutoStartsInItsWebPageAndAnswersThePagesCodes()
        {
            using var server = GuideServer.Start();
            var host = OpenGuide("Harbour walk");
            host.Do(() => StandIn.DeviceState.SetLocation(59.9105, 10.7262));
            host.Wait(11000);
            host.Do(() => Screen.Tap("Open"));
            var web = Screen.TopPage(Application.Current.MainPage).Descendants().OfType<Xam.Plugin.WebView.Abstractions.FormsWebView>().Single();
            // On opening, both auto-start and the reply to the page are injected.
            Assert.Contains("startPlayback()", web.InjectedJavascript);
            Assert.Contains("doOnWebClient(4000,\"\")", web.InjectedJavascript);

            // A 400 message from the page brings up the dialog popup.
            host.Do(() => Screen.Script("{\"action\":\"doOnDevice\",\"data\":{\"StatusCode\":400}}"));

            Assert.Contains("== popup DialogPopupPage", Screen.Show(host));
        }

        [Fact]
        public void PagesNavigateAndBackReturnsToTheFirstPageThenLeaves()
        {
            using var server = GuideServer.Start();
            var host = ShowSchooner();
            host.Do(() => Screen.Tap("Open"));
            // "Open" moves from the main page (index 0) to the detail (1), and "Next" goes on to
            // 2.
            Assert.Equal(1, Guide.Children.IndexOf(Guide.CurrentPage));
            host.Do(() => Screen.Tap("Next"));
            Assert.Equal(2, Guide.Children.IndexOf(Guide.CurrentPage));

            // The first Back returns to index 0 rather than 1; the second leaves the guide.
            host.Back();
            Assert.Equal(0, Guide.Children.IndexOf(Guide.CurrentPage));
            host.Back();
            Assert.Null(Guide);
        }

        [Fact]
        public void ContentWithoutTheChosenLanguageFallsBackToEnglishAndOffersTheChange()
        {
            using var server = GuideServer.Start();
            var guide = Path.Combine(server.DataFolder, "guide-1.json");
            var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(guide));
            // Removing content 112 leaves the schooner with no content in the language chosen
            // below, so the guide falls back, as the asserts show.
            json["Items"][0]["Contents"].Where(c => (int)c["Id"] == 112).Single().Remove();
            File.WriteAllText(guide, json.ToString());
            var host = OpenGuide("Explore");
            host.Do(() => Guide.CurrentPage = Guide.Children.Last());
            host.Do(() => Screen.Tap("Languages"));
            host.Do(() => Screen.Tap("Norsk"));

            // The snackbar stays 5 s: a watcher notes it while the guide runs.
            string snackbar = null;
            var done = false;
            // The snackbar comes and goes during the 11 s wait, so a background task checks the
            // popup stack every 20 ms and keeps the first message it finds.
            var watcher = System.Threading.Tasks.Task.Run(async () =>
            {
                while (!done && snackbar == null)
                {
                    snackbar = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.OfType<global::Popups.Pages.SnackBarPopupPage>().Select(p => (p.BindingContext as global::Popups.ViewModels.PopupSnackBarViewModel)?.Message).FirstOrDefault();
                    await System.Threading.Tasks.Task.Delay(20);
                }
            });
            Beacon(host, 1, -60);
            host.Wait(11000);
            done = true;
            // Waits for the watcher to end before reading snackbar.
            watcher.Wait();

            Assert.Equal("The schooner", Guide.Title);
            Assert.EndsWith(": English", snackbar);
        }

        [Fact]
        public void SharingTheContentShowsTheLinkTheServerStored()
        {
            using var server = GuideServer.Start();
            var host = ShowSchooner();
            host.Do(() => Screen.Tap("Open"));
            host.Do(() => Screen.Tap("Share"));
            host.Wait(1000);

            // The last item handed to the share plugin holds the link that was shared.
            var url = Plugin.Share.CrossShare.Shared.Last().Url;
            Assert.StartsWith(server.BaseUrl + "api/Client/GetSharedContent?id=", url);
            using var client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { UseProxy = false });
            // The shared link, fetched from the server, returns the content's text.
            Assert.Contains("She sailed the coast", client.GetStringAsync(url).Result);
        }
    }
}
