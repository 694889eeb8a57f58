/*
 * Loads the current venue's guide configuration over HTTP and checks what LannoLixImpl keeps
 * afterwards. UseVenue reserves a free loopback port, applies a one-venue app configuration whose
 * base URL points at it, and returns that URL. The first test answers the request itself with an
 * HttpListener. The second leaves the port closed, so the connection is refused. Both tests read
 * and change static state of LannoLixImpl and Settings, which is why the class sits in the
 * MainLoop collection: xUnit runs the tests of one collection one after another, never in
 * parallel.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Forum.Models.AppConfig;
using LannoLix.Common;
using LannoLix.Common.Data;
using LannoLix.Util.Helpers;
using Xamarin.Forms;
using Xunit;

namespace LannoLix.Tests.Common
{
    /// <summary>
    /// The current venue's guide configuration loaded from a guide server on 127.0.0.1, and the
    /// status kept when the server cannot be reached.
    /// </summary>
    [Collection("MainLoop")]
    public class GuideConfigurationTests
    {
        public GuideConfigurationTests()
        {
            Forms.Init(null, null);
        }

        static string UseVenue(int venueId)
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once
            // so the port is free again, for the HttpListener to take or, in the unreachable test,
            // for nothing to answer on.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var baseUrl = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}/";
            socket.Stop();
            // Cleared before the configuration is applied, because LannoLixImplTests stores a
            // venue id in this same setting. The assertion below then checks that the single venue
            // given here became current.
            Settings.AppConfigSelectedId = null;
            Assert.True(LannoLixImpl.ApplyAppConfiguration(new AppConfiguration
            {
                Version = 1,
                AppOrganization = new AppOrganization
                {
                    BaseUrl = baseUrl,
                    Localizations = new List<AppOrgLocalization> { new AppOrgLocalization { LocaleCode = "en", Name = "Forum" } },
                    VenueConfigurations = new List<AppVenueConfiguration> { new AppVenueConfiguration { Id = venueId, Localizations = new List<AppVenueLocalization> { new AppVenueLocalization { LocaleCode = "en", Name = "Venue" } } } }
                }
            }));
            Assert.Equal(venueId, LannoLixImpl.CurrentAppConfig.Id);
            return baseUrl;
        }

        [Fact]
        public async Task CurrentVenueGetsItsGuideConfiguration()
        {
            var baseUrl = UseVenue(7);
            using var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();

            // The load is started before waiting for the request, since the load is what sends it.
            // Awaiting the load first would wait forever for an answer that is only written below.
            var load = LannoLixImpl.LoadGuideConfiguration(7, CancellationToken.None, "test");
            var context = await listener.GetContextAsync();
            var body = Encoding.UTF8.GetBytes("{\"Languages\":[{\"Id\":4,\"IsoCode\":\"de\"}],\"Audiences\":[{\"Id\":5,\"Name\":\"All\"}],\"GamesAreAvailable\":true}");
            context.Response.OutputStream.Write(body, 0, body.Length);
            // Closing the response sends the body and ends the exchange, which lets the pending
            // load finish.
            context.Response.Close();
            var config = await load;

            Assert.Equal("/api/Client/GetGuideConfiguration", context.Request.Url.AbsolutePath);
            Assert.Equal("7", context.Request.QueryString["VenueId"]);
            // The reply offers exactly one language (4) and one audience (5), so each becomes
            // current. The returned object must also be the very instance LannoLixImpl now holds.
            Assert.Same(config, LannoLixImpl.GuideConfiguration);
            Assert.Equal(4, LannoLixImpl.ContentLanguage.Id);
            Assert.Equal(5, LannoLixImpl.ContentAudience.Id);
            // The response is kept under the key CreateGuideConfigKey gives for venue 7, and that
            // stored response holds its data as a string.
            Assert.IsType<string>(LannoLixImpl.GetGuideConfigurationResponse(LannoLixImpl.CreateGuideConfigKey(7)).Data);
        }

        [Fact]
        public async Task UnreachableServerLeavesNoConfigurationAndItsStatus()
        {
            UseVenue(8);

            // Nothing listens on the reserved port, so the connection is refused. The load still
            // completes, with null, because an exception here would fail the await.
            var config = await LannoLixImpl.LoadGuideConfiguration(8, CancellationToken.None, "test");

            Assert.Null(config);
            Assert.Null(LannoLixImpl.GuideConfiguration);
            // The failed response is still stored under the venue's key, with Success false and
            // the NoConnection status.
            var response = LannoLixImpl.GetGuideConfigurationResponse(LannoLixImpl.CreateGuideConfigKey(8));
            Assert.False(response.Success);
            Assert.Equal(LannoLixStatus.NoConnection, response.AppStatus);
        }
    }
}
