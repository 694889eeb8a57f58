/*
 * Circular region record whose equality and hash depend only on Identifier, so regions sharing an
 * identifier act as one key in sets and dictionaries.
 */
using System;
using Forum.Positioning;

namespace LannoLix.Common.Models
{
    class GpsCircularRegion
    {
        public string Identifier { get; set; }
        public LatLngPosition Center { get; set; }
        public DistanceConvertion Radius { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public double Accuracy { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is GpsCircularRegion region)
                return Identifier.Equals(region.Identifier);
            // Any other object goes to the identifier's own Equals, so a string equal to
            // Identifier also counts as equal.
            return Identifier.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Identifier.GetHashCode();
        }
    }
}
