using System;

namespace Forum.Positioning
{
    /// <summary>
    /// A beacon (graph node). Two beacons are equal when their identifiers (Uuid, Major, Minor)
    /// are equal, so a beacon can be used as a dictionary and graph key.
    /// </summary>
    public class Beacon : IEquatable<Beacon>
    {
        public Guid Uuid { get; set; }

        public int Major { get; set; }

        public int Minor { get; set; }

        /// <summary>
        /// RSSI (dBm) the beacon is received with at 1 m; null when unknown.
        /// </summary>
        public int? CalibratedReceivedPower { get; set; }

        public double? Radius { get; set; }

        public bool Equals(Beacon other)
        {
            return other != null && Uuid == other.Uuid && Major == other.Major && Minor == other.Minor;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Beacon);
        }

        public override int GetHashCode()
        {
            return (Uuid.GetHashCode() * 397 ^ Major) * 397 ^ Minor;
        }

        public override string ToString()
        {
            return Uuid + ":" + Major + ":" + Minor;
        }
    }
}
