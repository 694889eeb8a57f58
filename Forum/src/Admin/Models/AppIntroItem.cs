/*
 * One page of an app intro, with a key, an image, title texts, text colours and an optional
 * permission request. It belongs to an AppIntro through AppIntroId.
 */
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    public class AppIntroItem
    {
        public int Id { get; set; }
        public int AppIntroId { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// Ignored in JSON, so serializing from AppIntro.IntroItems does not loop.
        /// </summary>
        [JsonIgnore]
        public AppIntro AppIntro { get; set; }
        public Image Image { get; set; }

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Nullable, so an item can leave the permission unstated instead of saying false.
        /// </summary>
        public bool? IsPermissionRequired { get; set; }
        public string Permission { get; set; }
        public string PermissionText { get; set; }

        public string TitleTextColor { get; set; }
        public string TextColor { get; set; }
    }
}
