/*
 * Base type for one beacon sighting: the UUID, major and minor identify the beacon, and the other
 * values record the last reading of it. Equals and GetHashCode use only that identity triple, so
 * two readings of the same beacon at different times compare equal.
 */
using System;


namespace Plugin.Beacon
{
    public abstract class AbstractBeacon : IBeacon
    {
        /// <summary>
        /// Only settable member; neither constructor assigns it, so it stays null until a caller
        /// fills it in.
        /// </summary>
        public long? BatteryMillivolts { get; set; }

        /// <summary>
        /// Identity-only constructor; LastPing, Rssi, MeasuredPower, Accuracy and the strings keep
        /// their defaults (DateTime.MinValue, 0, 0.0, null).
        /// </summary>
        protected AbstractBeacon(string uuid, Proximity proximity, ushort major, ushort minor)
        {
            Uuid = uuid;
            Proximity = proximity;
            Major = major;
            Minor = minor;
        }
        protected AbstractBeacon(DateTime ping, string uuid, Proximity proximity, ushort major, ushort minor, int rssi, int mp, double accuracy, string macAddress, string description)
        {
            LastPing = ping;
            Uuid = uuid;
            Proximity = proximity;
            Major = major;
            Minor = minor;
            Rssi = rssi;
            MeasuredPower = mp;
            Accuracy = accuracy;
            MacAddress = macAddress;
            Description = description;
        }


        public ushort Major { get; }
        public ushort Minor { get; }
        public Proximity Proximity { get; }
        public string Uuid { get; }

        public DateTime LastPing { get; }
        public int Rssi { get; }
        public int MeasuredPower { get; }
        public double Accuracy { get; }

        public string MacAddress { get; }
        public string Description { get; }

        /// <summary>
        /// Accepts any IBeacon, not only AbstractBeacon subclasses, and compares Uuid
        /// case-sensitively with ==, unlike BeaconRegion, which ignores case.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as IBeacon;
            if(item == null)
                return false;

            if(ReferenceEquals(this, obj))
                return true;

            var equals = Uuid == item.Uuid && Major == item.Major && Minor == item.Minor;
            return equals;
        }


        public override int GetHashCode()
        {
            // Sums the hashes of the same three fields Equals checks, so equal beacons always hash
            // alike.
            return Uuid.GetHashCode() + Major.GetHashCode() + Minor.GetHashCode();
        }


        public override string ToString()
        {
            return $"[UUID: {Uuid} - Major: {Major} - Minor: {Minor}]";
        }
    }
}
