using System.Collections.Generic;
using Forum.Models.GameApi;
using Newtonsoft.Json;

namespace Forum.Models.Guide
{
    /// <summary>
    /// One piece of an exhibition item's content in one language (and audience, when AudienceId is
    /// set). Type tells which subclass the JSON carries; see ContentJsonConverter.
    /// </summary>
    [JsonConverter(typeof(ContentJsonConverter))]
    public class Content
    {
        public int Id { get; set; }
        public ContentType Type { get; set; }
        public int LanguageId { get; set; }
        public int? AudienceId { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }
        public bool RequireEarphones { get; set; }

        /// <summary>
        /// The game tasks placed on this content; empty while they are not loaded.
        /// </summary>
        public IList<GameTask> GameTasks { get; set; } = new List<GameTask>();
    }

    public class HtmlContent : Content
    {
        public string Text { get; set; }
    }

    public class AudioContent : Content
    {
        public string Url { get; set; }
        public string LongDescription { get; set; }
        public bool AutoStart { get; set; }
        public bool AutoRepeat { get; set; }
    }

    public class VideoContent : Content
    {
        public string Url { get; set; }
        public string LongDescription { get; set; }
        public bool AutoStart { get; set; }
        public bool AutoRepeat { get; set; }
    }

    public class Video360Content : Content
    {
        public string Url { get; set; }
        public string LongDescription { get; set; }
        public bool AutoStart { get; set; }
    }
}
