// Stand-in for Android.Content.Res.Resources: ids from the app's Resource class (Resource.designer.cs)
// and values from its Resources/values/*.xml, embedded in the app's assembly under those names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// Unlike Android's compiled resource table, ids are matched by reflection over the Resource
    /// class on each lookup, and values are raw XML text read once into a cache.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        readonly Assembly assembly;
        Dictionary<string, string> values;

        public Resources(Assembly assembly)
        {
            this.assembly = assembly;
        }

        /// <summary>
        /// With no assembly, every lookup throws NotFoundException and GetIdentifier gives 0,
        /// whereas Android's system resources hold the framework's own values.
        /// </summary>
        public static Resources System { get; } = new Resources(null);

        public DisplayMetrics DisplayMetrics => Views.Display.Metrics();

        /// <summary>The orientation follows the stand-in display's size.</summary>
        public Configuration Configuration => new Configuration
        {
            Orientation = DisplayMetrics.WidthPixels > DisplayMetrics.HeightPixels ? Orientation.Landscape : Orientation.Portrait
        };

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        Type ResourceClass(string kind)
        {
            var resource = assembly?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            return resource?.GetNestedType(kind);
        }

        /// <summary>The name of a resource id, e.g. "AppTheme_Common" for a Resource.Style id.</summary>
        public string GetResourceEntryName(int resid)
        {
            var resource = assembly?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            var field = resource?.GetNestedTypes().SelectMany(t => t.GetFields()).FirstOrDefault(f => Equals(f.GetValue(null), resid));
            if (field == null)
                throw new NotFoundException("Resource ID #0x" + resid.ToString("x"));
            return field.Name;
        }

        string Value(string kind, string xmlKind, int id)
        {
            var field = ResourceClass(kind)?.GetFields().FirstOrDefault(f => Equals(f.GetValue(null), id));
            if (field == null)
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            if (values == null)
            {
                values = new Dictionary<string, string>();
                foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith("Resources/values/") && n.EndsWith(".xml")))
                {
                    using (var stream = assembly.GetManifestResourceStream(name))
                    {
                        // Text is used as it stands, without the escape handling and whitespace
                        // collapsing Android's resource compiler applies to values.
                        foreach (var e in XDocument.Load(stream).Root.Elements())
                            values[e.Name.LocalName + "/" + (string)e.Attribute("name")] = e.Value;
                    }
                }
            }
            if (!values.TryGetValue(xmlKind + "/" + field.Name, out var value))
                throw new NotFoundException(xmlKind + "/" + field.Name);
            return value;
        }

        public string GetString(int id) => Value("String", "string", id);

        public bool GetBoolean(int id) => bool.Parse(Value("Boolean", "bool", id).Trim());

        /// <summary>The id named in the app's Resource class, or 0 when it has none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored; Android looks the name up in that package.
            var kind = defType == "bool" ? "Boolean" : char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            var field = ResourceClass(kind)?.GetField(name.Replace('.', '_'));
            return field == null ? 0 : (int)field.GetValue(null);
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; }
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
        Square = 3
    }
}
