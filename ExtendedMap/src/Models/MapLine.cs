/*
 * Holds one map polyline: the positions it passes through, a colour and a stroke width. The short
 * constructor reads the static defaults at each call, so changing them affects only lines created
 * afterwards.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ExtendedMap.Models
{
    /// <summary>
    /// A polyline through the given positions.
    /// </summary>
    public class MapLine
    {
        public static string DefaultLineColorHex = "#FF2275FB";
        public static float DefaultLineWidth = 4f;

        public MapLine(Position[] coordinates) : this(coordinates, Color.FromHex(DefaultLineColorHex), DefaultLineWidth)
        {
        }

        public MapLine(Position[] coordinates, Color color, double width)
        {
            // A null array becomes an empty one, so Coordinates starts out non-null; the public
            // setter can still store null later.
            Coordinates = coordinates ?? new Position[0];
            Color = color;
            Width = (float)width;
        }

        public IEnumerable<Position> Coordinates { get; set; }
        public Color Color { get; set; }
        public float Width { get; set; }
    }
}
