using System;
using System.IO;
using System.Linq;
using AndroidHost;
using LannoLix.Common;
using LannoLix.Common.BeaconGuide;
using LannoLix.Common.Helpers;
using LannoLix.Common.Pages;
using LannoLix.Portable;
using LannoLix.Portable.Pages;
using LannoLix.Portable.Views;
using LannoLix.Tests.Support;
using LannoLix.Util.Helpers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace LannoLix.Tests.Jobs
{
    /// <summary>
    /// The shell (menu, venues, landing page, onboarding, language and audience), run
    /// from the app's start against the guide server stand-in.
    /// </summary>
    [Collection("MainLoop")]
    public class ShellTests
    {
        /// <summary>Changes a JSON file of the server's data copy.</summary>
        static void Edit(GuideServer server, string file, Action<JObject> change)
        {
            // Works on the server's copy of its data files, so only the current GuideServer sees
            // the change.
            var path = Path.Combine(server.DataFolder, file);
            var json = JObject.Parse(File.ReadAllText(path));
            change(json);
            // JObject.ToString writes the file back indented, so text-based replacements elsewhere
            // may not match an edited file.
            File.WriteAllText(path, json.ToString());
        }

        static Host Start()
        {
            // A new process: the app's core has no venue and no configuration load yet.
            typeof(LannoLixImpl).GetProperty(nameof(LannoLixImpl.CurrentAppConfig)).SetValue(null, null);
            // Without clearing the task source, the wait below would see an earlier test's
            // finished load and return at once.
            typeof(LannoLixImpl).GetProperty(nameof(LannoLixImpl.LoadAppConfigTaskSource)).SetValue(null, null);
            // Each start gets an empty data folder, so nothing cached from an earlier run is
            // found.
            StandIn.DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "lannolix-shell-" + Guid.NewGuid().ToString("N"));
            var host = Host.Start(background: false);
            host.Settle();
            // The server's configuration has come (the first request of a run can be slow).
            for (var i = 0; i < 50 && LannoLixImpl.LoadAppConfigTaskSource?.Task.IsCompleted != true; i++)
                host.Wait(200);
            // After 50 tries of 200 ms, about 10 seconds, the host is returned even if the load
            // has not finished.
            return host;
        }

        /// <summary>
        /// MainPage is cast to RootPage; onboarding replaces it, so this and Menu apply only after
        /// the intro.
        /// </summary>
        static RootPage Root => (RootPage)Application.Current.MainPage;

        static MenuPage Menu => (MenuPage)Root.Master;

        /// <summary>
        /// The page a user sees, found through the root's navigation.
        /// </summary>
        static Page Top => Screen.TopPage(Application.Current.MainPage);

        /// <summary>
        /// The assertion runs inside host.Do, and its message includes the full screen text when no
        /// element matched.
        /// </summary>
        static void Tap(Host host, string text) => host.Do(() => Assert.True(Screen.Tap(text), $"nothing on screen says \"{text}\":\n" + Screen.Show(host)));

        [Fact]
        public void MenuListsTheVenueRowsAndServerPagesOpensTheTappedRowAndTheFooterGoesBackToTheVenues()
        {
            using var server = GuideServer.Start();
            var host = Start();
            Tap(host, "Maritime");

            var menu = Screen.Show(host);
            Assert.Contains("| Guide", menu);
            Assert.Contains("| Exhibitions", menu);
            Assert.Contains("| Opening hours", menu);
            Tap(host, "Opening hours");
            Assert.IsType<HtmlStaticPage>(Top);

            // These ids are set before leaving the venue so the test can prove that going to
            // Venues clears them.
            Settings.NearbyVenueId = 1;
            Settings.NearbyDisplayId = 11;
            Tap(host, "Venues");
            Assert.IsType<VenuesListPage>(Top);
            // Going back to Venues switches the current configuration to the root configuration.
            Assert.Same(LannoLixImpl.RootConfiguration, LannoLixImpl.CurrentAppConfig);
            Assert.Null(Settings.NearbyVenueId);
            Assert.Null(Settings.NearbyDisplayId);
        }

        [Fact]
        public void BrowserRowOpensItsFolderAndReselectsThePreviousRow()
        {
            using var server = GuideServer.Start();
            // Flags the first feed of the first localization to open in the browser instead of in
            // the app.
            Edit(server, "app.json", app => app["Localizations"][0]["RssFeeds"][0]["ViewFeedInBrowser"] = true);
            var host = Start();
            // Counts the URIs already opened so only the one from this tap is checked.
            var before = Xamarin.Essentials.Browser.OpenedUris.Count;

            Tap(host, "News");
            Assert.Equal(PageContentType.Feed, Menu.ViewModel.SelectedItem.ContentType);
            Assert.EndsWith("/feeds/", Xamarin.Essentials.Browser.OpenedUris.Skip(before).Single().ToString());
            // After the browser opens, the menu is expected to reselect the earlier Venues row
            // within this wait.
            host.Wait(2500);
            Assert.Equal(PageContentType.Venues, Menu.ViewModel.SelectedItem.ContentType);
            Assert.IsType<VenuesListPage>(Top);
        }

        [Fact]
        public void BackFirstOpensTheMenuThenLeaves()
        {
            using var server = GuideServer.Start();
            var host = Start();
            // The first Back opens the menu instead of leaving.
            host.Back();
            Assert.True(Root.IsPresented);
            Assert.NotNull(host.Activity);
            host.Back();
            // The second Back closes the activity.
            Assert.Null(host.Activity);
        }

        [Fact]
        public void VenueTapLoadsItsGuideOnceAndSwitchesToIt()
        {
            using var server = GuideServer.Start();
            var host = Start();
            Tap(host, "Art Gallery");
            // Art Gallery's configuration has Id 2.
            Assert.Equal(2, LannoLixImpl.CurrentAppConfig.Id);
            Assert.Contains("Highlights", Screen.Show(host));

            // Back at the venues with the server gone, the cached guide configuration serves.
            Tap(host, "Venues");
            // The server is stopped only after the first load, so the second visit must use the
            // stored copy.
            server.Stop();
            Tap(host, "Art Gallery");
            Assert.Equal(2, LannoLixImpl.CurrentAppConfig.Id);
            Assert.NotNull(LannoLixImpl.GuideConfiguration);
            Assert.Contains("Highlights", Screen.Show(host));
        }

        [Fact]
        public void LandingPageStoresTheLanguageAndAudiencePerVenueAndOpensTheGuide()
        {
            using var server = GuideServer.Start();
            var host = Start();
            Tap(host, "Maritime");
            Tap(host, "Explore");
            Assert.IsType<SingleGuidePage>(Top);

            Tap(host, "Languages");
            Tap(host, "Norsk");
            Tap(host, "Audiences");
            Tap(host, "Children");
            Assert.Equal("Norsk", LannoLixImpl.ContentLanguage.Name);
            // Language and audience choices are stored per venue, keyed with the Maritime Museum's
            // id 1.
            Assert.Equal(2, Settings.GetGuideLanguageSelectedId(Constants.LANGUAGE_SELECTED_ID_KEY + "1"));
            Assert.Equal(2, Settings.GetGuideAudienceSelectedId(Constants.AUDIENCE_SELECTED_ID_KEY + "1"));
            Assert.Contains("Back", Screen.Show(host));
            Tap(host, "Languages");
            Assert.Contains("Norsk (Selected)", Screen.Show(host));
            // Picking the already selected Norsk again closes the list, leaving the choice
            // unchanged.
            Tap(host, "Norsk");

            Tap(host, "Start guide");
            Assert.IsAssignableFrom<GuideContentPage>(Top);
        }

        [Fact]
        public void IntroAsksEachPagesPermissionThenShowsTheAppAndFromTheMenuReturnsToIt()
        {
            using var server = GuideServer.Start();
            Edit(server, "app.json", app =>
            {
                var en = app["Localizations"][0];
                en["IntroPage"] = JObject.Parse("{ \"Title\": \"Intro\", \"MenuTitle\": \"Intro\" }");
                en["AppIntro"] = JObject.Parse(@"{ ""UseDefaultItems"": false, ""IntroItems"": [
                    { ""Title"": ""Find your way"", ""Description"": ""The guide uses your location."", ""Image"": { ""Url"": ""image.png"" },
                      ""IsPermissionRequired"": true, ""Permission"": ""Location"", ""PermissionText"": ""We need your location."" },
                    { ""Title"": ""Welcome"", ""Description"": ""Your guide to two museums."", ""Image"": { ""Url"": ""image.png"" } } ] }");
            });
            // Location starts denied so the first intro page blocks on its permission.
            StandIn.DeviceState.SetPermission("Location", false);
            try
            {
                var host = Start();
                var intro = Assert.IsType<OnboardingPage>(Application.Current.MainPage);
                Tap(host, "Next");
                Assert.Contains("We need your location.", Screen.Show(host));
                // Next leaves the pager on the first item while the permission is denied.
                Assert.Equal(0, intro.GetCurrentPageItem().Position);

                // Granting it before OK lets the pager move on to the second item.
                StandIn.DeviceState.SetPermission("Location", true);
                Tap(host, "OK");
                Assert.Equal(1, intro.GetCurrentPageItem().Position);
                Tap(host, "Done");
                Assert.IsType<VenuesListPage>(Top);
                // Done records that the intro was shown, so later starts skip onboarding.
                Assert.True(Settings.GetBoolValue(Constants.IsAppIntroShown));

                Tap(host, "Intro");
                Tap(host, "Next");
                Tap(host, "Done");
                // Reopened from the menu, the intro ends by showing the menu again.
                Assert.True(Root.IsPresented);
            }
            finally
            {
                // The finally block restores the grant so later tests start with Location allowed,
                // even if an assertion failed.
                StandIn.DeviceState.SetPermission("Location", true);
            }
        }

        [Fact]
        public void SingleLanguageVenueTakesItWithoutADialog()
        {
            using var server = GuideServer.Start();
            // Removing the second entry leaves the venue with English only.
            Edit(server, "guide-2.json", guide => ((JArray)guide["Configuration"]["Languages"]).RemoveAt(1));
            var host = Start();
            Tap(host, "Art Gallery");
            Tap(host, "Explore");
            var screen = Screen.Show(host);
            Assert.Equal("English", LannoLixImpl.ContentLanguage.Name);
            Assert.DoesNotContain("Languages", screen);
            Assert.Contains("Audiences", screen);
        }

        [Fact]
        public void VenueWithoutLanguagesShowsTheMissingConfigurationPage()
        {
            using var server = GuideServer.Start();
            // An empty language list leaves no guide configuration or content language, and the
            // landing page stays on top.
            Edit(server, "guide-2.json", guide => guide["Configuration"]["Languages"] = new JArray());
            var host = Start();
            Tap(host, "Art Gallery");
            Assert.Equal(2, LannoLixImpl.CurrentAppConfig.Id);
            Assert.Null(LannoLixImpl.GuideConfiguration);
            Assert.Null(LannoLixImpl.ContentLanguage);
            Assert.IsType<LandingPage>(Top);
        }
    }
}
