using System.Collections.Generic;

namespace Forum.Models.Guide
{
    /// <summary>
    /// A map of the venue with its displays and routes. Positions are X = longitude and Y =
    /// latitude; DefaultZoomLevel is a radius in metres, DefaultTileProvider a MapTileProvider id.
    /// </summary>
    public class DisplayMap
    {
        public int? Id { get; set; }
        public DisplayMapType Type { get; set; }
        public Resource Image { get; set; }
        public double? DefaultZoomLevel { get; set; }
        public int? DefaultTileProvider { get; set; }
        public bool ShowUserOrientation { get; set; }
        public double? AutoFollowUserDistance { get; set; }

        public IEnumerable<DisplayPosition> Displays { get; set; } = new List<DisplayPosition>();
        public IList<DisplayRoute> Routes { get; set; }
    }

    /// <summary>
    /// A line drawn on a map; Color is a hex colour.
    /// </summary>
    public class DisplayRoute
    {
        public string Name { get; set; }
        public string Color { get; set; }
        public float Width { get; set; }
        public IList<DisplayRoutePoint> Points { get; set; }
    }

    public class DisplayRoutePoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
