/*
 * Drives the app's start and its venue switching through App and LannoLixImpl. The constructor
 * runs before every test. It clears the stored venue selection and creates App on the main loop,
 * so each test starts from the root configuration that App loads from the embedded configuration.
 * The second test switches to a venue, tries an unknown one and switches back, checking the root
 * page's configuration and the stored selection along the way.
 */
using System.Linq;
using LannoLix.Common;
using LannoLix.Portable;
using LannoLix.Portable.Views;
using LannoLix.Util.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LannoLix.Tests.Common
{
    /// <summary>The app's start through App and LannoLixImpl, with the embedded configuration.</summary>
    [Collection("MainLoop")]
    public class LannoLixImplTests
    {
        public LannoLixImplTests()
        {
            Forms.Init(null, null);
            // Cleared before App is built, because the switching test below stores a venue id in
            // this same setting.
            Settings.AppConfigSelectedId = null;
            MainLoop.Invoke(() => new App());
        }

        [Fact]
        public void StartLoadsTheEmbeddedConfiguration()
        {
            var root = LannoLixImpl.RootConfiguration;
            Assert.Equal("http://127.0.0.1:5080/", root.BaseUrl);
            // The embedded configuration lists exactly two venues, ids 1 and 2 in that order. The
            // switching test relies on venue 2 existing and on 99 not existing.
            Assert.Equal(new int?[] { 1, 2 }, root.VenueConfigurations.Select(v => v.Id));
            Assert.Equal("Maritime Museum", root.VenueConfigurations[0].Localization.Name);
            Assert.Same(root, LannoLixImpl.CurrentAppConfig);
            Assert.True(LannoLixImpl.IsOrganizationApp());
            Assert.IsType<RootPage>(LannoLixImpl.AppInstance.MainPage);
        }

        [Fact]
        public void ChangeAppConfigSwitchesVenueAndBack()
        {
            var rootPage = (RootPage)LannoLixImpl.AppInstance.MainPage;

            // Switching to venue 2 makes it current, gives the root page a VenueConfiguration and
            // stores 2 as the selection. It also makes ConfigPreferenceKey return "2" for an empty
            // key.
            Assert.True(MainLoop.Invoke(() => LannoLixImpl.ChangeAppConfig(2)));
            Assert.Equal(2, LannoLixImpl.CurrentAppConfig.Id);
            Assert.IsType<VenueConfiguration>(rootPage.Config);
            Assert.Equal(2, Settings.AppConfigSelectedId);
            Assert.Equal("2", LannoLixImpl.ConfigPreferenceKey("").ToString());

            // An unknown id returns false and leaves venue 2 current.
            Assert.False(MainLoop.Invoke(() => LannoLixImpl.ChangeAppConfig(99)));
            Assert.Equal(2, LannoLixImpl.CurrentAppConfig.Id);

            // Null selects the root configuration, and the very same root instance becomes current
            // again.
            Assert.True(MainLoop.Invoke(() => LannoLixImpl.ChangeAppConfig(null)));
            Assert.Same(LannoLixImpl.RootConfiguration, LannoLixImpl.CurrentAppConfig);
            Assert.IsType<RootConfiguration>(rootPage.Config);
        }
    }
}
