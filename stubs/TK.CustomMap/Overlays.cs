// Stand-in for TK.CustomMap.Overlays: the shapes a TKCustomMap draws (lines, circles, polygons)
// and a route, kept as plain values.
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TK.CustomMap.Overlays
{
    public class TKPolyline
    {
        public Color Color { get; set; }

        public float LineWidth { get; set; }

        public List<Position> LineCoordinates { get; set; } = new List<Position>();
    }

    public class TKCircle
    {
        public Position Center { get; set; }

        /// <summary>
        /// In metres.
        /// </summary>
        public double Radius { get; set; }

        public Color Color { get; set; }

        public Color StrokeColor { get; set; }

        public float StrokeWidth { get; set; }
    }

    public class TKPolygon
    {
    }

    public class TKRoute
    {
    }
}
