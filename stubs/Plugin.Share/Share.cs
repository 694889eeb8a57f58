// Stand-in for Plugin.Share: the device's share sheet. What the app shares is kept in
// CrossShare.Shared and written to the console, where the person running the launcher sees it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Url { get; set; }
    }

    /// <summary>
    /// Where the share popover points (iOS).
    /// </summary>
    public class ShareRectangle
    {
        public ShareRectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }

        public double Y { get; }

        public double Width { get; }

        public double Height { get; }
    }

    public class ShareOptions
    {
        public string ChooserTitle { get; set; }

        public ShareRectangle PopoverAnchorRectangle { get; set; }
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message, ShareOptions options = null);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        static readonly List<ShareMessage> shared = new List<ShareMessage>();

        public static bool IsSupported => true;

        public static IShare Current { get; } = new DeviceShare();

        /// <summary>
        /// Every message shared so far.
        /// </summary>
        public static IReadOnlyList<ShareMessage> Shared => shared;

        class DeviceShare : IShare
        {
            /// <summary>
            /// A message with neither text nor URL cannot be shared.
            /// </summary>
            public Task<bool> Share(ShareMessage message, ShareOptions options = null)
            {
                if (message == null || (string.IsNullOrEmpty(message.Text) && string.IsNullOrEmpty(message.Url)))
                    return Task.FromResult(false);
                lock (shared)
                    shared.Add(message);
                Console.WriteLine($"[share] {options?.ChooserTitle ?? message.Title}: {message.Text} {message.Url}".TrimEnd());
                return Task.FromResult(true);
            }
        }
    }
}
