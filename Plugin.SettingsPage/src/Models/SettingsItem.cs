using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

namespace Plugin.SettingsPage.Models
{
    /// <summary>
    /// One row of a settings page. With settings and a key its Value is read from and written to
    /// the store (typed like the default value); without them the value is kept in the item.
    /// </summary>
    public class SettingsItem : INotifyPropertyChanged
    {
        /// <summary>How the row is shown; the data template selector picks the cell from it.</summary>
        public enum SettingsType
        {
            Default,
            OnOff,
            Select,
            Img,
            HtmlContent,
            EntryCell,
            Number,
        }

        readonly ISettings settings;
        object value;
        string title;
        string description;

        public SettingsItem(ISettings settings = null, string key = null, object defaultValue = null)
        {
            this.settings = settings;
            Key = key;
            Default = defaultValue;
            value = defaultValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; set; }

        /// <summary>The value shown while the store holds none.</summary>
        public object Default { get; protected set; }

        public int Id { get; set; }

        public string ItemTapAction { get; set; }

        public SettingsType CellType { get; set; }

        public ICommand TapCommand { get; set; }

        /// <summary>Sections of a nested page opened when the row is selected.</summary>
        public ObservableCollection<SettingsSection> Items { get; set; }

        public string Title
        {
            get { return title; }
            set { title = value; OnPropertyChanged(); }
        }

        public string Description
        {
            get { return description; }
            set { description = value; OnPropertyChanged(); }
        }

        public double TitleFontSize { get; set; } = 16;

        public double DescriptionFontSize { get; set; } = 14;

        public Color TitleColor { get; set; } = Color.Black;

        public Color DescriptionColor { get; set; } = Color.Gray;

        public ImageSource Icon { get; set; }

        public bool HasIcon => Icon != null;

        /// <summary>Most digits a number row takes (its cell allows 11 at most).</summary>
        public int Range { get; set; } = 11;

        public string Placeholder { get; set; }

        bool IsStored => settings != null && !string.IsNullOrWhiteSpace(Key);

        public virtual object Value
        {
            get { return IsStored ? GetValue(Key, Default) : value; }
            set
            {
                // Only a change is stored: the switch's binding hands the shown value back when the row appears.
                if (IsStored)
                {
                    if (!Equals(value, GetValue(Key, Default)))
                    {
                        SetValue(Key, value);
                    }
                }
                else
                {
                    this.value = value;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>Shows the stored value again, e.g. after it was changed elsewhere.</summary>
        public void UpdateValue() => OnPropertyChanged(nameof(Value));

        public void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>Reads the stored value of the key as the type of the default value.</summary>
        protected object GetValue(string key, object defaultValue)
        {
            switch (defaultValue)
            {
                case bool b: return settings.GetValueOrDefault(key, b);
                case int i: return settings.GetValueOrDefault(key, i);
                case long l: return settings.GetValueOrDefault(key, l);
                case float f: return settings.GetValueOrDefault(key, f);
                case double d: return settings.GetValueOrDefault(key, d);
                case decimal m: return settings.GetValueOrDefault(key, m);
                case DateTime t: return settings.GetValueOrDefault(key, t);
                case Guid g: return settings.GetValueOrDefault(key, g);
                default: return settings.GetValueOrDefault(key, defaultValue?.ToString());
            }
        }

        /// <summary>Stores the value under the key, converted to the type of the default value where it can be (text typed into a number row).</summary>
        protected void SetValue(string key, object value)
        {
            if (value != null && Default != null && !(Default is string) && value.GetType() != Default.GetType())
            {
                try
                {
                    value = Convert.ChangeType(value, Default.GetType(), CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                }
            }
            switch (value)
            {
                case bool b: settings.AddOrUpdateValue(key, b); break;
                case int i: settings.AddOrUpdateValue(key, i); break;
                case long l: settings.AddOrUpdateValue(key, l); break;
                case float f: settings.AddOrUpdateValue(key, f); break;
                case double d: settings.AddOrUpdateValue(key, d); break;
                case decimal m: settings.AddOrUpdateValue(key, m); break;
                case DateTime t: settings.AddOrUpdateValue(key, t); break;
                case Guid g: settings.AddOrUpdateValue(key, g); break;
                default: settings.AddOrUpdateValue(key, value?.ToString()); break;
            }
        }
    }
}
