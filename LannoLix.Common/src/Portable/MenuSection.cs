/*
 * Observable list of MenuItems forming one group of the menu, with the group's title, colors, font
 * and icon settings. The default constructor marks it as a plain section; the other takes the type
 * explicitly.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using LannoLix.Common.Resources;

namespace LannoLix.Portable
{
	public class MenuSection : ObservableCollection<MenuItem>
	{
		/// <summary>
		/// A public field, not a property, so changes to it raise no notification.
		/// </summary>
		public MenuSectionType SectionType;

		public MenuSection()
		{
			SectionType = MenuSectionType.Section;
		}

		public MenuSection(MenuSectionType sectionType)
		{
			SectionType = sectionType;
		}

		public int SectionFontSize { get; set; } = AppConfigResources.SmallFontSize;

		public string longName = string.Empty;

		public string LongName
		{
			// Stored as given but read back in uppercase invariant form. Null assignments are
			// ignored, so the setter cannot make it null.
			get { return longName.ToUpperInvariant (); }
			set { if (value != null) longName = value; }
		}

		public Color SectionColor { get; set; } = Color.FromHex ("#ccF5F5F5");

		public Color SectionTextColor { get; set; } = Color.Accent;

		public int SectionIconSize { get; set; } = AppConfigResources.SectionIconSize;

		public string SectionIcon { get; set; }

		public bool SectionHasIcon { get { return !string.IsNullOrWhiteSpace (SectionIcon); } }
	}
}
