/*
 * Extends the custom map pin with a route and a flag marking it as the source.
 */
using TK.CustomMap;
using TK.CustomMap.Overlays;

namespace ExtendedMap.Models
{
    public class RouteMarker : TKCustomMapPin
    {
        public bool IsSource { get; set; }

        public TKRoute Route { get; set; }

        public RouteMarker() : base()
        {

        }
    }
}
