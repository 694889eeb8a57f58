// Stand-in for Xam.Plugin.WebView.Droid: FormsWebViewRenderer's start-up, and the interfaces the
// hosting activity implements so the web view can ask it for a file chooser and for geolocation.
using Android.Content;
using Android.Webkit;

namespace Xam.Plugin.WebView.Droid
{
    public static class FormsWebViewRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static void Initialize()
        {
            IsInitialized = true;
        }
    }

    public interface IFileChooserCallback
    {
        IValueCallback Callback { set; }

        void SendIntent(Intent fileChooserIntent);
    }

    public interface IGeoLocationCallback
    {
        string GeolocationOrigin { set; }

        GeolocationPermissions.ICallback GeolocationCallback { set; }
    }
}
