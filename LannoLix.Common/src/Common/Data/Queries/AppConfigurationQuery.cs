/*
 * Serializes an app configuration query into a URL-encoded query string by collecting only the set
 * fields as name/value pairs and letting FormUrlEncodedContent escape and join them.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Forum.Models.AppConfig;

namespace LannoLix.Common.Data.Queries
{
    public class AppConfigurationQuery : Forum.Models.AppConfig.AppConfigurationQuery
    {
        /// <summary>
        /// Converts the query to a string
        /// </summary>
        public virtual string ToQuery()
        {
            string query;
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

            if (this.ClientId != null)
                parameters.Add(new KeyValuePair<string, string>(nameof(this.ClientId), this.ClientId.ToString()));

            if (!string.IsNullOrWhiteSpace(this.PackageName))
                parameters.Add(new KeyValuePair<string, string>(nameof(this.PackageName), this.PackageName.ToString()));

            if (this.Version != null)
                parameters.Add(new KeyValuePair<string, string>(nameof(this.Version), this.Version.Value.ToString()));

            // Unlike the other keys, which come from nameof and so are PascalCase, this key is the
            // literal lowercase "lastModified". Its value is converted to UTC and written in the
            // round-trip "O" format, so the receiver gets an unambiguous instant.
            if (this.LastModified != null)
                parameters.Add(new KeyValuePair<string, string>("lastModified", this.LastModified.Value.ToUniversalTime().ToString("O")));

            // Test is sent only when it is true, as "Test=True"; both false and null leave it out.
            if (this.Test != null && this.Test == true)
                parameters.Add(new KeyValuePair<string, string>(nameof(this.Test), this.Test.Value.ToString()));

            using (var content = new FormUrlEncodedContent(parameters))
            {
                //Hack: Since forms maps to "urlencoded" this is needed to make it easy for the WebClient side.
                query = content.ReadAsStringAsync().Result;
            }
            return query;
        }
    }
}
