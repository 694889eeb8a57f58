namespace Forum.Models.Guide
{
    /// <summary>
    /// A group the content is written for, such as adults or children.
    /// </summary>
    public class Audience
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Resource Symbol { get; set; }
    }
}
