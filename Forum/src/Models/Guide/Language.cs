namespace Forum.Models.Guide
{
    /// <summary>
    /// A content language of the venue; IsoCode is a culture name such as "nb-NO".
    /// </summary>
    public class Language
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string IsoCode { get; set; }
        public Resource Symbol { get; set; }
    }
}
