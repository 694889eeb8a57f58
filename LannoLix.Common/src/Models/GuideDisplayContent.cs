using System.Linq;
using Forum.Models.Guide;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using Xamarin.Forms;

namespace LannoLix.Models
{
    /// <summary>
    /// One exhibition item's content in a language and audience (or an exhibition) made ready for
    /// display: texts, symbol image, content type icon and the display state the guide keeps.
    /// </summary>
    public class GuideDisplayContent : ImageContentModel
    {
        /// <summary>
        /// An exhibition as a list card; it has no content of its own.
        /// </summary>
        public GuideDisplayContent(Exhibition exhibition, Language language, Audience audience)
        {
            DisplayItem = exhibition;
            Language = language;
            Audience = audience;
            Title = exhibition?.ShortTitle ?? exhibition?.LongTitle;
            Description = exhibition?.Description;
            Symbol = exhibition?.Symbol;
            LoadingColor = AppConfigResources.ColorAccent;
        }

        /// <summary>
        /// The item's content for the language, for the audience or else audience-neutral (see
        /// GuideContentHelper.GetGuideDisplayContent).
        /// </summary>
        public GuideDisplayContent(ExhibitionItem item, Language language, Audience audience)
        {
            DisplayItem = item;
            Language = language;
            Audience = audience;
            Content = GuideContentHelper.GetGuideDisplayContent(item, language?.Id ?? 0, audience?.Id);
            Title = Content?.Title;
            Description = Content?.Description;
            RequireEarphones = Content?.RequireEarphones == true;
            Symbol = item?.Symbol;
            ExhibitionItemId = item?.Id;
            SupportedContentLanguageIds = item?.Contents?.Select(c => c.LanguageId).Distinct().ToArray() ?? new int[0];
            if (Content != null)
                ContentIconType = GuideContentHelper.GetContentIconFromContentType(Content.Type);
            LoadingColor = AppConfigResources.ColorAccent;
        }

        /// <summary>
        /// The wrapped Exhibition or ExhibitionItem.
        /// </summary>
        public object DisplayItem { get; private set; }

        public Content Content { get; set; }

        public Content GetContent()
        {
            return Content;
        }

        public Language Language { get; private set; }
        public Audience Audience { get; private set; }

        public Resource Symbol { get; set; }
        public ImageSource ContentIconType { get; set; }

        public int? ContentId => Content?.Id;
        public int? ExhibitionItemId { get; private set; }
        public int[] SupportedContentLanguageIds { get; private set; } = new int[0];

        public bool RequireEarphones { get; set; }

        /// <summary>
        /// Playback position of audio content as a fraction (0 to 1).
        /// </summary>
        public decimal Progress { get; set; }
        public bool IsDisplayedInCarousel { get; set; }
        public bool OpensContentInFullscreen { get; set; }
        public bool SkipGameTaskCheck { get; set; }

        public string BackPageTitle { get; set; }
        public string BackPageDescription { get; set; }
        public Resource BackPageSymbol { get; set; }
        public bool HasBackPage => !string.IsNullOrWhiteSpace(BackPageTitle) || !string.IsNullOrWhiteSpace(BackPageDescription);

        /// <summary>
        /// Same content (or exhibition), language and audience.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is GuideDisplayContent other &&
                   other.ContentId == ContentId &&
                   other.ExhibitionItemId == ExhibitionItemId &&
                   (other.DisplayItem as Exhibition)?.Id == (DisplayItem as Exhibition)?.Id &&
                   other.Language?.Id == Language?.Id &&
                   other.Audience?.Id == Audience?.Id;
        }

        public override int GetHashCode()
        {
            return ((ContentId ?? 0) * 31 + (ExhibitionItemId ?? 0)) * 31 + (Language?.Id ?? 0);
        }
    }
}
