// Stand-in for Xam.Plugin.WebView's navigation decision (Delegates) and content kinds
// (Enumerations).
namespace Xam.Plugin.WebView.Abstractions.Delegates
{
    /// <summary>
    /// A navigation about to start: the handler may cancel it or hand the address to the device.
    /// </summary>
    public class DecisionHandlerDelegate
    {
        public string Uri { get; set; }

        public bool Cancel { get; set; }

        public bool OffloadOntoDevice { get; set; }
    }
}

namespace Xam.Plugin.WebView.Abstractions.Enumerations
{
    /// <summary>
    /// What FormsWebView.Source holds: an address, a local file's HTML, an HTML string, or an HTML
    /// string with resources relative to BaseUrl.
    /// </summary>
    public enum WebViewContentType
    {
        Internet,
        LocalFile,
        StringData,
        HtmlWithExternalResources
    }
}

namespace Xam.Plugin.WebView
{
    /// <summary>
    /// The plugin's root namespace, which the app imports.
    /// </summary>
    internal static class PluginNamespace
    {
    }
}
