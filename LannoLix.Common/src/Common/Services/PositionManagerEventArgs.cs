using System;
using System.Collections.Generic;
using LannoLix.Models;

namespace LannoLix.Common.Services
{
    /// <summary>
    /// The distances to the displays measured at one time, with the user's position when known.
    /// </summary>
    public class DisplayDistancesChangedEventArgs : EventArgs
    {
        public DateTime Time { get; set; }
        public IEnumerable<DisplayDistance> Distances { get; set; }
        public double? PositionX { get; set; }
        public double? PositionY { get; set; }
    }

    /// <summary>
    /// The display that is now nearest to the user.
    /// </summary>
    public class NearestDisplayChangedEventArgs : EventArgs
    {
        public GuideDisplay NearestDisplay { get; set; }
    }

    public class PositionManagerStatusChangedEventArgs : EventArgs
    {
        public PositionManagerStatusType StatusType { get; set; }
        public string StatusLogMessage { get; set; }
    }

    /// <summary>
    /// The minors of the beacons now in range; empty when none is.
    /// </summary>
    public class NearbyBeaconRangeChangedEventArgs : EventArgs
    {
        public NearbyBeaconRangeChangedEventArgs() : this(new List<ushort>())
        {
        }

        public NearbyBeaconRangeChangedEventArgs(List<ushort> nearbyBeaconMinors)
        {
            NearbyBeaconMinors = nearbyBeaconMinors;
        }

        public List<ushort> NearbyBeaconMinors { get; }
    }

    public class UserPositionChangedEventArgs : EventArgs
    {
    }
}
