// Stand-in for Android.Content.Intent: an action, a target class, data, flags and extras.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    /// <summary>
    /// Fields sit in plain members and a dictionary of extras, and the Context passed with a class
    /// is ignored; Android's constructor takes the package from it.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        readonly List<string> categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Component = other.Component;
            Data = other.Data;
            Flags = other.Flags;
            categories.AddRange(other.categories);
            foreach (var e in other.extras)
                extras[e.Key] = e.Value;
        }

        public string Action { get; set; }

        /// <summary>The class the intent is sent to (an explicit intent), or null.</summary>
        public Type Component { get; private set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        public bool HasExtra(string name) => extras.ContainsKey(name);

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        internal void ReplaceExtras(Intent other)
        {
            extras.Clear();
            foreach (var e in other.extras)
                extras[e.Key] = e.Value;
        }

        /// <summary>The phone has an activity for every explicit intent and every action (settings pages, the app's launcher).</summary>
        public ComponentName ResolveActivity(PM.PackageManager pm)
        {
            // The pm argument is ignored; Android asks the PackageManager and gives null when no
            // activity matches.
            return Component != null || !string.IsNullOrEmpty(Action) ? new ComponentName(Component) : null;
        }

        /// <summary>Same action, data and target class, as Android matches pending intents and alarms.</summary>
        public bool FilterEquals(Intent other)
        {
            // Categories are not compared, though Android's filterEquals compares them along with
            // type and package.
            return other != null && Action == other.Action && Component == other.Component && Equals(Data?.ToString(), other.Data?.ToString());
        }

        public override string ToString() => $"Intent {{ act={Action} cmp={Component?.FullName} dat={Data} }}";
    }
}
