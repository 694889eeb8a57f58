/*
 * Event payload that names the region whose status changed, with IsEntering giving the direction
 * of the change; both are fixed at construction.
 */
using System;


namespace Plugin.Beacon
{
    public class BeaconRegionStatusChangedEventArgs : EventArgs
    {
        public bool IsEntering { get; }
        public BeaconRegion Region { get; }


        public BeaconRegionStatusChangedEventArgs(BeaconRegion region, bool entering)
        {
            Region = region;
            IsEntering = entering;
        }
    }
}
