using System.Collections.Generic;

namespace Forum.Admin.Models
{
    /// <summary>
    /// Onboarding screen settings with the timings of its logo animation.
    /// </summary>
    public class AppIntro
    {
        /// <summary>
        /// IntroItems starts as an empty list, never null, after construction.
        /// </summary>
        public AppIntro()
        {
            IntroItems = new List<AppIntroItem>();
        }
        public int Id { get; set; }

        public List<AppIntroItem> IntroItems { get; set; }

        public Image Logo { get; set; }

        /// <summary>
        /// Defaults to true, so the built-in items apply unless this is cleared.
        /// </summary>
        public bool UseDefaultItems { get; set; } = true;

        /// <summary>
        /// Delay at page creation
        /// </summary>
        public int StartDelay = 150;
        /// <summary>
        /// Delay for fadein of solid color
        /// </summary>
        public uint AnimationFadeDelay = 1000;
        /// <summary>
        /// Time to zoom from big too small
        /// </summary>
        public uint AnimationScaleDelay = 1000;
        /// <summary>
        /// Time to move from right to final position
        /// </summary>
        public uint AnimationTranslateDelay = 1000;


        /// <summary>
        /// Plain public fields, so no value is applied unless one is set.
        /// </summary>
        public string AnimeScaleTo;
        public string AnimeTranslateTo;
        public Image Image { get; set; }

        public string PageColor { get; set; }
        public string NextButton { get; set; }
        public string SkipButton { get; set; }
        public string DoneButton { get; set; }

        public bool ShowLogoAnimation { get; set; }
    }
}
