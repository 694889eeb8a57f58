/*
 * Header entry of a game list, filled from a page configuration: it copies the title, subtitle,
 * icon, logo and hero image, and picks header and text colors with app-wide fallbacks. Populate
 * can be called again to refresh the same header.
 */
using Forum.Models.AppConfig;
using LannoLix.Common.Resources;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Common.Models
{
    public class GameListHeader : GameListSection
    {
        // PROPERTIES: Color & Style
        public Color ListHeaderColor { get; set; } = ColorHelper.DefaultPlatformColor();
        public Color ListHeaderTextColor { get; set; } = Color.White;

        public GameListHeader() : base(QuizGameSectionType.Header)
        {
        }

        public GameListHeader(PageConfig quizGame) : base(QuizGameSectionType.Header)
        {
            // Set Static content
            Populate(quizGame);
        }

        public void Populate(PageConfig gamePageInfo)
        {
            // A null configuration or a missing field yields empty strings, so the visibility
            // properties below then read false.
            GameTitle = gamePageInfo?.PageInfoTitle ?? string.Empty;
            GameSubtitle = gamePageInfo?.PageInfoSubtitle ?? string.Empty;
            GameIcon = gamePageInfo?.PageInfoIcon ?? string.Empty;
            GameLogo = gamePageInfo?.PageInfoLogo ?? string.Empty;
            GameImage = gamePageInfo?.PageInfoHeroImage ?? string.Empty;

            ListHeaderColor = ColorHelper.ColorValidateHexColorAndAlpha(gamePageInfo?.PageInfoColor, AppConfigResources.ColorPrimaryDark, 0.7);
            // The text color is first validated with its own fallback and then checked for
            // contrast against the header color computed just above, so ListHeaderColor must be
            // assigned first.
            ListHeaderTextColor = ColorHelper.ValidateBackgroundColorContrast(ColorHelper.ColorValidateHexColorAndAlpha(gamePageInfo?.PageInfoTextColor, AppConfigResources.ColorNavigationBarTitle, 0.7), ListHeaderColor, 0.69);
        }

        // PROPERTIES: Values
        public string GameTitle { get; set; }
        public string GameSubtitle { get; set; }
        public string GameIcon { get; set; }
        public string GameLogo { get; set; }
        public string GameImage { get; set; }

        // PROPERTIES: Visibility
        public bool GameLogoIsVisible { get => !string.IsNullOrWhiteSpace(GameLogo); }
        public bool GameImageIsVisible { get => !string.IsNullOrWhiteSpace(GameImage); }
    }
}
