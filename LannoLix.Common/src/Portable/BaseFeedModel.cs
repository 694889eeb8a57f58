/*
 * Holds one feed entry for display. The publish date is reformatted when it is assigned, a short
 * plain-text caption is built lazily from the inherited Description, and changes to Progress and
 * the date color are announced to bindings through the base model's notification helpers.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    public class BaseFeedModel : BaseModel
    {
        public BaseFeedModel() : base()
        {
        }

        private string publishDate;
        /// <summary>
        /// working with date
        /// </summary>
        public string PublishDate
        {
            get { return publishDate; }
            set
            {
				// Text that parses as a date is stored in the long date pattern ("D") of the
				// current culture after conversion to local time. Any other text is kept as given.
				// This setter raises no change notification.
				if (System.DateTime.TryParse(value, out System.DateTime result))
					publishDate = result.ToLocalTime().ToString("D");
				else
					publishDate = value;
            }
        }

		private Color publishDateColor = Color.FromHex("#EE3498DB");
		public Color PublishDateColor
		{
			get{ return publishDateColor; }
			set{ SetProperty(ref publishDateColor, value); }
		}

        public string Link { get; set; }

        public string Author { get; set; }

        public string AuthorEmail { get; set; }

        public string CommentCount { get; set; }

        public string Category { get; set; }

        public string MediaUrl { get; set; }

        private string caption;

        public string Caption
        {
            get
            {
                // Once a non-blank caption has been built it is cached, so later changes to
                // Description are not reflected.
                if (!string.IsNullOrWhiteSpace(caption))
                    return caption;

                if (!string.IsNullOrWhiteSpace(Description))
                {
                    // Tags are stripped first, then whitespace-only lines are removed, and the
                    // result is cut to 200 characters, trimmed and given "...". For example, 500
                    // characters become the first 200 plus "...", while 50 characters become those
                    // 50 plus "...", because the ellipsis is always appended.
                    caption = Regex.Replace(Description, "<[^>]*>", string.Empty);
                    caption = Regex.Replace(caption.ToString(), @"^\s*$\n", string.Empty, RegexOptions.Multiline);
                    caption = caption.Substring(0, caption.Length < 200 ? caption.Length : 200).Trim() + "...";
                }

                // Returns null when Description is blank and nothing has been cached.
                return caption;
            }
        }

        public string Length { get; set; }

		decimal progress = 0.0M;
		public decimal Progress
		{
			get
			{
				return progress;
			}
			set
			{
				progress = value;
				// Notifies on every assignment, including one that repeats the current value.
				OnPropertyChanged(nameof(Progress));
			}
		}
    }
}
