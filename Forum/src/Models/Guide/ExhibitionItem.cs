using System.Collections.Generic;

namespace Forum.Models.Guide
{
    /// <summary>
    /// An exhibit shown at one or more displays, with its contents in every language and audience.
    /// </summary>
    public class ExhibitionItem
    {
        public int Id { get; set; }
        public Resource Symbol { get; set; }
        public IList<Content> Contents { get; set; }
    }
}
