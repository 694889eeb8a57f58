// Stand-in for Android.Content.PM: the package manager (the app's launcher activity) and the
// enums the manifest attributes and permission results use.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The MAIN/LAUNCHER intent of the activity marked MainLauncher in the app's package, or null.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            var assembly = AppPackage.Assembly;
            if (assembly == null || packageName != AppPackage.Name)
                return null;
            var main = assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<App.ActivityAttribute>()?.MainLauncher == true);
            return main == null ? null : new Intent(App.Application.Context, main).SetAction("android.intent.action.MAIN").AddCategory("android.intent.category.LAUNCHER");
        }
    }
}

namespace Android.Content
{
    using System.Xml.Linq;

    /// <summary>The app's package: the assembly of its Application class and the package name its AndroidManifest.xml gives.</summary>
    static class AppPackage
    {
        public static Assembly Assembly => App.Application.Context?.GetType().Assembly;

        public static string Name
        {
            get
            {
                var assembly = Assembly;
                if (assembly == null)
                    return null;
                using (var stream = assembly.GetManifestResourceStream("AndroidManifest.xml"))
                {
                    return stream == null ? assembly.GetName().Name.ToLowerInvariant() : (string)XDocument.Load(stream).Root.Attribute("package");
                }
            }
        }
    }
}
