/*
 * Builds HTTP requests for a web API and renders query objects as URL-encoded query strings.
 * ForumWebApiRequest collects query parameters, seeded in its constructor with the device's client
 * id and, in test mode, a Test flag, and it can also hold an optional body. ToHttpRequest then
 * turns the chosen method into either a GET with the parameters appended to the address or a POST
 * carrying the body. The four Get...Query classes each flatten their own optional fields into
 * key/value pairs, skipping unset ones, and encode them with FormUrlEncodedContent. Unlike
 * ForumWebApiRequest.ToQuery, their strings carry no leading question mark.
 */
using Forum.Models.Guide;
using Forum.Models.Misc;
using LannoLix.Util.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace LannoLix.Common.Data.Queries
{
    public class ForumWebApiRequest
    {
        /// <summary>
        /// The body is sent only by POST requests; GET requests ignore it.
        /// </summary>
        private HttpContent postData;

        public string ApiRequest { get; set; }

        /// <summary>
        /// The setter is private, so the method can only be chosen through the constructor.
        /// </summary>
        private RequestMethod ApiMethod { get; set; }

        public Dictionary<string, string> QueryParams { get; set; }

        public HttpContent GetPostData()
        {
            return postData;
        }

        public ForumWebApiRequest SetPostData(HttpContent data)
        {
            postData = data;

            return this;
        }

        /// <summary>
        /// When serialization throws, the existing body is kept and null is returned instead of
        /// this, so callers must check the result before chaining.
        /// </summary>
        public ForumWebApiRequest SetPostData(object data)
        {
            try
            {
                var jsonString = JsonConvert.SerializeObject(data);
                SetPostData(new StringContent(jsonString, Encoding.UTF8, "application/json"));
                return this;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ForumWebApiRequest(string apiRequest = null, RequestMethod? method = null)
        {
            // A missing method falls back to the enum's default value, which decides the branch
            // taken in ToHttpRequest.
            ApiMethod = method.GetValueOrDefault();
            ApiRequest = apiRequest;

            QueryParams = new Dictionary<string, string>();
            // Guid.Parse throws FormatException if the stored device id is not a GUID. A valid id
            // is re-emitted in the lower-case hyphenated form, so braces and capitals are dropped.
            AddParam("ClientId", Guid.Parse(Settings.DeviceId).ToString());
            if (LannoLixImpl.IsAppInTestMode)
                AddParam("Test", LannoLixImpl.IsAppInTestMode.ToString());
        }

        public ForumWebApiRequest AddParam(string key, string value)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so adding ClientId or
            // Test again fails.
            QueryParams.Add(key, value);
            return this;
        }

		public ForumWebApiRequest AddParam(string key, object value)
		{
			// A null value throws NullReferenceException here. Otherwise the value's ToString()
			// text is used; for example, true becomes "True".
			return AddParam(key, value.ToString());
		}

		public ForumWebApiRequest AddParams(Dictionary<string, string> qparams)
		{
			// Concat keeps the existing pairs first, and ToDictionary throws ArgumentException if
			// any key in qparams is already present, so this method cannot overwrite a parameter.
			QueryParams =
		QueryParams
		.Concat(qparams)
		.ToDictionary(x => x.Key, x => x.Value);
			return this;
		}

		public ForumWebApiRequest AddParams(Dictionary<string, object> qparams)
		{
			// Convert.ToString turns null values into empty strings instead of throwing, unlike
			// the single-value AddParam(object).
			return AddParams(qparams.ToDictionary(k => k.Key, k => Convert.ToString(k.Value)));
		}

		public HttpRequestMessage ToHttpRequest()
        {
            HttpRequestMessage request = null;

            // Any method other than GET or POST leaves the request null.
            switch (ApiMethod)
            {
                case RequestMethod.GET:
                    {
                        // ToQuery supplies the leading '?'. For example, "api/x" with ClientId=abc
                        // and Test=True becomes "api/x?ClientId=abc&Test=True".
                        request = new HttpRequestMessage(HttpMethod.Get, ApiRequest + ToQuery());
                        break;
                    }

                case RequestMethod.POST:
                    {
                        // Query parameters, including ClientId, are not sent with POST; only the
                        // body is.
                        request = new HttpRequestMessage(HttpMethod.Post, ApiRequest) { Content = postData };
                        break;
                    }
            }
            return request;
        }

        public string ToQuery()
        {
            string result;
            using (FormUrlEncodedContent content = new FormUrlEncodedContent(QueryParams))
            {
                // ReadAsStringAsync is blocked on with .Result. Form encoding turns spaces into
                // '+' and escapes reserved characters, and an empty dictionary still yields "?".
                result = "?" + content.ReadAsStringAsync().Result;
            }
            return result;
        }

    }

    public class GetMapsByBeaconsQuery : MapsByBeaconsQuery
    {
        /// <summary>
        /// Adds only the fields that are set and joins the beacon minors with commas. For example,
        /// minors 3, 7 and 12 become VisibleBeaconMinors=3%2C7%2C12 after encoding.
        /// </summary>
        public string ToQuery()
        {
            string result;
            List<KeyValuePair<string, string>> content = new List<KeyValuePair<string, string>>();
            if (ClientId != null)
                content.Add(new KeyValuePair<string, string>("ClientId", ClientId.ToString()));
            if (VenueId.HasValue)
                content.Add(new KeyValuePair<string, string>("VenueId", VenueId.Value.ToString()));
            if (LanguageId.HasValue)
                content.Add(new KeyValuePair<string, string>("LanguageId", LanguageId.Value.ToString()));
            if (AudienceId.HasValue)
                content.Add(new KeyValuePair<string, string>("AudienceId", AudienceId.Value.ToString()));
            if (ExhibitionId.HasValue)
                content.Add(new KeyValuePair<string, string>("ExhibitionId", ExhibitionId.Value.ToString()));
            if (VisibleBeaconMinors != null && VisibleBeaconMinors.Any())
                content.Add(new KeyValuePair<string, string>("VisibleBeaconMinors", string.Join(",", VisibleBeaconMinors)));
            // Test is sent only when it is true; false and null both leave it out, and a true
            // value is written as "True".
            if (Test == true)
                content.Add(new KeyValuePair<string, string>("Test", Test.ToString()));
            using (FormUrlEncodedContent hydratedContent = new FormUrlEncodedContent(content))
            {
                result = hydratedContent.ReadAsStringAsync().Result;
            }
            return result;
        }
    }

    public class GetGuideConfigurationQuery : GuideConfigurationQuery
    {
        public string ToQuery()
        {
            string result;
            List<KeyValuePair<string, string>> content = new List<KeyValuePair<string, string>>();
            if (ClientId != null)
                content.Add(new KeyValuePair<string, string>("ClientId", ClientId.ToString()));
            if (VenueId.HasValue)
                content.Add(new KeyValuePair<string, string>("VenueId", VenueId.ToString()));
            // Strings that are empty or whitespace only count as unset and are left out.
            if (!string.IsNullOrWhiteSpace(PhoneModel))
                content.Add(new KeyValuePair<string, string>("PhoneModel", PhoneModel));
            if (!string.IsNullOrWhiteSpace(HockeyAppReporterKey))
                content.Add(new KeyValuePair<string, string>("HockeyAppReporterKey", HockeyAppReporterKey));
            if (!string.IsNullOrWhiteSpace(AppLocaleCode))
                content.Add(new KeyValuePair<string, string>("AppLocaleCode", AppLocaleCode));
            // The device locale is sent twice, under DeviceLocaleCode and TwoLetterISO, with the
            // same value.
            if (!string.IsNullOrWhiteSpace(DeviceLocaleCode))
            {
                content.Add(new KeyValuePair<string, string>("DeviceLocaleCode", DeviceLocaleCode));
                content.Add(new KeyValuePair<string, string>("TwoLetterISO", DeviceLocaleCode));
            }
            if (MinScreenSize.HasValue)
                content.Add(new KeyValuePair<string, string>("MinScreenSize", MinScreenSize.Value.ToString()));
            if (MaxScreenSize.HasValue)
                content.Add(new KeyValuePair<string, string>("MaxScreenSize", MaxScreenSize.Value.ToString()));
            if (Test == true)
                content.Add(new KeyValuePair<string, string>("Test", Test.ToString()));
            using (FormUrlEncodedContent hydratedContent = new FormUrlEncodedContent(content))
            {
                result = hydratedContent.ReadAsStringAsync().Result;
            }
            return result;
        }
    }

    public class GetExhibitionQuery : ExhibitionQuery
    {
        public string ToQuery()
        {
            string result;
            List<KeyValuePair<string, string>> content = new List<KeyValuePair<string, string>>();
            if (ClientId != null)
                content.Add(new KeyValuePair<string, string>("ClientId", ClientId.ToString()));
            if (Id.HasValue)
                content.Add(new KeyValuePair<string, string>("Id", Id.ToString()));
            if (VenueId.HasValue)
                content.Add(new KeyValuePair<string, string>("VenueId", VenueId.ToString()));
            if (LanguageId.HasValue)
                content.Add(new KeyValuePair<string, string>("LanguageId", LanguageId.Value.ToString()));
            if (AudienceId.HasValue)
                content.Add(new KeyValuePair<string, string>("AudienceId", AudienceId.Value.ToString()));
			if (Test == true)
				content.Add(new KeyValuePair<string, string>("Test", Test.ToString()));
            using (FormUrlEncodedContent hydratedContent = new FormUrlEncodedContent(content))
            {
                result = hydratedContent.ReadAsStringAsync().Result;
            }
            return result;
        }
    }

    public class GetExhibitionItemQuery : ExhibitionItemQuery
    {
        public string ToQuery()
        {
            string result;
            List<KeyValuePair<string, string>> content = new List<KeyValuePair<string, string>>();
            if (ClientId != null)
                content.Add(new KeyValuePair<string, string>("ClientId", ClientId.ToString()));
            if (VenueId.HasValue)
                content.Add(new KeyValuePair<string, string>("VenueId", VenueId.ToString()));
            if (DisplayId.HasValue)
                content.Add(new KeyValuePair<string, string>("DisplayId", DisplayId.ToString()));
            if (LanguageId.HasValue)
                content.Add(new KeyValuePair<string, string>("LanguageId", LanguageId.Value.ToString()));
            if (AudienceId.HasValue)
                content.Add(new KeyValuePair<string, string>("AudienceId", AudienceId.Value.ToString()));
            if (!string.IsNullOrWhiteSpace(DeviceBackgroundColor))
                content.Add(new KeyValuePair<string, string>("DeviceBackgroundColor", DeviceBackgroundColor));
            if (!string.IsNullOrWhiteSpace(DeviceLanguageCode))
                content.Add(new KeyValuePair<string, string>("DeviceLanguageCode", DeviceLanguageCode));
            // The int cast unwraps the nullable and sends a whole number. If the field holds a
            // fraction, the part after the point is dropped; for example, 1920.6 becomes 1920.
            if (DeviceScreenHeight.HasValue)
                content.Add(new KeyValuePair<string, string>("DeviceScreenHeight", ((int)DeviceScreenHeight).ToString()));
            if (DeviceScreenWidth.HasValue)
                content.Add(new KeyValuePair<string, string>("DeviceScreenWidth", ((int)DeviceScreenWidth).ToString()));
			if (Test == true)
				content.Add(new KeyValuePair<string, string>("Test", Test.ToString()));
            using (FormUrlEncodedContent hydratedContent = new FormUrlEncodedContent(content))
            {
                result = hydratedContent.ReadAsStringAsync().Result;
            }
            return result;


        }
    }

}
