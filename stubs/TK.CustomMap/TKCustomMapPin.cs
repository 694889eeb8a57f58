// Stand-in for TK.CustomMap's pin, tile overlay options and event arguments.
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TK.CustomMap
{
    /// <summary>
    /// A pin on a TKCustomMap: where it is, how it looks and what its callout says.
    /// </summary>
    public class TKCustomMapPin
    {
        public Position Position { get; set; }

        public ImageSource Image { get; set; }

        /// <summary>
        /// The point of the image that sits on the position, in fractions of its size.
        /// </summary>
        public Point Anchor { get; set; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public string ID { get; set; }

        public bool ShowCallout { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool IsDraggable { get; set; }

        public bool IsCalloutClickable { get; set; }

        public Color DefaultPinColor { get; set; }

        public double Rotation { get; set; }
    }

    /// <summary>
    /// A tile overlay: the URL format ({0} x, {1} y, {2} zoom), tile size and zoom range.
    /// </summary>
    public class TKTileUrlOptions
    {
        public TKTileUrlOptions(string tileUrl, int tileWidth, int tileHeight, int minimumZoomLevel, int maximumZoomLevel)
        {
            TileUrl = tileUrl;
            TileWidth = tileWidth;
            TileHeight = tileHeight;
            MinimumZoomLevel = minimumZoomLevel;
            MaximumZoomLevel = maximumZoomLevel;
        }

        public string TileUrl { get; }

        public int TileWidth { get; }

        public int TileHeight { get; }

        public int MinimumZoomLevel { get; }

        public int MaximumZoomLevel { get; }
    }

    public class TKGenericEventArgs<T> : System.EventArgs
    {
        public TKGenericEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
