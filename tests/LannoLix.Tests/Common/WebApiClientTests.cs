/*
 * Runs ForumWebApiManager against a loopback port to check the requests it builds and the status
 * it reports on failure. FreePort lets the system pick a free port and releases it again. The
 * first test binds an HttpListener there, answers the exhibitions request with a JSON array, and
 * checks both the query string sent and the parsed data. The second calls GetMaps with nothing
 * listening and expects a failed response rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Forum.Models.Guide;
using LannoLix.Common.Data;
using LannoLix.Common.Data.Queries;
using LannoLix.Util.Helpers;
using Xamarin.Forms;
using Xunit;

namespace LannoLix.Tests.Common
{
    /// <summary>The web API client against a listener on 127.0.0.1, and with nothing listening.</summary>
    [Collection("MainLoop")]
    public class WebApiClientTests
    {
        public WebApiClientTests()
        {
            Forms.Init(null, null);
        }

        static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        [Fact]
        public async Task SendsTheQueryAndParsesTheAnswer()
        {
            var baseUrl = $"http://127.0.0.1:{FreePort()}/";
            using var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            var manager = new ForumWebApiManager(new ForumWebApiService { BaseUrl = baseUrl });

            // The call is started before waiting for the request, since the call is what sends it.
            // The response is written only once the request has arrived.
            var call = manager.GetExhibitions(new GetExhibitionQuery { VenueId = 2, LanguageId = 1 });
            var context = await listener.GetContextAsync();
            var body = Encoding.UTF8.GetBytes("[{\"Id\":7,\"ShortTitle\":\"Ships\"}]");
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            var response = await call;

            Assert.Equal("/api/Client/GetExhibitions", context.Request.Url.AbsolutePath);
            // The request carries Settings.DeviceId as ClientId, next to the query's own VenueId
            // and LanguageId.
            Assert.Equal(Settings.DeviceId, context.Request.QueryString["ClientId"]);
            Assert.Equal("2", context.Request.QueryString["VenueId"]);
            Assert.Equal("1", context.Request.QueryString["LanguageId"]);
            Assert.True(response.Success);
            // Data must be an IList of Exhibition holding exactly the one element of the JSON
            // array.
            var exhibition = Assert.Single(Assert.IsAssignableFrom<IList<Exhibition>>(response.Data));
            Assert.Equal("Ships", exhibition.ShortTitle);
        }

        [Fact]
        public async Task RefusedConnectionIsNoConnection()
        {
            var service = new ForumWebApiService { BaseUrl = $"http://127.0.0.1:{FreePort()}/" };
            // FreePort released the port, so the connection is refused. That the await completes
            // at all shows the failure arrives as a response, not as an exception.
            var response = await new ForumWebApiManager(service).GetMaps(new GetMapsByBeaconsQuery { VenueId = 1 });
            Assert.False(response.Success);
            Assert.Equal(LannoLixStatus.NoConnection, response.AppStatus);
        }
    }
}
