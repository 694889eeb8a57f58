using System.Collections.Generic;

namespace Forum.Models.Guide
{
    /// <summary>
    /// A free or route exhibition of the venue with its items. AlwaysAvailableContent lets the
    /// visitor open its content away from the displays.
    /// </summary>
    public class Exhibition
    {
        public int Id { get; set; }
        public string ShortTitle { get; set; }
        public string LongTitle { get; set; }
        public string Description { get; set; }
        public Resource Symbol { get; set; }
        public int? LanguageId { get; set; }
        public bool AlwaysAvailableContent { get; set; }

        public IList<ExhibitionItem> Items { get; set; }
    }
}
