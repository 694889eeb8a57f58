// Stand-in for Android.Content.ISharedPreferences: key/value strings kept, as on the phone, in
// shared_prefs/<name>.xml under the app's data folder (StandIn.DeviceState.DataFolder).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    /// <summary>
    /// Every read reloads the XML file and every commit rewrites it under one process-wide lock,
    /// where Android keeps the loaded map in memory.
    /// </summary>
    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }

    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object gate = new object();
        readonly string path;
        readonly Dictionary<string, string> pending = new Dictionary<string, string>();

        SharedPreferences(string path)
        {
            this.path = path;
        }

        public static SharedPreferences Open(string name) => new SharedPreferences(Path.Combine(StandIn.DeviceState.DataFolder, "shared_prefs", name + ".xml"));

        Dictionary<string, string> Load()
        {
            return File.Exists(path)
                ? XDocument.Load(path).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defValue;
            }
        }

        public ISharedPreferencesEditor Edit() => new SharedPreferences(path);

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            pending[key] = value;
            return this;
        }

        public ISharedPreferencesEditor Remove(string key)
        {
            pending[key] = null;
            return this;
        }

        public bool Commit()
        {
            lock (gate)
            {
                var values = Load();
                foreach (var change in pending)
                {
                    if (change.Value == null)
                        values.Remove(change.Key);
                    else
                        values[change.Key] = change.Value;
                }
                pending.Clear();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                new XDocument(new XElement("map", values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value)))).Save(path);
                // Always true here; a failed write throws instead, where Android's commit returns
                // false.
                return true;
            }
        }
    }
}
