/*
 * Observable group of task view models that forms one section of a game list, carrying its section
 * type, display name, icon and style values taken from app resources.
 */
using System;
using System.Collections.ObjectModel;
using LannoLix.Common.Resources;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Common.Models
{
    public class GameListSection : ObservableCollection<GameTaskViewModel>
    {
        public QuizGameSectionType SectionType;
        public string longName = string.Empty;

        public int SectionFontSize { get; set; } = AppConfigResources.SmallFontSize;
        public Color SectionColor { get; set; } = AppConfigResources.ColorListSectionColor.MultiplyAlpha(0.5);
        public Color SectionTextColor { get; set; } = AppConfigResources.ColorAccent;
        public int SectionIconSize { get; set; } = AppConfigResources.SectionIconSize;

        public GameListSection()
        {
            // The parameterless form makes an ordinary section; GameListHeader passes Header
            // through the other constructor.
            SectionType = QuizGameSectionType.Section;
        }

        public GameListSection(QuizGameSectionType sectionType)
        {
            SectionType = sectionType;
        }

        // PROPERTIES: Values
        public string LongName
        {
            get => longName.ToUpperInvariant();
            // Null assignments are ignored, so the getter's upper-casing never runs on null and
            // the name always reads upper-case.
            set { if (value != null) longName = value; }
        }

        public string SectionIcon { get; set; }
        public bool SectionHasIcon { get => !string.IsNullOrWhiteSpace(SectionIcon); }
    }
}
