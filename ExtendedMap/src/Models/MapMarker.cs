using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ExtendedMap.Models
{
    /// <summary>
    /// A marker on the map: position, icon, id, info popup texts and look. The Set and Enable
    /// methods return this instance, so calls can be chained.
    /// </summary>
    public class MapMarker
    {
        /// <summary>
        /// Without an anchor the icon's bottom centre sits on the position.
        /// </summary>
        public MapMarker(Position position, ImageSource image = null, string id = null, Point? anchor = null, bool isVisible = true)
        {
            Position = position;
            Image = image;
            ID = id;
            Anchor = anchor ?? new Point(0.5d, 1d);
            IsVisible = isVisible;
        }

        public Position Position { get; set; }
        public ImageSource Image { get; set; }
        public Point Anchor { get; set; }
        public string ID { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public bool ShowInfoPopup { get; set; }
        public bool IsInfoPopupClickable { get; set; }
        public bool IsVisible { get; set; }
        public bool IsDraggable { get; set; }
        public Color DefaultMarkerColor { get; set; } = Color.Red;
        public double Rotation { get; set; }

        public MapMarker SetInfoPopup(string title, string subtitle, bool clickable = false, bool show = true)
        {
            Title = title;
            Subtitle = subtitle;
            IsInfoPopupClickable = clickable;
            ShowInfoPopup = show;
            return this;
        }

        public MapMarker SetDefaultMarkerColor(Color color)
        {
            DefaultMarkerColor = color;
            return this;
        }

        public MapMarker SetRotation(double rotation)
        {
            Rotation = rotation;
            return this;
        }

        public MapMarker EnableDraggableMarker(bool enable = true)
        {
            IsDraggable = enable;
            return this;
        }
    }
}
