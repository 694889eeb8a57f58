/*
 * Turns JSON for guide content into the matching Content subclass by reading the type field before
 * any object is built. ReadJson loads the whole object, picks the class from that field, then has
 * the serializer fill that instance from the same JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Forum.Models.Guide
{
    /// <summary>
    /// Reads a Content as the subclass its "Type" names (a number or a name): Html/Text as
    /// HtmlContent, Audio as AudioContent, Video and the video URL kinds as VideoContent, Video_360
    /// as Video360Content, anything else as plain Content. Writing is left to Json.NET.
    /// </summary>
    public class ContentJsonConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(Content).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var json = JObject.Load(reader);
            // The field name is matched case-insensitively, so "type" or "TYPE" also select the
            // class.
            var type = json.GetValue(nameof(Content.Type), StringComparison.OrdinalIgnoreCase);
            // A missing or null field gives Na and so plain Content. A number is cast straight to
            // the enum, so an unlisted number also falls through to plain Content. A name is
            // parsed ignoring case, and an unknown name makes Enum.Parse throw.
            var contentType = type == null || type.Type == JTokenType.Null ? ContentType.Na
                : type.Type == JTokenType.Integer ? (ContentType)type.Value<int>()
                : (ContentType)Enum.Parse(typeof(ContentType), type.Value<string>(), true);

            Content content;
            switch (contentType)
            {
                case ContentType.Html:
                    content = new HtmlContent();
                    break;
                case ContentType.Audio:
                    content = new AudioContent();
                    break;
                case ContentType.Video:
                case ContentType.VIDEO_URL:
                case ContentType.IFRAME_VIDEO_URL:
                    content = new VideoContent();
                    break;
                case ContentType.Video_360:
                    content = new Video360Content();
                    break;
                default:
                    content = new Content();
                    break;
            }
            // When the chosen class doesn't fit the requested type, for example Type "Audio" while
            // a VideoContent is being read, an instance of the requested type is created instead,
            // so the result fits objectType.
            if (!objectType.IsInstanceOfType(content))
                content = (Content)Activator.CreateInstance(objectType);

            // JObject.Load has already consumed the reader, so a new reader over the loaded object
            // is needed. Populate fills the instance created here rather than creating one, which
            // keeps this converter from being called again for the same object.
            serializer.Populate(json.CreateReader(), content);
            return content;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
