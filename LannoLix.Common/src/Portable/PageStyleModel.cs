/*
 * Page colors defaulting to app resources, plus dark-theme detection from a free-text
 * ThemeAttributes string.
 */
using LannoLix.Common.Resources;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    public class PageStyleModel : BaseModel
    {
        public PageStyleModel() : base()
        {
            BarBackgroundColor = AppConfigResources.ColorPrimary;
            BarTextColor = AppConfigResources.ColorNavigationBarTitle;
            BackgroundColor = AppConfigResources.ColorWindowBackground;
        }

        public Color BarBackgroundColor { get; set; }
        public Color BarTextColor { get; set; }
        public Color BackgroundColor { get; set; }

        public string ThemeAttributes { get; set; }

        public bool IsDarkTheme()
        {
            // True when "dark" appears anywhere in the attributes, regardless of case. For
            // example, "light,Dark" and "darkblue" both match.
            return !string.IsNullOrWhiteSpace(ThemeAttributes) &&
                   ContainsOption(ThemeAttributes.ToUpperInvariant(), "dark");
        }

        /// <summary>
        /// Substring match ignoring case. A null source throws a NullReferenceException.
        /// </summary>
        public static bool ContainsOption(string source, string toCheck) => source.IndexOf(toCheck, System.StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
