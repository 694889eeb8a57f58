/*
 * Holds the sections a settings page lists, plus its title and page colour. A null argument gives
 * a new empty collection, so SettingsSectionsCount works without a null check unless SettingsData
 * is later set to null.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Plugin.SettingsPage.Models;

namespace Plugin.SettingsPage.ViewModels
{
    public class SettingsViewModel
    {
        public ObservableCollection<SettingsSection> SettingsData { get; set; }
        public string Title { get; set; }
        public Color PageColor { get; set; }
        public SettingsViewModel(ObservableCollection<SettingsSection> settings = null)
        {
            if (settings == null) SettingsData = new ObservableCollection<SettingsSection>();
            else SettingsData = settings;
        }
        public int SettingsSectionsCount
        {
            get { return SettingsData.Count; }
        }
    }
}
