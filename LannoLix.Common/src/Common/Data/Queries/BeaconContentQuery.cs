/*
 * Builds the beacon content query string by hand. clientId always comes first, and every later
 * parameter is appended with a leading &. Values are appended without URL escaping.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using Forum.Models.Guide;
using Forum.Models;

namespace LannoLix.Common.Data.Queries
{
    public class BeaconContentQuery : Forum.Models.Guide.BeaconContentQuery
    {
        /// <summary>
        /// Converts the query to a string
        /// </summary>
        public string ToQuery()
        {
            var result = new StringBuilder();

            result.Append("clientId=" + this.ClientId.ToString());

            if (this.VenueId != null)
                result.Append("&venueId=" + this.VenueId.ToString());

            if (Beacons != null)
            {
                // Each beacon goes out as its own beacons= pair carrying its integer value, so
                // three beacons give three beacons= entries; distances repeat the same way.
                foreach (var item in Beacons)
                {
                    var i = (int)item;
                    result.Append("&beacons=" + i.ToString());
                }
                foreach (var item in Distances)
                {
                    // "R" with the invariant culture keeps full double precision and a dot
                    // separator whatever the device culture, so 2.5 becomes "2.5", not "2,5".
                    result.Append("&distances=" + item.ToString("R", CultureInfo.InvariantCulture));
                }
            }

            result.Append("&includeContent=" + this.IncludeContent.ToString());

            if (this.LanguageId != null)
                result.Append("&languageId=" + this.LanguageId.ToString());

            if (this.AudienceId != null)
                result.Append("&audienceId=" + this.AudienceId.ToString());

            if (this.Test != null && this.Test == true)
                result.Append("&test=" + this.Test.ToString());
            return result.ToString();
        }
    }
}
