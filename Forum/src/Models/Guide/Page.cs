namespace Forum.Models.Guide
{
    /// <summary>
    /// A static HTML page of the venue, shown as a menu entry.
    /// </summary>
    public class Page
    {
        public int Id { get; set; }
        public string ShortTitle { get; set; }
        public string LongTitle { get; set; }
        public string Html { get; set; }
    }
}
