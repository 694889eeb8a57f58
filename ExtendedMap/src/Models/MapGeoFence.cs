using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ExtendedMap.Models
{
    /// <summary>
    /// A circular zone on the map (radius in metres), drawn green unless other colours are set,
    /// optionally with a marker on its centre.
    /// </summary>
    public class MapGeoFence
    {
        public MapGeoFence(Position center, double radius) : this(center, radius, 0)
        {
        }

        public MapGeoFence(Position center, double radius, int id)
        {
            Center = center;
            Radius = radius;
            Id = id;
        }

        public int Id { get; set; }
        public Position Center { get; set; }
        public double Radius { get; set; }
        public Color FillColor { get; set; } = Color.Green.MultiplyAlpha(0.2d);
        public Color StrokeColor { get; set; } = Color.Green.MultiplyAlpha(0.4d);
        public float StrokeWidth { get; set; } = 2f;
        public MapMarker Marker { get; private set; }

        public MapGeoFence SetGeofenceMarker(MapMarker marker)
        {
            Marker = marker;
            return this;
        }
    }
}
