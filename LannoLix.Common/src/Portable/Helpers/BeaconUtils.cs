/*
 * Converts guide beacons into positioning beacons and turns ranged IBeacon readings into
 * BeaconPingItem records, which the other methods work on. UpdateBeaconList keeps an observable
 * list of those records current. CompareActiveBeacon keeps the active beacon while its latest
 * reading stays within the accuracy and proximity limits. Otherwise it falls back to
 * CompareNearestValidBeacon, which picks the closest valid result. GetBeaconLink builds a query
 * URL describing one beacon.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Forum.Models.Guide;
using Plugin.Beacon;
using Forum.Positioning;
using LannoLix.Portable.Models;

namespace LannoLix.Portable.Helpers
{
    public static class BeaconUtils
    {
        /// <summary>
        /// A null input gives null; a non-null Uuid string must be in a Guid format, or the Guid
        /// constructor throws.
        /// </summary>
        public static Forum.Positioning.Beacon ToPositioningBeacon(this Forum.Models.Guide.Beacon beacon)
        {
            if (beacon == null)
                return null;

            return new Forum.Positioning.Beacon
            {
                Uuid = new Guid(beacon.Uuid),
                Major = beacon.Major,
                Minor = beacon.Minor,
                CalibratedReceivedPower = beacon.CalibratedPower,
                Radius = beacon.Radius
            };
        }

        /// <summary>
        /// The UUID is compared with ordinal ignore-case and the major and minor numbers must match
        /// exactly; ranged and configured.Uuid are dereferenced, so neither may be null.
        /// </summary>
        public static bool IdEquals(this IBeacon ranged, Forum.Models.Guide.Beacon configured)
        {
            if (configured == null)
                return false;

            return configured.Uuid.Equals(ranged.Uuid, StringComparison.OrdinalIgnoreCase)
                && configured.Major == ranged.Major
                && configured.Minor == ranged.Minor;
        }

        public static BeaconPingItem ParseBeacon(IBeacon beacon)
        {
            // Unknown proximity is stored as index 4, the value that CompareActiveBeacon treats as
            // having no proximity; other proximities keep their enum value.
            var newBeacon = new BeaconPingItem
            {
                Uuid = beacon.Uuid,
                Major = beacon.Major,
                Minor = beacon.Minor,
                Accuracy = beacon.Accuracy,
                MacAddress = beacon.MacAddress,
                DateCreated = DateTime.UtcNow,
                ProximityIndex = (beacon.Proximity == Proximity.Unknown) ? 4 : (int)beacon.Proximity,
                Type = BeaconPingType.RangedForeground
            };
            // Title is set after the initializer so that ToString sees the fully filled item.
            newBeacon.Title = newBeacon.ToString();

            return newBeacon;
        }

        /// <summary>
        /// Returns false and removes the item when the beacon is out of proximity, and true when an
        /// item was added or replaced. Remove and IndexOf match through BeaconPingItem's own
        /// equality, because newBeacon is always a new object.
        /// </summary>
        public static bool UpdateBeaconList(IBeacon beacon, ObservableCollection<BeaconPingItem> beaconPingItems)
        {
            var newBeacon = ParseBeacon(beacon);

            // If new beacon is unknown, it is out of proximity. Remove it from list
            if (beacon.Proximity == Proximity.Unknown)
            {
                // Remove returns false and changes nothing when no equal item is in the list.
                beaconPingItems.Remove(newBeacon);
                return false;
            }

            var index = beaconPingItems.IndexOf(newBeacon);

            if (index < 0)
            {
                beaconPingItems.Add(newBeacon);
            }
            else
            {
                // Assigning by index keeps the item's position in the list instead of moving it to
                // the end.
                beaconPingItems[index] = newBeacon;
            }
            return true;
        }

        /// <summary>
        /// Either side being null gives false; here the UUID is compared with current-culture
        /// ignore-case, unlike the ordinal comparison in IdEquals.
        /// </summary>
        public static bool IsBeaconsIdEqual(IBeacon beacon1, IBeacon beacon2)
        {
            if (!(beacon1 != null && beacon2 != null && beacon1.Minor == beacon2.Minor && beacon1.Major == beacon2.Major && beacon1.Uuid.Equals(beacon2.Uuid, StringComparison.CurrentCultureIgnoreCase)))
                return false;
            return true;
        }

        /// <summary>
        /// This method mutates the triggeredBeacon object passed in by copying fresh readings into
        /// it. For example, with triggerInRange 2.0, if the active beacon's new accuracy is 3.5, it
        /// is dropped. The search then restarts from null, which returns the best valid result in
        /// the whole list. A null beacons list returns the input unchanged.
        /// </summary>
        public static BeaconPingItem CompareActiveBeacon(BeaconPingItem triggeredBeacon, List<BeaconPingItem> beacons, double triggerInRange, ProximityType minProximity)
        {
            if (beacons == null)
                return triggeredBeacon;

            var currentTriggeredBeacon = triggeredBeacon;

            var isInSameBeaconArea = false;
            foreach (var beacon in beacons)
            {
                // With BeaconPingItem arguments this resolves to the private overload, which
                // matches on major and minor only.
                if (IsBeaconsIdEqual(beacon, triggeredBeacon))
                {
                    triggeredBeacon.Proximity = beacon.Proximity;
                    triggeredBeacon.ProximityIndex = beacon.ProximityIndex;
                    triggeredBeacon.Accuracy = beacon.Accuracy;
                    triggeredBeacon.Rssi = beacon.Rssi;
                    triggeredBeacon.MeasuredPower = beacon.MeasuredPower;
                    isInSameBeaconArea = true;

                    // If the ranging result of active beacon result is out of required range or proximity, 
                    // remove the active beacon and process other returned ranging results.
                    if (beacon.Accuracy > triggerInRange || beacon.ProximityIndex > (int)minProximity)
                    {
                        triggeredBeacon = null;
                        // Restarting with null can never match a result, so this pass only reduces
                        // the list through CompareNearestValidBeacon and then returns without
                        // recursing again.
                        triggeredBeacon = CompareActiveBeacon(triggeredBeacon, beacons, triggerInRange, minProximity);
                        break;
                    }
                }
                // Every result is offered here, including the matched active one, so a closer
                // valid beacon can replace the active one.
                triggeredBeacon = CompareNearestValidBeacon(triggeredBeacon, beacon, triggerInRange, minProximity);
            }
            // This applies when the active beacon was absent from these results, yet the search
            // still ended on a beacon with the same major and minor, a known proximity and
            // non-null UUIDs. In that case the search restarts from an empty item.
            if (!isInSameBeaconArea && IsBeaconsIdEqual(currentTriggeredBeacon, triggeredBeacon) && currentTriggeredBeacon.ProximityIndex != 4 && triggeredBeacon.ProximityIndex != 4 && currentTriggeredBeacon.Uuid != null && triggeredBeacon.Uuid != null)
            {
                triggeredBeacon = new BeaconPingItem();
                return CompareActiveBeacon(triggeredBeacon, beacons, triggerInRange, minProximity);
            }
            return triggeredBeacon;
        }

        /// <summary>
        /// A candidate counts only if its Uuid is non-null, its Accuracy is strictly below
        /// triggerInRange and its ProximityIndex is at most minProximity. Lower accuracy wins
        /// first, and otherwise a lower proximity index wins. For example, an active beacon at 1.2
        /// m with index 2 is replaced by a candidate at 1.5 m with index 1. When the candidate is
        /// not valid, activeBeacon is returned as given, even if it is null.
        /// </summary>
        public static BeaconPingItem CompareNearestValidBeacon(BeaconPingItem activeBeacon, BeaconPingItem newBeacon, double triggerInRange, ProximityType minProximity)
        {
            if (newBeacon != null && newBeacon.Uuid != null)
            {
                if (newBeacon.Accuracy < triggerInRange && !(newBeacon.ProximityIndex > (int)minProximity))
                {
                    if (activeBeacon == null)
                    {
                        activeBeacon = newBeacon;
                    }
                    if (newBeacon.Accuracy < activeBeacon.Accuracy && !(newBeacon.Accuracy == activeBeacon.Accuracy))
                    {
                        activeBeacon = newBeacon;
                    }
                    else if (newBeacon.ProximityIndex < activeBeacon.ProximityIndex)
                    {
                        activeBeacon = newBeacon;
                    }
                }
            }
            return activeBeacon;
        }

        /// <summary>
        /// Unlike the public IBeacon overload, the UUID is not compared.
        /// </summary>
        private static bool IsBeaconsIdEqual(BeaconPingItem beacon1, BeaconPingItem beacon2)
        {
            if (beacon1 == null || beacon2 == null)
                return false;
            if (!(beacon1 != null && beacon2 != null && beacon1.Minor == beacon2.Minor && beacon1.Major == beacon2.Major))
                return false;
            return true;
        }

        /// <summary>
        /// Without a Uuid, the link carries only the login code and uuid=0; beacon itself must not
        /// be null.
        /// </summary>
        public static string GetBeaconLink(BeaconPingItem beacon, string BaseUrl, string Credentials)
        {
            var beaconLink = "loginCode=" + Credentials + "&uuid=0";
            if (beacon.Uuid != null)
            {
                // Format:
                // loginCode = < user login code > & uuid = < uuid > -< major > -< minor > & address = < mac address > & distance = < distance in meters from the beacon > & major =< major > & minor = < minor >
                beaconLink = "loginCode=" + Credentials + "&uuid=" + beacon.Uuid
                            + "-" + beacon.Major.ToString()
                            + "-" + beacon.Minor.ToString()
                            + "&address=" + beacon.MacAddress
                            + "&distance=" + beacon.Accuracy.ToString(CultureInfo.InvariantCulture)
                            + "&major=" + beacon.Major.ToString()
                            + "&minor=" + beacon.Minor.ToString();
            }

            return (BaseUrl + "?" + beaconLink);
        }
    }
}
