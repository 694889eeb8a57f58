// Stand-in for Android.Views: the activity's window, its decor view with the system-UI flags, and
// the window manager's display (a 1080x1920 portrait screen at density 3).
using System;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Window and view settings are only stored, and nothing is drawn.
    /// </summary>
    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1,
        HideNavigation = 2
    }

    [Flags]
    public enum SystemUiFlags
    {
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        Immersive = 0x800,
        ImmersiveSticky = 0x1000
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; set; }
    }

    public class View : Java.Lang.Object
    {
        StatusBarVisibility systemUiVisibility;
        IOnSystemUiVisibilityChangeListener listener;

        public StatusBarVisibility SystemUiVisibility
        {
            get => systemUiVisibility;
            set
            {
                var changed = value != systemUiVisibility;
                systemUiVisibility = value;
                if (changed)
                    listener?.OnSystemUiVisibilityChange(value);
            }
        }

        public void SetOnSystemUiVisibilityChangeListener(IOnSystemUiVisibilityChangeListener l) => listener = l;

        public interface IOnSystemUiVisibilityChangeListener : IJavaObject
        {
            void OnSystemUiVisibilityChange([GeneratedEnum] StatusBarVisibility visibility);
        }
    }

    public class Window : Java.Lang.Object
    {
        WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();

        public View DecorView { get; } = new View();

        /// <summary>A copy: changes apply once assigned back.</summary>
        public WindowManagerLayoutParams Attributes
        {
            // A fresh copy is returned on each get, whereas Android returns the window's own
            // params object.
            get => new WindowManagerLayoutParams { Flags = attributes.Flags };
            set => attributes = new WindowManagerLayoutParams { Flags = value.Flags };
        }

        public Graphics.Color NavigationBarColor { get; private set; }

        public Graphics.Color StatusBarColor { get; private set; }

        public void SetNavigationBarColor(Graphics.Color color) => NavigationBarColor = color;

        public void SetStatusBarColor(Graphics.Color color) => StatusBarColor = color;
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3
    }

    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation { get; set; }

        internal static DisplayMetrics Metrics() => new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3f };

        public void GetRealMetrics(DisplayMetrics outMetrics)
        {
            var m = Metrics();
            outMetrics.WidthPixels = m.WidthPixels;
            outMetrics.HeightPixels = m.HeightPixels;
            outMetrics.Density = m.Density;
        }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            ToArgb = argb;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            ToArgb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public int ToArgb { get; }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }

    /// <summary>Logcat: the host's standard error.</summary>
    public static class Log
    {
        static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            // Always 0, where Android returns the number of bytes written.
            return 0;
        }

        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        /// <summary>
        /// Arguments are appended after the format, comma-separated, where Android formats them
        /// into it; e.g. ("n={0}", 5) prints "n={0} 5".
        /// </summary>
        public static int Debug(string tag, string format, params object[] args) => Write("D", tag, args.Length == 0 ? format : format + " " + string.Join(", ", args));

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Warn(string tag, string msg) => Write("W", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }
}
