namespace Forum.Models.Guide
{
    /// <summary>
    /// A beacon placed at a display. Id is the display's id; DisplayedItemId is the exhibition
    /// item shown there, null when the beacon only helps positioning.
    /// </summary>
    public class Beacon
    {
        public int Id { get; set; }
        public string Uuid { get; set; }
        public ushort Major { get; set; }
        public ushort Minor { get; set; }
        public int? CalibratedPower { get; set; }
        public double? Radius { get; set; }
        public int? DisplayedItemId { get; set; }
    }
}
