using System.Collections.Generic;

namespace Forum.Models.Guide
{
    /// <summary>
    /// Asks for the venue's beacons; Beacons (minors) and Distances are paired by order.
    /// </summary>
    public class BeaconContentQuery : ApiRequestBase
    {
        public int? VenueId { get; set; }
        public IEnumerable<ushort> Beacons { get; set; }
        public IEnumerable<double> Distances { get; set; }
        public bool IncludeContent { get; set; }
        public int? LanguageId { get; set; }
        public int? AudienceId { get; set; }
    }
}
