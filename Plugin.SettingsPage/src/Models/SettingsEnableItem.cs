using Plugin.Settings.Abstractions;

namespace Plugin.SettingsPage.Models
{
    /// <summary>
    /// A hidden switch: its value turns true once the row is tapped NumberOfTapsRequired times,
    /// each tap within ToleranceInMs of the one before.
    /// </summary>
    public class SettingsEnableItem : SettingsItem
    {
        public SettingsEnableItem(ISettings settings = null, string key = null, object defaultValue = null) : base(settings, key, defaultValue)
        {
        }

        public int NumberOfTapsRequired { get; set; } = 5;

        public double ToleranceInMs { get; set; } = 300;
    }
}
