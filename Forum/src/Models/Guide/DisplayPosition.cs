namespace Forum.Models.Guide
{
    /// <summary>
    /// A display placed on a map (X = longitude, Y = latitude). MatchedLanguageAndAudience tells
    /// whether it has content in the asked language and audience.
    /// </summary>
    public class DisplayPosition
    {
        public int DisplayId { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public int? Order { get; set; }
        public double? Radius { get; set; }
        public DisplayType Type { get; set; }
        public bool CreatedByGuest { get; set; }
        public bool MatchedLanguageAndAudience { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }
        public Resource Image { get; set; }
        public ContentType ContentType { get; set; }
    }
}
