using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Plugin.SettingsPage.Models
{
    /// <summary>A titled group of settings rows; the page shows it under a header cell.</summary>
    public class SettingsSection : ObservableCollection<SettingsItem>
    {
        public string LongName { get; set; }

        public Color SectionTextColor { get; set; } = Color.Black;

        public Color SectionColor { get; set; } = Color.Transparent;

        public double SectionFontSize { get; set; } = 14;

        public ImageSource SectionIcon { get; set; }

        public bool SectionHasIcon => SectionIcon != null;
    }
}
