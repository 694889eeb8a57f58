// Stand-in for Xam.Plugin.WebView.Abstractions.FormsWebView: a web view control. No page is
// rendered and no script runs on the headless host: the view keeps its source, base URL and
// content kind, records the JavaScript the app injects and the addresses handed to the device,
// keeps the app's local callbacks, and raises the navigation events as a load goes. The host
// (launcher or test) plays the page through the public methods: following a link, calling a
// local callback, entering or leaving full screen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xam.Plugin.WebView.Abstractions.Enumerations;
using Xamarin.Forms;

namespace Xam.Plugin.WebView.Abstractions
{
    public class FormsWebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(FormsWebView),
            propertyChanged: (b, o, n) => ((FormsWebView)b).Load((string)n, true));

        public static readonly BindableProperty ContentTypeProperty = BindableProperty.Create(nameof(ContentType), typeof(WebViewContentType), typeof(FormsWebView), WebViewContentType.Internet);

        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(FormsWebView));

        public static readonly BindableProperty NavigatingProperty = BindableProperty.Create(nameof(Navigating), typeof(bool), typeof(FormsWebView), false);

        public static readonly BindableProperty CanGoBackProperty = BindableProperty.Create(nameof(CanGoBack), typeof(bool), typeof(FormsWebView), false);

        readonly Dictionary<string, Action<string>> localCallbacks = new Dictionary<string, Action<string>>();
        readonly Stack<string> history = new Stack<string>();
        readonly List<string> injectedJavascript = new List<string>();
        readonly List<string> offloadedUris = new List<string>();

        public event EventHandler<DecisionHandlerDelegate> OnNavigationStarted;

        public event EventHandler<string> OnNavigationCompleted;

        public event EventHandler OnContentLoaded;

        public event EventHandler<int> OnNavigationError;

        public event EventHandler<bool> OnFullscreen;

        /// <summary>
        /// An address or HTML, as ContentType says. Setting it loads it.
        /// </summary>
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public WebViewContentType ContentType
        {
            get { return (WebViewContentType)GetValue(ContentTypeProperty); }
            set { SetValue(ContentTypeProperty, value); }
        }

        public string BaseUrl
        {
            get { return (string)GetValue(BaseUrlProperty); }
            set { SetValue(BaseUrlProperty, value); }
        }

        public bool Navigating
        {
            get { return (bool)GetValue(NavigatingProperty); }
            private set { SetValue(NavigatingProperty, value); }
        }

        public bool CanGoBack
        {
            get { return (bool)GetValue(CanGoBackProperty); }
            private set { SetValue(CanGoBackProperty, value); }
        }

        public bool DisableZoom { get; set; }

        public bool DisableIosAdjustmentBehavior { get; set; }

        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;

        public bool CheckiOSSensorPermission { get; set; }

        /// <summary>
        /// The address shown: the source for Internet content, else the base URL.
        /// </summary>
        public string CurrentUrl { get; private set; }

        public IReadOnlyList<string> InjectedJavascript => injectedJavascript;

        /// <summary>
        /// Addresses the view left to the device (its browser) instead of loading them.
        /// </summary>
        public IReadOnlyList<string> OffloadedUris => offloadedUris;

        public IEnumerable<string> LocalCallbackNames => localCallbacks.Keys;

        /// <summary>
        /// Lets the page call the app under the name.
        /// </summary>
        public void AddLocalCallback(string functionName, Action<string> action)
        {
            localCallbacks[functionName] = action;
        }

        /// <summary>
        /// Runs the script in the page. The headless host has no script engine, so the script is
        /// recorded and nothing comes back.
        /// </summary>
        public Task<string> InjectJavascriptAsync(string js)
        {
            injectedJavascript.Add(js);
            return Task.FromResult<string>(null);
        }

        public void Refresh()
        {
            Load(Source, false);
        }

        public void GoBack()
        {
            if (history.Count == 0)
                return;
            var previous = history.Pop();
            CanGoBack = history.Count > 0;
            Navigate(previous, false);
        }

        /// <summary>
        /// The page calls the app's local callback under the name with the data; false when the
        /// app registered no callback under it.
        /// </summary>
        public bool CallLocalCallback(string functionName, string data)
        {
            if (!localCallbacks.TryGetValue(functionName, out var callback))
                return false;
            callback(data);
            return true;
        }

        /// <summary>
        /// The person follows a link in the page to the address.
        /// </summary>
        public void FollowLink(string uri)
        {
            Navigate(uri, true);
        }

        /// <summary>
        /// The page's player enters or leaves full screen.
        /// </summary>
        public void ReportFullscreen(bool isFullscreen)
        {
            OnFullscreen?.Invoke(this, isFullscreen);
        }

        void Load(string source, bool keepHistory)
        {
            if (string.IsNullOrEmpty(source))
                return;
            if (ContentType == WebViewContentType.Internet)
                Navigate(source, keepHistory);
            else
                Show(BaseUrl, keepHistory);
        }

        /// <summary>
        /// Asks the app whether to go to the address; unless it cancels or the address is left to
        /// the device, the view shows it. A malformed address ends in a navigation error.
        /// </summary>
        void Navigate(string uri, bool keepHistory)
        {
            Navigating = true;
            var decision = new DecisionHandlerDelegate { Uri = uri };
            OnNavigationStarted?.Invoke(this, decision);
            if (decision.Cancel || decision.OffloadOntoDevice)
            {
                if (!decision.Cancel)
                    offloadedUris.Add(uri);
                Navigating = false;
                return;
            }
            if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
            {
                Navigating = false;
                OnNavigationError?.Invoke(this, 400);
                return;
            }
            Show(uri, keepHistory);
        }

        void Show(string url, bool keepHistory)
        {
            if (keepHistory && CurrentUrl != null && CurrentUrl != url)
            {
                history.Push(CurrentUrl);
                CanGoBack = true;
            }
            CurrentUrl = url;
            Navigating = false;
            OnNavigationCompleted?.Invoke(this, url);
            OnContentLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
