/*
 * Drives the content pages from the app's start against the local guide server. It covers
 * exhibitions with an audience choice, the guides list and its modal landing page, About, RSS
 * news, podcast playback, Twitter, the web site page and static HTML pages, including failed loads
 * and their retries. StartApp points the app at a fresh data folder and reloads the configuration,
 * because static state survives between tests in one process. Tap retries until the text appears
 * and returns the screen dump that every assertion reads.
 */
using System;
using System.IO;
using System.Linq;
using AndroidHost;
using LannoLix.Tests.Support;
using Newtonsoft.Json.Linq;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace LannoLix.Tests.Jobs
{
    /// <summary>The content pages, each from the program's start against the guide server stand-in.</summary>
    [Collection("MainLoop")]
    public class ContentPagesTests
    {
        /// <summary>
        /// The statics are not cleared here; the reload below replaces the configuration kept from
        /// an earlier test.
        /// </summary>
        static Host StartApp()
        {
            StandIn.DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "lannolix-content-" + Guid.NewGuid().ToString("N"));
            var host = Host.Start(background: false);
            host.Settle();
            // The app's statics outlive a start in the same test process (the configuration loaded once, the venue
            // and audience chosen): load this server's configuration and go back to the venues.
            host.Do(() => LannoLix.Common.LannoLixImpl.UpdateCurrentAppConfiguration());
            // A fixed one-second wait for the reload, since nothing here waits for it to complete.
            host.Wait(1000);
            // An earlier test may have left a venue open, so the test returns to the venues list
            // through its menu entry.
            if (!Screen.Show(host).Contains("page VenuesListPage"))
                Tap(host, "Venues");
            return host;
        }

        /// <summary>
        /// Tries the tap up to 20 times, waiting 500 ms before each retry, so a page that is still
        /// loading has about 9.5 s to show the text. It fails with the whole screen in the message;
        /// otherwise it returns the screen after the tap.
        /// </summary>
        static string Tap(Host host, string text)
        {
            var tapped = false;
            for (var i = 0; i < 20 && !tapped; i++)
            {
                if (i > 0)
                    host.Wait(500);
                host.Do(() => tapped = Screen.Tap(text));
            }
            var screen = Screen.Show(host);
            Assert.True(tapped, $"nothing on screen says \"{text}\":\n{screen}");
            return screen;
        }

        /// <summary>
        /// Finds the first FormsWebView inside the page on top of the main page; First throws when
        /// none is shown.
        /// </summary>
        static FormsWebView WebView() => Screen.TopPage(Application.Current.MainPage).Descendants().OfType<FormsWebView>().First();

        [Fact]
        public void ExhibitionsAskForTheAudienceListTheExhibitionsAndOpenAnItem()
        {
            using var server = GuideServer.Start();
            var host = StartApp();
            Tap(host, "Maritime");
            // Exhibitions asks for an audience first; the exhibitions list, with its items and
            // routes, appears only after Adults is chosen.
            Assert.Contains("Select Audience", Tap(host, "Exhibitions"));
            var screen = Tap(host, "Adults");
            Assert.Contains("page ExhibitionsPage", screen);
            Assert.Contains("The harbour", screen);
            Assert.Contains("Harbour walk", screen);
            Assert.Contains("The schooner", Tap(host, "The harbour"));
            Assert.Contains("page ExhibitionContentPage \"The schooner\"", Tap(host, "The schooner"));
        }

        [Fact]
        public void AnAudienceWithoutContentOffersToChangeLanguageAndAudience()
        {
            using var server = GuideServer.Start();
            var guide = Path.Combine(server.DataFolder, "guide-1.json");
            var data = JObject.Parse(File.ReadAllText(guide));
            // Moves every item's content to audience 1, so Children has nothing to show while
            // Adults, as the later taps expect, keeps everything.
            foreach (var content in data["Items"].SelectMany(i => i["Contents"]))
                content["AudienceId"] = 1;
            File.WriteAllText(guide, data.ToString());
            var host = StartApp();
            Tap(host, "Maritime");
            // The audience chosen in an earlier test may still hold; in that case Exhibitions
            // opens the list directly, and the audience page is reached through its menu entry.
            if (!Tap(host, "Exhibitions").Contains("Select Audience"))
                Tap(host, "Audiences");
            var screen = Tap(host, "Children");
            Assert.Contains("Change Languages / Audiences?", screen);
            Assert.DoesNotContain("The harbour", screen);
            // TRY AGAIN restarts the choice at the language, then the audience.
            Assert.Contains("Select Language", Tap(host, "TRY AGAIN"));
            Assert.Contains("Select Audience", Tap(host, "English"));
            screen = Tap(host, "Adults");
            Assert.Contains("The harbour", screen);
            Assert.DoesNotContain("Change Languages", screen);
        }

        [Fact]
        public void GuidesListShowsTheFreeExhibitionAndEachRouteAndOpensTheModalLanding()
        {
            using var server = GuideServer.Start();
            var host = StartApp();
            var screen = Tap(host, "Maritime");
            Assert.Contains("page ExhibitionGuidesPage", screen);
            // Each row shows its title and subtitle joined by " | " in the screen dump.
            Assert.Contains("Explore | Walk freely", screen);
            Assert.Contains("Harbour walk | From the quay", screen);
            screen = Tap(host, "Harbour walk");
            Assert.Contains("page SingleGuidePage", screen);
            Assert.Contains("Start guide", screen);
            // The landing page's own Back returns to the guides list.
            Assert.Contains("page ExhibitionGuidesPage", Tap(host, "Back"));

            // Android's back button closes the modal landing page too.
            Tap(host, "Harbour walk");
            // This is Android's back button on the host, not a tap on the page.
            host.Back();
            Assert.StartsWith("== page ExhibitionGuidesPage", Screen.Show(host));
        }

        [Fact]
        public void AboutShowsTheTextAndOpensASocialSiteInTheBrowser()
        {
            using var server = GuideServer.Start();
            var host = StartApp();
            var screen = Tap(host, "About");
            Assert.Contains("page AboutPage", screen);
            Assert.Contains("Forum Museums runs the Maritime Museum and the Art Gallery.", screen);
            // The StreamImageSource entry on the About page is the social link; the screen records
            // the browser opening instead of leaving the app.
            screen = Tap(host, "StreamImageSource");
            Assert.Contains("(the browser opens https://facebook.com/forummuseums)", screen);
        }

        [Fact]
        public void RssFeedListsItsItemsAndOpensOneInTheWebSitePage()
        {
            using var server = GuideServer.Start();
            var host = StartApp();
            var screen = Tap(host, "News");
            // A row holds the title, the date in long form and then further text.
            Assert.Contains("row 1: Harbour quiz opens | Thursday, 10 December 2026 | Three questions", screen);
            Assert.Contains("row 2: A restored painting", screen);
            Assert.DoesNotContain("TRY AGAIN", screen);
            screen = Tap(host, "Harbour quiz opens");
            Assert.Contains("page WebSitePage \"Harbour quiz opens\"", screen);
            Assert.Contains("toolbar: [Share] [Open in Browser]", screen);
            Assert.Contains("FormsWebView: https://forum.example/news/quiz", screen);
        }

        [Fact]
        public void AFailedFeedShowsTheErrorAndItsRetryWorksOnceTheFeedIsBack()
        {
            using var server = GuideServer.Start();
            var feed = Path.Combine(server.DataFolder, "feeds", "news.xml");
            // Renaming the feed file makes the server fail it, so the page shows its retry; moving
            // the file back lets the retry succeed.
            File.Move(feed, feed + ".off");
            var host = StartApp();
            var screen = Tap(host, "News");
            Assert.Contains("[TRY AGAIN]", screen);
            Assert.DoesNotContain("Harbour quiz opens", screen);
            File.Move(feed + ".off", feed);
            screen = Tap(host, "TRY AGAIN");
            Assert.Contains("Harbour quiz opens", screen);
            Assert.DoesNotContain("TRY AGAIN", screen);
        }

        [Fact]
        public void PodcastListsEpisodesWithAnEnclosurePlaysOneAndSharesIt()
        {
            using var server = GuideServer.Start();
            var feed = Path.Combine(server.DataFolder, "feeds", "podcast.xml");
            // Adds an item with no enclosure, which the episode list must leave out.
            File.WriteAllText(feed, File.ReadAllText(feed).Replace("</channel>",
                "<item><title>Show notes only</title><link>https://forum.example/podcast/3</link><description>No audio.</description></item></channel>"));
            var host = StartApp();
            var screen = Tap(host, "Podcast");
            Assert.Contains("The captain's log", screen);
            Assert.Contains("Painting a storm", screen);
            Assert.DoesNotContain("Show notes only", screen);
            screen = Tap(host, "The captain's log");
            Assert.Contains("page PodcastPlaybackPage \"The captain's log\"", screen);
            Assert.Contains("Pause", screen);
            // Two and a half seconds of playback move the progress past 0 %.
            host.Wait(2500);
            Assert.DoesNotContain("progress: 0 %", Screen.Show(host));
            Assert.Contains("Play", Tap(host, "Pause"));
            Tap(host, "Share");
            // The shared text ends with the episode title and its link.
            Assert.Contains(Plugin.Share.CrossShare.Shared, m => m.Text.EndsWith("The captain's log https://forum.example/podcast/1"));
        }

        [Fact]
        public void TwitterListsTheScreenNamesTweetsAndOpensTheStatusPage()
        {
            using var server = GuideServer.Start();
            // Points the Twitter client at the local server before the start, so the timeline
            // comes from there; only the account's own tweets are listed.
            LinqToTwitter.TwitterContext.ServerBaseUrl = server.BaseUrl;
            var host = StartApp();
            var screen = Tap(host, "Twitter");
            Assert.Contains("page TwitterPage", screen);
            Assert.Contains("The harbour quiz is open", screen);
            Assert.DoesNotContain("A tweet from someone else", screen);
            Assert.Contains("FormsWebView: https://mobile.twitter.com/forummuseums/status/1003", Tap(host, "The harbour quiz is open"));
        }

        [Fact]
        public void WebSitePageSharesAndOpensItsAddressInTheBrowser()
        {
            using var server = GuideServer.Start();
            var host = StartApp();
            Tap(host, "News");
            Tap(host, "A restored painting");
            Tap(host, "Share");
            Assert.Contains(Plugin.Share.CrossShare.Shared, m => m.Text.EndsWith("A restored painting https://forum.example/news/storm"));
            Assert.Contains("(the browser opens https://forum.example/news/storm)", Tap(host, "Open in Browser"));
        }

        [Fact]
        public void StaticPageShowsTheServersHtmlAndSendsOffHostLinksToTheBrowser()
        {
            using var server = GuideServer.Start();
            var host = StartApp();
            Tap(host, "Maritime");
            var screen = Tap(host, "Opening hours");
            Assert.Contains("page HtmlStaticPage \"Opening hours\"", screen);
            Assert.Contains("<p>Daily 10-17.</p>", screen);
            // A link to another host goes to the browser, while a link under the configuration's
            // base URL stays in the web view.
            host.Do(() => WebView().FollowLink("https://maritime.example/tickets"));
            Assert.Contains("(the browser opens https://maritime.example/tickets)", Screen.Show(host));
            host.Do(() => WebView().FollowLink(LannoLix.Common.LannoLixImpl.RootConfiguration.BaseUrl + "files/image.png"));
            Assert.DoesNotContain("(the browser opens", Screen.Show(host));
        }

        [Fact]
        public void AStaticPageThatFailsToLoadShowsTheErrorViewWithARetry()
        {
            using var server = GuideServer.Start();
            var host = StartApp();
            Tap(host, "Maritime");
            // The server is stopped after the venue opened, so the menu is there but the static
            // page cannot load until the restart.
            server.Stop();
            var screen = Tap(host, "Opening hours");
            Assert.Contains("[TRY AGAIN]", screen);
            Assert.DoesNotContain("Daily 10-17", screen);
            server.Restart();
            Assert.Contains("<p>Daily 10-17.</p>", Tap(host, "TRY AGAIN"));
        }
    }
}
