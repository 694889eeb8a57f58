using System;

namespace Forum.Models.GuideApi
{
    /// <summary>
    /// Asks the server for a link that shares a content as shown on the given app page.
    /// </summary>
    public class SharedContentCommand
    {
        public Guid ClientId { get; set; }
        public bool? Test { get; set; }
        public AppPage AppPage { get; set; }
        public int? ContentId { get; set; }
    }
}
