using System.Collections.Generic;

namespace Forum.Models.Guide
{
    /// <summary>
    /// The guide configuration of a venue: languages, audiences, beacons, GPS locations, map tiles
    /// and exhibitions. The names FreeExhbitions and RouteExhbitions are spelled as the server
    /// sends them.
    /// </summary>
    public class Configuration
    {
        public IEnumerable<Language> Languages { get; set; }
        public IEnumerable<Audience> Audiences { get; set; }

        public IEnumerable<Beacon> Beacons { get; set; }
        public IEnumerable<GpsLocation> GpsLocations { get; set; }
        public IEnumerable<MapTileProvider> MapTileProviders { get; set; }

        public IEnumerable<Exhibition> FreeExhbitions { get; set; }
        public IEnumerable<Exhibition> RouteExhbitions { get; set; }
        /// <summary>
        /// Titles, text and symbol of the free exhibitions taken together.
        /// </summary>
        public Exhibition FreeExhibitionInfo { get; set; }

        public bool GamesAreAvailable { get; set; }
    }
}
