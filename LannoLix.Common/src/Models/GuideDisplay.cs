using Forum.Models.Guide;

namespace LannoLix.Models
{
    /// <summary>
    /// A located display: found by beacon, by GPS location, chosen on the screen (map marker), or
    /// none (Na). Two displays are equal when their id and type are equal.
    /// </summary>
    public class GuideDisplay
    {
        /// <summary>
        /// A display known only by an identifier; it has no id and type Na (null gives "no
        /// display").
        /// </summary>
        public GuideDisplay(string identifier)
        {
            Identifier = identifier;
            Type = DisplayType.Na;
        }

        /// <summary>
        /// A display chosen on the map: the marker id is the display id.
        /// </summary>
        public GuideDisplay(ExtendedMap.Models.MapMarker marker)
        {
            Id = int.TryParse(marker?.ID, out int id) ? id : (int?)null;
            Identifier = marker?.ID;
            Type = DisplayType.Screen;
        }

        public GuideDisplay(GpsLocation location)
        {
            Id = location.Id;
            Identifier = location.Name;
            Type = DisplayType.gps;
        }

        public GuideDisplay(Beacon beacon)
        {
            Id = beacon.Id;
            DisplayedItemId = beacon.DisplayedItemId;
            Identifier = $"{beacon.Uuid}-{beacon.Major}-{beacon.Minor}";
            Type = DisplayType.Beacon;
        }

        public int? Id { get; set; }

        public DisplayType Type { get; set; }

        public string Identifier { get; set; }

        public int? DisplayedItemId { get; set; }

        /// <summary>
        /// The exhibition item shown at this display, once loaded.
        /// </summary>
        public ExhibitionItem DisplayedItem { get; set; }

        public override bool Equals(object obj)
        {
            return obj is GuideDisplay other && other.Id == Id && other.Type == Type;
        }

        public override int GetHashCode()
        {
            return (Id ?? -1) * 31 + (int)Type;
        }
    }
}
