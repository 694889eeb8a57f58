namespace Forum.Models.Guide
{
    /// <summary>
    /// A file on the guide server, such as an image or a symbol, reached through its Url.
    /// </summary>
    public class Resource
    {
        public int Id { get; set; }
        public string Url { get; set; }
    }
}
