// Stand-in for the Android platform services of Xamarin.Forms.Platform.Android: what Forms asks
// of the platform (main thread, timers, assemblies, sizes, HTTP, storage), answered headless.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !MainLoop.IsMainThread;

        /// <summary>
        /// The theme is always Light here, whatever the phone is set to, where Xamarin.Forms on
        /// Android follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public Ticker CreateTicker() => new LoopTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>Android's font sizes in device-independent units.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // The element type and useOldSizes are ignored, so a name gives the same size for
            // every element, and Default or any other name gives 14.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default in this stub, where the Android platform looks the name
        /// up among its own named colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();

        /// <summary>Uris the app asked the phone to open, for the launcher to show.</summary>
        public void OpenUriAction(Uri uri) => Forms.OpenedUris.Add(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => MainLoop.StartTimer(interval, callback);

        /// <summary>
        /// Quitting only sets Forms.IsQuitRequested; no activity is finished here.
        /// </summary>
        public void QuitApplication() => Forms.IsQuitRequested = true;

        /// <summary>No native views: a text element measures its text at about half its font size per letter.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            double fontSize = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? (view as Entry)?.FontSize ?? 14;
            // No native view is measured: "Hello" at font size 14 asks for 5 × 14 × 0.5 = 35 wide
            // (capped at the width constraint) by 14 × 1.5 = 21 high.
            var size = new Size(Math.Min(text.Length * fontSize * 0.5, widthConstraint), fontSize * 1.5);
            return new SizeRequest(size, size);
        }
    }

    /// <summary>Animation frames from the main loop, about 60 a second.</summary>
    class LoopTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            MainLoop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (enabled)
                {
                    SendSignals();
                }
                return enabled;
            });
        }

        protected override void DisableTimer() => enabled = false;
    }

    /// <summary>The app's private storage, kept in the device's data folder.</summary>
    class FolderStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(StandIn.DeviceState.DataFolder, "isolated", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>The screen: a 1080x1920 phone at 3 pixels per unit.</summary>
    class ScreenInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>The system text styles (Device.Styles) with Android's sizes.</summary>
    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = TextStyle(NamedSize.Title);
            dictionary[Device.Styles.SubtitleStyleKey] = TextStyle(NamedSize.Subtitle);
            dictionary[Device.Styles.BodyStyleKey] = TextStyle(NamedSize.Body);
            dictionary[Device.Styles.CaptionStyleKey] = TextStyle(NamedSize.Caption);
            dictionary[Device.Styles.ListItemTextStyleKey] = TextStyle(NamedSize.Medium);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = TextStyle(NamedSize.Small);
            return dictionary;
        }

        static Style TextStyle(NamedSize size) =>
            new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) } } };
    }
}
