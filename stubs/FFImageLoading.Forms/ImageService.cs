// Stand-in for FFImageLoading's ITransformation, ImageService, Configuration and the Android
// CachedImageRenderer.Init: the image service keeps preloaded downloads in memory.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;

namespace FFImageLoading.Work
{
    /// <summary>A change applied to an image when it is drawn; Key names it in the cache.</summary>
    public interface ITransformation
    {
        string Key { get; }
    }

    /// <summary>One image to load, made by ImageService.LoadUrl.</summary>
    public class TaskParameter
    {
        internal string Url;

        internal TimeSpan CacheDuration;

        /// <summary>Downloads the image into the memory cache, unless it is there already.</summary>
        public async Task PreloadAsync()
        {
            if (!ImageService.Instance.Cache.ContainsKey(Url))
            {
                ImageService.Instance.Cache[Url] = await ImageService.Http.GetByteArrayAsync(Url).ConfigureAwait(false);
            }
        }
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool TransformPlaceholders { get; set; } = true;

        public bool TryToReadDiskCacheDurationFromHttpHeaders { get; set; } = true;

        public int HttpHeadersTimeout { get; set; } = 15;

        public int HttpReadTimeout { get; set; } = 30;
    }
}

namespace FFImageLoading
{
    using FFImageLoading.Config;
    using FFImageLoading.Work;

    public class ImageService
    {
        internal static readonly HttpClient Http = new HttpClient();

        internal readonly ConcurrentDictionary<string, byte[]> Cache = new ConcurrentDictionary<string, byte[]>();

        public static ImageService Instance { get; } = new ImageService();

        public Configuration Config { get; private set; } = new Configuration();

        public void Initialize(Configuration configuration)
        {
            Config = configuration;
            Http.Timeout = TimeSpan.FromSeconds(configuration.HttpHeadersTimeout + configuration.HttpReadTimeout);
        }

        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null) =>
            new TaskParameter { Url = url, CacheDuration = cacheDuration ?? TimeSpan.FromDays(30) };

        public void InvalidateMemoryCache() => Cache.Clear();
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            IsInitialized = true;
        }
    }
}
