/*
 * Drives the running app through its games screens against a GuideServer and checks three things:
 * what the screen shows, what LannoLixImpl's static game state holds, and what the server stores
 * for this device. Each test starts the server, then StartIn gives the app a fresh data folder,
 * clears the static games list and active game, starts the host and enters a venue. Further
 * helpers tap through to a game's details, a task page or the guide's game page. Task pages are
 * driven by feeding Screen.Script the JSON messages the page itself would send, and the app's
 * replies are read back from the web view's InjectedJavascript.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using AndroidHost;
using LannoLix.Common;
using LannoLix.Common.Pages;
using LannoLix.Tests.Support;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace LannoLix.Tests.Jobs
{
    [Collection("MainLoop")]
    public class GamesTests
    {
        /// <summary>
        /// Returns a host with the venue open and, usually, its games list loaded. Each wait loop
        /// gives up after 20 passes of 500 ms (about 10 s) and the method returns either way, so a
        /// slow server shows up as a failing tap or assert later on.
        /// </summary>
        static Host StartIn(string venue)
        {
            // A new folder for every call keeps an earlier test's stored settings, such as a
            // switched-off prompt, from reaching this one; the GUID in "N" format makes the name
            // unique.
            StandIn.DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "lannolix-games-" + Guid.NewGuid().ToString("N"));
            // A new process: no games kept from an earlier test.
            LannoLixImpl.GamesList = null;
            LannoLixImpl.ActiveGame = null;
            var host = Host.Start(background: false);
            host.Settle();
            // An earlier test in this process may have left the app in a venue: back to the venues.
            if (Screen.Show(host).Contains("Venues") && !Screen.Show(host).Contains("== page VenuesListPage"))
                host.Do(() => Screen.Tap("Venues"));
            // The venue's name may not be on screen right after start, so the tap waits until
            // Screen.Show contains it.
            for (var i = 0; i < 20 && !Screen.Show(host).Contains(venue); i++)
                host.Wait(500);
            host.Do(() => Screen.Tap(venue));
            // Entering a venue fills LannoLixImpl.GamesList some time after the tap; polling for
            // non-null keeps the next "Games" tap from finding an empty venue.
            for (var i = 0; i < 20 && LannoLixImpl.GamesList == null; i++)
                host.Wait(500);
            return host;
        }

        /// <summary>
        /// Read anew on every use, because each tap can push or pop a page.
        /// </summary>
        static Page Top => Screen.TopPage(Application.Current.MainPage);

        /// <summary>The games as the server keeps them for this client.</summary>
        static string ServerGames(GuideServer server, int venueId)
        {
            // Without a proxy the request goes straight to the server's BaseUrl.
            using var client = new HttpClient(new HttpClientHandler { UseProxy = false });
            // Blocks on .Result until the reply arrives. The ClientId is this device's DeviceId,
            // so the reply holds this client's games; tests search the raw JSON for
            // "\"IsActive\":true" or false instead of parsing it.
            return client.GetStringAsync($"{server.BaseUrl}api/Client/GetGames?VenueId={venueId}&LanguageId=1&ClientId={LannoLix.Util.Helpers.Settings.DeviceId}").Result;
        }

        /// <summary>Art Gallery (content always allowed): starts its game and opens the task of a content.</summary>
        static Host OpenTask(string content)
        {
            var host = StartIn("Art Gallery");
            host.Do(() => Screen.Tap("Games"));
            // This tap brings up the "Play: …" prompt (see GameDetailsStartAndStopAskFirst…), and
            // "Play" confirms it, so the game is active before a content is picked.
            host.Do(() => Screen.Tap("StreamImageSource"));
            host.Do(() => Screen.Tap("Play"));
            host.Do(() => Screen.Tap(content));
            // Leaves the host on the HtmlGamePage that the task tests script against and check
            // with Top.
            host.Do(() => Screen.Tap("tab Task"));
            return host;
        }

        /// <summary>
        /// The data is spliced in raw, so it must already be a complete JSON value.
        /// </summary>
        static void Js(Host host, string data) => host.Do(() => Screen.Script("{\"action\":\"doOnDevice\",\"data\":" + data + "}"));

        /// <summary>
        /// Builds the message a task page sends with an answer. In the interpolated string each
        /// pair of braces becomes one brace, so Answer(213, "bronze") ends in
        /// …"TaskId":213,"Answer":"bronze"}}}, closing PostData, Data and the outer object. The
        /// answer is not escaped, so it must contain no quote or backslash.
        /// </summary>
        static string Answer(int taskId, string answer) =>
            "{\"StatusCode\":3002,\"Data\":{\"ApiRequest\":\"SetGameTaskResult\",\"ResultAction\":5001,\"PostData\":{\"ClientId\":\""
            + LannoLix.Util.Helpers.Settings.DeviceId + $"\",\"TaskId\":{taskId},\"Answer\":\"{answer}\"}}}}}}";

        /// <summary>
        /// The last GuideCarouselPage on the flyout Detail's stack, or null when no guide is open;
        /// the cast throws if MainPage is not a FlyoutPage.
        /// </summary>
        static LannoLix.BeaconGuide.GuideCarouselPage Guide =>
            ((FlyoutPage)Application.Current.MainPage).Detail.Navigation.NavigationStack.OfType<LannoLix.BeaconGuide.GuideCarouselPage>().LastOrDefault();

        /// <summary>
        /// Index of the Game item in ItemsSource, or -1 when there is none. Callers use it as an
        /// index into Guide.Children, which relies on the children following ItemsSource order.
        /// </summary>
        static int GamePage() => Guide.ItemsSource.Cast<LannoLix.Portable.GuideViewItem>().ToList().FindIndex(i => i.ViewType == LannoLix.Portable.GuideViewType.Game);

        /// <summary>The Maritime Museum's guide shows the schooner, whose content has a task; its game page starts the game.</summary>
        static Host StartGameInTheGuide()
        {
            var host = StartIn("Maritime");
            // Starts with no beacons, so only the one put below is ranged.
            AltBeaconOrg.BoundBeacon.BeaconsInRange.Clear();
            host.Do(() => Screen.Tap("Explore"));
            host.Do(() => Screen.Tap("Adults"));
            host.Do(() => Screen.Tap("Start"));
            // Minor 1 at RSSI -60, with the arguments named as in GuideTests.Beacon; it goes in
            // after "Start", once the guide is ranging.
            host.Do(() => AltBeaconOrg.BoundBeacon.BeaconsInRange.Put("921ebaaa-52ab-4fe5-bf00-aac13806630b", 100, 1, -60));
            // 11 s outlasts the guide's 10 s first-launch hold, after which the schooner's content
            // and its game page appear.
            host.Wait(11000);

            // The game page offers the game once: seen from the details, it is not offered again.
            host.Do(() => Guide.CurrentPage = Guide.Children[1]);
            host.Do(() => Guide.CurrentPage = Guide.Children[GamePage()]);
            Assert.Contains("The harbour quiz", Screen.Show(host));
            Assert.False(LannoLix.Common.Helpers.GameHelper.ShowDialogToPlayGame(LannoLixImpl.GamesList.First()));
            host.Do(() => Screen.Tap("Start"));
            // "Start" on the game page makes game 11 the active game.
            Assert.Equal(11, LannoLixImpl.ActiveGame?.Id);
            // Starting the game leaves the carousel on the game page.
            Assert.Equal(GamePage(), Guide.Children.IndexOf(Guide.CurrentPage));
            return host;
        }

        [Fact]
        public void GuideContentWithATaskGetsTheGamePageThatStartsTheGame()
        {
            using var server = GuideServer.Start();
            var host = StartGameInTheGuide();

            // Task 111 is answered with "1890"; the status message after it is what the asserts
            // below follow.
            Js(host, Answer(111, "1890"));
            Js(host, "{\"StatusCode\":1002}");
            // After these two messages the active game counts one solved task and a Result of 33.
            Assert.Equal(1, LannoLixImpl.ActiveGame.SolvedTasksCount);
            Assert.Equal(33, LannoLixImpl.ActiveGame.Result);
        }

        [Fact]
        public void LeavingAnUnsolvedTaskInTheGuideOffersToGoBackSkipItOrStopTheGame()
        {
            using var server = GuideServer.Start();
            var host = StartGameInTheGuide();

            // With the task unsolved, moving past the game page brings up a prompt offering
            // "Complete"; choosing it puts the carousel back on the game page.
            host.Do(() => Guide.CurrentPage = Guide.Children[GamePage() + 1]);
            Assert.Contains("[Complete]", Screen.Show(host));
            host.Do(() => Screen.Tap("Complete"));
            Assert.Equal(GamePage(), Guide.Children.IndexOf(Guide.CurrentPage));

            host.Do(() => Guide.CurrentPage = Guide.Children[GamePage() + 1]);
            // The first "Pause" opens a confirmation that names the game, and the second confirms
            // it, which clears ActiveGame.
            host.Do(() => Screen.Tap("Pause"));
            Assert.Contains("Pause: Harbour quiz", Screen.Show(host));
            host.Do(() => Screen.Tap("Pause"));
            Assert.Null(LannoLixImpl.ActiveGame);
        }

        [Fact]
        public void GamesListShowsTheVenuesGamesWithProgress()
        {
            using var server = GuideServer.Start();
            // The data file is edited before StartIn, so the app never reads the one-game version.
            var guide = Path.Combine(server.DataFolder, "guide-1.json");
            var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(guide));
            // Game 12 copies game 11 with a new title, and its task ids move up by 10 so they
            // don't clash with game 11's: task 111 becomes 121, the one answered on the server
            // below.
            var second = (Newtonsoft.Json.Linq.JObject)json["Games"][0].DeepClone();
            second["Id"] = 12;
            second["Texts"][0]["ShortTitle"] = "Lighthouse hunt";
            foreach (var task in second["GameTasks"])
                task["Id"] = (int)task["Id"] + 10;
            ((Newtonsoft.Json.Linq.JArray)json["Games"]).Add(second);
            File.WriteAllText(guide, json.ToString());

            var host = StartIn("Maritime");
            // Played on another device of the visitor: 10 of the hunt's 30 points.
            using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }))
                foreach (var (api, data) in new[] { ("StartGame", "\"GameId\":12"), ("SetGameTaskResult", "\"TaskId\":121,\"Answer\":\"1890\"") })
                    client.PostAsync(server.BaseUrl + "api/Client/" + api, new StringContent("{\"ClientId\":\"" + LannoLix.Util.Helpers.Settings.DeviceId + "\"," + data + "}",
                        System.Text.Encoding.UTF8, "application/json")).Wait();
            // The list is opened only after both posts, so its rows show the server's progress.
            host.Do(() => Screen.Tap("Games"));
            host.Do(() => Screen.Tap("Adults"));
            var screen = Screen.Show(host);

            Assert.StartsWith("== page GameItemsListPage", screen);
            // The untouched game shows 0/3 and no progress line.
            Assert.Contains("Harbour quiz | Three questions on the way. | 0/3", screen);
            Assert.Contains("Lighthouse hunt | Three questions on the way. | 1/3 | Game Progress | 33%", screen);
        }

        [Fact]
        public void GameDetailsShowATaskNearbyWhileTheGuideRangesItsBeacon()
        {
            using var server = GuideServer.Start();
            var host = StartIn("Maritime");
            // The guide keeps ranging behind other pages with background playback (a stored setting).
            LannoLix.Util.Helpers.Settings.SetBoolValue("GuideBackgroundPlaybackKey", true);
            AltBeaconOrg.BoundBeacon.BeaconsInRange.Clear();
            host.Do(() => Screen.Tap("Explore"));
            host.Do(() => Screen.Tap("Adults"));
            host.Do(() => Screen.Tap("Start"));
            host.Do(() => AltBeaconOrg.BoundBeacon.BeaconsInRange.Put("921ebaaa-52ab-4fe5-bf00-aac13806630b", 100, 1, -55));
            host.Do(() => Screen.Tap("Games"));
            // Gives the ranged beacon 2 s to reach the details page.
            host.Wait(2000);

            Assert.StartsWith("== page GameDetailsPage", Screen.Show(host));
            // While the schooner's beacon is ranged, its row ends in "Yes".
            Assert.Contains("The schooner | Game Over: 0/10 | Yes", Screen.Show(host));
        }

        [Fact]
        public void GameDetailsStartAndStopAskFirstAndDoNotShowAgainIsKept()
        {
            using var server = GuideServer.Start();
            var host = StartIn("Art Gallery");
            host.Do(() => Screen.Tap("Games"));
            // In the Art Gallery, "Games" opens the details of "Art detective" directly, not a
            // list.
            Assert.StartsWith("== page GameDetailsPage \"Art detective\"", Screen.Show(host));
            Assert.Contains("Sculpture park", Screen.Show(host));

            host.Do(() => Screen.Tap("StreamImageSource"));
            Assert.Contains("Play: Art detective", Screen.Show(host));
            // "Do not show" is ticked before "Play" and is kept for later starts.
            host.Do(() => Screen.Tap("Do not show"));
            host.Do(() => Screen.Tap("Play"));
            // The start reaches the server: venue 2's games now hold "IsActive":true.
            Assert.Contains("\"IsActive\":true", ServerGames(server, 2));

            host.Do(() => Screen.Tap("StreamImageSource"));
            // While the game is active, the same tap offers "Pause" instead.
            Assert.Contains("Pause: Art detective", Screen.Show(host));
            host.Do(() => Screen.Tap("Pause"));
            Assert.Contains("\"IsActive\":false", ServerGames(server, 2));
            Assert.Null(LannoLixImpl.ActiveGame);

            // The start prompt was switched off: the game starts at once.
            host.Do(() => Screen.Tap("StreamImageSource"));
            // No popup at all: the kept choice skips the prompt.
            Assert.DoesNotContain("== popup", Screen.Show(host));
            Assert.Contains("\"IsActive\":true", ServerGames(server, 2));
        }

        [Fact]
        public void PlayingATaskWithItsHintWritesTheResultBack()
        {
            using var server = GuideServer.Start();
            var host = OpenTask("Sculpture park");
            // Single: the task page holds exactly one web view.
            var web = Top.Descendants().OfType<FormsWebView>().Single();
            // The reply the app injects when the page opens.
            Assert.Contains("doOnWebClient(4000,\"\")", web.InjectedJavascript);

            // After this message the "Open Hint?" prompt appears; "Use" shows the hint text and
            // injects HintIsUsed() into the page.
            Js(host, "{\"StatusCode\":1004}");
            Assert.Contains("Open Hint?", Screen.Show(host));
            host.Do(() => Screen.Tap("Use"));
            Assert.Contains("It has turned green.", Screen.Show(host));
            Assert.Contains("HintIsUsed()", web.InjectedJavascript);
            host.Do(() => Screen.Tap("OK"));

            Js(host, Answer(213, "bronze"));
            // The app answers the task page with doOnWebClient(5001,{…}), and the payload carries
            // "TaskResult":3.
            Assert.Contains(web.InjectedJavascript, s => s.StartsWith("doOnWebClient(5001,{") && s.Contains("\"TaskResult\":3"));
            // After this message the app goes back to the game details, where the content shows
            // 3/5.
            Js(host, "{\"StatusCode\":1003}");

            var screen = Screen.Show(host);
            Assert.StartsWith("== page GameDetailsPage", screen);
            Assert.Contains("Sculpture park | Game Over: 3/5", screen);
            Assert.Equal(1, LannoLixImpl.ActiveGame.SolvedTasksCount);
        }

        [Fact]
        public void AnAnswerTheServerRefusesLeavesTheTaskOpenAndCancelGoesBackToTheContent()
        {
            using var server = GuideServer.Start();
            // The game is opened on the device before the server stops it below.
            var host = OpenTask("The storm");
            var web = Top.Descendants().OfType<FormsWebView>().Single();
            // The game stops on the server meanwhile (another device of the visitor): the answer is refused.
            using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }))
                client.PostAsync(server.BaseUrl + "api/Client/StopGame", new StringContent(
                    "{\"ClientId\":\"" + LannoLix.Util.Helpers.Settings.DeviceId + "\"}", System.Text.Encoding.UTF8, "application/json")).Wait();

            Js(host, Answer(211, "3"));
            // A refused answer comes back as doOnWebClient(5001,false), and the task page stays
            // open.
            Assert.Contains("doOnWebClient(5001,false)", web.InjectedJavascript);
            Assert.IsType<HtmlGamePage>(Top);

            // "Later" in the prompt this message brings up leaves the task for the exhibition
            // content page.
            Js(host, "{\"StatusCode\":1001}");
            host.Do(() => Screen.Tap("Later"));
            Assert.IsType<LannoLix.Common.BeaconGuide.Pages.ExhibitionContentPage>(Top);
        }

        [Fact]
        public void TheTaskPagesStatusCodesTurnTheSpinnerAndShowTheErrorDialogs()
        {
            using var server = GuideServer.Start();
            var host = OpenTask("Sculpture park");

            // 100 turns the spinner on and 200 turns it off.
            Js(host, "{\"StatusCode\":100}");
            Assert.Contains("(a spinner turns)", Screen.Show(host));
            Js(host, "{\"StatusCode\":200}");
            Assert.DoesNotContain("(a spinner turns)", Screen.Show(host));

            Js(host, "{\"StatusCode\":500}");
            // "Try Again" in the 500 dialog keeps the task page.
            host.Do(() => Screen.Tap("Try Again"));
            Assert.IsType<HtmlGamePage>(Top);

            // 400 brings up two dialogs in a row; after the second, the game has stopped both on
            // the device and on the server.
            Js(host, "{\"StatusCode\":400}");
            Assert.Contains("An error was encountered.", Screen.Show(host));
            host.Do(() => Screen.Tap("Ok"));
            Assert.Contains("Gameplay failed!", Screen.Show(host));
            host.Do(() => Screen.Tap("Ok"));
            Assert.Null(LannoLixImpl.ActiveGame);
            Assert.Contains("\"IsActive\":false", ServerGames(server, 2));
        }

        [Fact]
        public void SolvingTheLastTaskCompletesTheGameWithItsDialog()
        {
            using var server = GuideServer.Start();
            var guide = Path.Combine(server.DataFolder, "guide-2.json");
            var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(guide));
            // Only task 213 is left in the game, so the single answer below solves its last task.
            json["Games"][0]["GameTasks"] = new Newtonsoft.Json.Linq.JArray(json["Games"][0]["GameTasks"].Where(t => (int)t["Id"] == 213));
            File.WriteAllText(guide, json.ToString());
            var host = OpenTask("Sculpture park");

            Js(host, Answer(213, "bronze"));
            // After this message the completion dialog appears, and "Done" clears ActiveGame.
            Js(host, "{\"StatusCode\":1005}");
            Assert.Contains("Congratulations!", Screen.Show(host));
            host.Do(() => Screen.Tap("Done"));
            Assert.Null(LannoLixImpl.ActiveGame);
        }
    }
}
