using System.Collections.Generic;

namespace Forum.Models.Misc
{
    /// <summary>
    /// Asks for the maps of a venue (or exhibition) that hold the visible beacons, given by minor.
    /// </summary>
    public class MapsByBeaconsQuery : ApiRequestBase
    {
        public int? VenueId { get; set; }
        public int? LanguageId { get; set; }
        public int? AudienceId { get; set; }
        public int? ExhibitionId { get; set; }
        public IEnumerable<ushort> VisibleBeaconMinors { get; set; }
    }
}
