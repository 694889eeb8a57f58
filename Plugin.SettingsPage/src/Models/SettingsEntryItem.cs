/*
 * Settings item that appears as an entry cell, holds the keyboard to use, and reports whether a
 * title is worth showing.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

namespace Plugin.SettingsPage.Models
{
  public class SettingsEntryItem : SettingsItem
  {
    public Keyboard Keyboard { get; set; } = Keyboard.Default;

    public SettingsEntryItem(ISettings settings = null, string key = null, object defaultValue = null) : base(settings, key, defaultValue)
    {
      CellType = SettingsType.EntryCell;
    }

    /// <summary>
    /// False for a null, empty or whitespace-only title.
    /// </summary>
    public bool ShowTitle => !string.IsNullOrWhiteSpace(Title);
  }
}
