// Stand-in for Plugin.Settings (CrossSettings, ISettings): typed values under string keys,
// written through to a JSON file in StandIn.DeviceState.DataFolder, so they outlive a run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        float GetValueOrDefault(string key, float defaultValue, string fileName = null);
        double GetValueOrDefault(string key, double defaultValue, string fileName = null);
        decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);
        Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
        bool AddOrUpdateValue(string key, float value, string fileName = null);
        bool AddOrUpdateValue(string key, double value, string fileName = null);
        bool AddOrUpdateValue(string key, decimal value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
        bool AddOrUpdateValue(string key, Guid value, string fileName = null);
        void Remove(string key, string fileName = null);
        void Clear(string fileName = null);
        bool Contains(string key, string fileName = null);
        bool OpenAppSettings();
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    /// <summary>Each file is a JSON object of invariant strings; it is read once per path and written on every change.</summary>
    class FileSettings : ISettings
    {
        readonly Dictionary<string, Dictionary<string, string>> files = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Each fileName gets its own JSON file under the data folder, and a null fileName uses
        /// settings.json; the real library keeps values in the platform's own preference store
        /// instead, such as SharedPreferences on Android and NSUserDefaults on iOS.
        /// </summary>
        static string PathOf(string fileName) =>
            Path.Combine(StandIn.DeviceState.DataFolder, (fileName ?? "settings") + ".json");

        Dictionary<string, string> Values(string path)
        {
            if (!files.TryGetValue(path, out var values))
            {
                values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                files[path] = values;
            }
            return values;
        }

        T Get<T>(string key, T defaultValue, string fileName)
        {
            lock (files)
            {
                if (!Values(PathOf(fileName)).TryGetValue(key, out var text))
                {
                    return defaultValue;
                }
                try
                {
                    if (typeof(T) == typeof(DateTime))
                    {
                        return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    }
                    if (typeof(T) == typeof(Guid))
                    {
                        return (T)(object)Guid.Parse(text);
                    }
                    return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    return defaultValue;
                }
            }
        }

        bool Set(string key, object value, string fileName)
        {
            if (value == null)
            {
                return Change(fileName, values => values.Remove(key));
            }
            var text = value is DateTime date ? date.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            return Change(fileName, values => values[key] = text);
        }

        bool Change(string fileName, Action<Dictionary<string, string>> change)
        {
            lock (files)
            {
                var path = PathOf(fileName);
                var values = Values(path);
                change(values);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public long GetValueOrDefault(string key, long defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public float GetValueOrDefault(string key, float defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public double GetValueOrDefault(string key, double defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, long value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, float value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, double value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, decimal value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, Guid value, string fileName = null) => Set(key, value, fileName);

        public void Remove(string key, string fileName = null) => Change(fileName, values => values.Remove(key));

        public void Clear(string fileName = null) => Change(fileName, values => values.Clear());

        public bool Contains(string key, string fileName = null)
        {
            lock (files)
            {
                return Values(PathOf(fileName)).ContainsKey(key);
            }
        }

        /// <summary>Opens the phone's settings screen for the app; the host has no such screen to show.</summary>
        public bool OpenAppSettings() => false;
    }
}
