// Stand-in for Android.OS.Bundle: saved state handed to OnCreate.
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>
    /// Unlike Android's Bundle, this is not a Java.Lang.Object.
    /// </summary>
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;

        public bool GetBoolean(string key) => values.TryGetValue(key, out var v) && v is bool b && b;

        public void PutString(string key, string value) => values[key] = value;

        public void PutBoolean(string key, bool value) => values[key] = value;
    }
}
