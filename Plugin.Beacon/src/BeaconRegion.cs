/*
 * Names a filter over beacons: a UUID plus an optional major and minor. Includes checks a single
 * beacon against the filter. Equals and GetHashCode let regions serve as keys: UUID is compared
 * ignoring case and Identifier exactly.
 */
using System;


namespace Plugin.Beacon
{
    public class BeaconRegion
    {
        public string Identifier { get; }
        public string Uuid { get; }
        public ushort? Major { get; }
        public ushort? Minor { get; }


        public BeaconRegion(string identifier, string uuid = "", ushort? major = null, ushort? minor = null)
        {
            Identifier = identifier;
            Uuid = uuid;
            Major = major;
            Minor = minor;
        }


        public override string ToString() =>
                $"[UUID: {Uuid} - Identifier: {Identifier} - Major: {Major.GetValueOrDefault()} - Minor: {Minor.GetValueOrDefault()}]";


        /// <summary>
        /// A null or zero Major or Minor acts as a wildcard. For example, a region with Major 0
        /// accepts a beacon with major 5, while one with Major 3 rejects it.
        /// </summary>
        public bool Includes(IBeacon beacon)
        {
            if (!Uuid.Equals(beacon.Uuid, StringComparison.OrdinalIgnoreCase))
                return false;

            if (Major != null && Major != 0 && Major != beacon.Major)
                return false;

            if (Minor != null && Minor != 0 && Minor != beacon.Minor)
                return false;

            return true;
        }


        public override bool Equals(object obj)
        {
            var region = obj as BeaconRegion;
            if (region == null)
                return false;

            // BeaconRegion defines no == operator, so this is a reference check.
            if (this == region)
                return true;

            if (!Identifier.Equals(region.Identifier))
                return false;

            if (!Uuid.Equals(region.Uuid, StringComparison.OrdinalIgnoreCase))
                return false;

            // Null equals only null here, so Major null and Major 0 make regions unequal even
            // though Includes treats both as wildcards.
            if ((int?) Major != (int?) region.Major)
                return false;

            if ((int?) Minor != (int?) region.Minor)
                return false;

            return true;
        }


        public override int GetHashCode()
        {
            // Hashes the UUID ignoring case to match Equals; a null Major or Minor adds nothing.
            var hash = StringComparer.OrdinalIgnoreCase.GetHashCode(Uuid) + Identifier.GetHashCode();
            if (Major != null)
                hash += Major.Value.GetHashCode();

            if (Minor != null)
                hash += Minor.Value.GetHashCode();

            return hash;
        }
    }
}
