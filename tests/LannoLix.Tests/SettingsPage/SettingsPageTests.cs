/*
 * Tests build a SettingsContentPage over one section of a switch, a text entry and a number entry,
 * all backed by CrossSettings. They check that the cells show stored values and write edits back
 * to storage. Each test points DeviceState.DataFolder at a new temporary folder, so stored values
 * never carry over between tests. The "MainLoop" collection keeps xUnit from running these tests
 * in parallel with others on the same loop.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Plugin.Settings;
using Plugin.SettingsPage.Models;
using Plugin.SettingsPage.ViewModels;
using Plugin.SettingsPage.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LannoLix.Tests.SettingsPage
{
    /// <summary>The settings page and its cells over the file-kept settings of a fresh device.</summary>
    [Collection("MainLoop")]
    public class SettingsPageTests
    {
        /// <summary>
        /// The defaults given to each item (false, "", 7) differ from the values seeded in the
        /// constructor, so a passing read proves the stored value was used.
        /// </summary>
        readonly SettingsItem sound = new SettingsItem(CrossSettings.Current, "SoundKey", false) { Title = "Sound" };
        readonly SettingsEntryItem name = new SettingsEntryItem(CrossSettings.Current, "NameKey", "") { Title = "Name" };
        /// <summary>
        /// Range 3 caps the number cell at three digits.
        /// </summary>
        readonly SettingsItem volume = new SettingsItem(CrossSettings.Current, "VolumeKey", 7) { Title = "Volume", CellType = SettingsItem.SettingsType.Number, Range = 3 };
        readonly SettingsContentPage page;

        public SettingsPageTests()
        {
            Forms.Init(null, null);
            // A new folder per test instance means the settings start empty before the seeding
            // below.
            StandIn.DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "lannolix-tests", Guid.NewGuid().ToString());
            CrossSettings.Current.AddOrUpdateValue("SoundKey", true);
            CrossSettings.Current.AddOrUpdateValue("NameKey", "Anna");
            CrossSettings.Current.AddOrUpdateValue("VolumeKey", 42);
            var section = new SettingsSection { LongName = "General" };
            section.Add(sound);
            section.Add(name);
            section.Add(volume);
            page = new SettingsContentPage(new SettingsViewModel(new ObservableCollection<SettingsSection> { section }));
            // Raises Appearing as the platform would on showing the page, before any test reads
            // the cells.
            MainLoop.Invoke(() => page.SendAppearing());
        }

        /// <summary>The control of a row of the first section as the page's list shows it.</summary>
        static T Control<T>(SettingsContentPage page, int row) where T : View =>
            ((ViewCell)((ITemplatedItemsView<Cell>)page.GetSettingsListView()).TemplatedItems.GetGroup(0)[row]).View.Descendants().OfType<T>().Single();

        /// <summary>
        /// Shorthand for reading a row of this test's own page; row 0 is the switch, 1 the name and
        /// 2 the volume.
        /// </summary>
        T Control<T>(int row) where T : View => Control<T>(page, row);

        [Fact]
        public void ShowsTheStoredValues()
        {
            Assert.True(Control<Switch>(0).IsToggled);
            Assert.Equal("Anna", Control<Entry>(1).Text);
            // The stored int 42 is shown as the text "42" in the number entry.
            Assert.Equal("42", Control<Entry>(2).Text);
        }

        [Fact]
        public void ChangedCellsStoreTheNewValue()
        {
            // Assignments are made on the main loop and the stored values are checked right after,
            // with no wait in between.
            MainLoop.Invoke(() => Control<Switch>(0).IsToggled = false);
            MainLoop.Invoke(() => Control<Entry>(1).Text = "Bob");

            Assert.False(CrossSettings.Current.GetValueOrDefault("SoundKey", true));
            Assert.Equal("Bob", CrossSettings.Current.GetValueOrDefault("NameKey", ""));
        }

        [Fact]
        public void EnableCellUnlocksAfterTheRequiredQuickTaps()
        {
            // Three taps are needed, and with a 5000 ms tolerance the taps in this test count as
            // quick.
            var unlock = new SettingsEnableItem(CrossSettings.Current, "UnlockKey", false) { Title = "Version", NumberOfTapsRequired = 3, ToleranceInMs = 5000 };
            var section = new SettingsSection { LongName = "About" };
            section.Add(unlock);
            var about = new SettingsContentPage(new SettingsViewModel(new ObservableCollection<SettingsSection> { section }));
            var box = Control<BoxView>(about, 0);
            var tap = box.GestureRecognizers.OfType<TapGestureRecognizer>().Single();

            MainLoop.Invoke(() => tap.SendTapped(box));
            MainLoop.Invoke(() => tap.SendTapped(box));
            // Two taps must still leave the key false.
            Assert.False(CrossSettings.Current.GetValueOrDefault("UnlockKey", false));
            MainLoop.Invoke(() => tap.SendTapped(box));

            Assert.True(CrossSettings.Current.GetValueOrDefault("UnlockKey", false));
            // Once unlocked, the tap target is hidden.
            Assert.False(box.IsVisible);
        }

        [Fact]
        public void NumberCellRefusesDigitsBeyondItsRange()
        {
            var number = Control<Entry>(2);

            // "12345" is cut to its first three digits, and the stored value becomes the int 123.
            MainLoop.Invoke(() => number.Text = "12345");

            Assert.Equal("123", number.Text);
            Assert.Equal(123, CrossSettings.Current.GetValueOrDefault("VolumeKey", 0));
        }
    }
}
