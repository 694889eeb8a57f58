/*
 * Describes a request for static HTML pages and turns it into a GET HttpRequestMessage. The
 * constructor takes the client id from the device setting and the test flag from the app.
 * ToApiRequest then adds only the set fields as URL-encoded query parameters.
 */
using LannoLix.Util.Helpers;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Forum.Models;

namespace LannoLix.Common.Data.Queries
{
    public class StaticHtmlPageRequest : ApiRequestBase
    {
        public StaticHtmlPageRequest(int? languageId, int? venueId, int? pageId = null)
        {
            // new Guid throws if Settings.DeviceId is null or not in a GUID format, so this
            // request can only be built once a valid device id is stored.
            this.ClientId = new Guid(Settings.DeviceId);
            this.Test = LannoLixImpl.IsAppInTestMode;
            this.PageId = pageId;
            this.LanguageId = languageId;
            this.VenueId = venueId;
        }

        public int? PageId;
        public int? LanguageId;
        public int? VenueId;

        public HttpRequestMessage ToApiRequest()
        {
            string query;
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

            if (this.ClientId != null)
                parameters.Add(new KeyValuePair<string, string>("ClientId", this.ClientId.ToString()));

            if (this.VenueId != null)
                parameters.Add(new KeyValuePair<string, string>("VenueId", this.VenueId.Value.ToString()));

            if (this.LanguageId != null)
                parameters.Add(new KeyValuePair<string, string>("LanguageId", this.LanguageId.Value.ToString()));

            if (this.PageId != null)
                parameters.Add(new KeyValuePair<string, string>("PageId", this.PageId.Value.ToString()));

            if (this.Test != null && this.Test == true)
                parameters.Add(new KeyValuePair<string, string>("Test", this.Test.Value.ToString()));

            using (var content = new FormUrlEncodedContent(parameters))
            {
                //Hack: Since forms maps to "urlencoded" this is needed to make it easy for the WebClient side.
                query = content.ReadAsStringAsync().Result;
            }

            // The URI is relative, so it resolves only against the base address of the HttpClient
            // that sends the message.
            return new HttpRequestMessage(System.Net.Http.HttpMethod.Get, $"api/Client/GetStaticPages?{query}");
        }
    }
}
