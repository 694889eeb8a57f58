using System.Collections.Generic;
using Forum.Models.GameApi;
using Forum.Models;
using System.Net.Http;

namespace LannoLix.Common.Data.Queries
{
    /// <summary>
    /// Either constructor leaves ClientId, VenueId and Test for the caller to set; they are only
    /// sent when set.
    /// </summary>
    public class GetGameQuery : GameQuery
    {
        /// <summary>
        /// Gets a game session for a new player.
        /// </summary>
        public GetGameQuery(int languageId, int? audienceId)
        {
            // No GameId here, so the query carries none and the server is asked for a new session.
            LanguageId = languageId;

            AudienceId = audienceId;
        }

        /// <summary>
        /// Continues a session
        /// </summary>
        public GetGameQuery(int gameId, int languageId, int? audienceId)
        {
            // Passing an existing GameId asks to resume that session rather than start a new one.
            GameId = gameId;
            LanguageId = languageId;
            AudienceId = audienceId;
        }

        /// <summary>
        /// Converts the query to a string
        /// </summary>
        public string ToQuery()
        {
            string query;
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

            if (this.ClientId != null)
                parameters.Add(new KeyValuePair<string, string>("ClientId", this.ClientId.ToString()));

            if (this.VenueId != null)
                parameters.Add(new KeyValuePair<string, string>("VenueId", this.VenueId.ToString()));

            // Both constructors always set LanguageId, so this check only matters if it is later
            // cleared.
            if (this.LanguageId != null)
                parameters.Add(new KeyValuePair<string, string>("LanguageId", this.LanguageId.Value.ToString()));

            if (this.AudienceId != null)
                parameters.Add(new KeyValuePair<string, string>("AudienceId", this.AudienceId.Value.ToString()));

            if (this.GameId != null)
                parameters.Add(new KeyValuePair<string, string>("GameId", this.GameId.Value.ToString()));

            // Test is left out unless true, so a query without it counts as a normal run.
            if (this.Test != null && this.Test == true)
                parameters.Add(new KeyValuePair<string, string>("Test", this.Test.Value.ToString()));

            // Blocking on .Result can deadlock if called on a UI thread with a synchronization
            // context.
            using (var content = new FormUrlEncodedContent(parameters))
            {
                //Hack: Since forms maps to "urlencoded" this is needed to make it easy for the WebClient side.
                query = content.ReadAsStringAsync().Result;
            }
            return query;
        }
    }
}
