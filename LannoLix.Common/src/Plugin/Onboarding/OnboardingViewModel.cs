using System.Collections.Generic;
using System.Collections.ObjectModel;
using LannoLix.Portable;
using Xamarin.Forms;

namespace Plugin.Onboarding
{
    /// <summary>
    /// The intro carousel's settings (animations, button texts and colours, logo) and its pages.
    /// Pages are collected first; InitPages puts them, numbered by position, into Items, which the
    /// carousel shows.
    /// </summary>
    public class OnboardingViewModel : BaseViewModel
    {
        public List<OnboardingItem> Pages { get; set; } = new List<OnboardingItem>();

        public ObservableCollection<OnboardingItem> Items { get; } = new ObservableCollection<OnboardingItem>();

        /// <summary>
        /// Index of the page shown.
        /// </summary>
        public int Position { get; set; }

        public int StartDelay { get; set; } = 150;
        public uint AnimationFadeDelay { get; set; } = 1000;
        public uint AnimationScaleDelay { get; set; } = 1000;
        public uint AnimationTranslateDelay { get; set; } = 1000;
        public Easing AnimeScaleTo { get; set; } = Easing.CubicIn;
        public Easing AnimeTranslateTo { get; set; } = Easing.SpringIn;
        public bool ShowLogoAnimation { get; set; } = true;

        public string Logo { get; set; }
        public string Image { get; set; }
        public Color PageColor { get; set; }
        public Color ImageColor { get; set; }
        public Color SelectedIndicatorColor { get; set; }
        public Color UnselectedIndicatorColor { get; set; }

        public string DoneButtonText { get; set; }
        public string NextButtonText { get; set; }
        public string SkipButtonText { get; set; }
        public Color DoneButtonTextColor { get; set; }
        public Color NextButtonTextColor { get; set; }
        public Color SkipButtonTextColor { get; set; }
        public Color DoneButtonColor { get; set; }
        public Color NextButtonColor { get; set; }
        public Color SkipButtonColor { get; set; }

        public void AddIntroItem(OnboardingItem item)
        {
            Pages.Add(item);
        }

        /// <summary>
        /// Fills Items with the pages in order and sets each page's Position.
        /// </summary>
        public void InitPages()
        {
            Items.Clear();
            foreach (var page in Pages)
            {
                page.Position = Items.Count;
                Items.Add(page);
            }
        }
    }
}
