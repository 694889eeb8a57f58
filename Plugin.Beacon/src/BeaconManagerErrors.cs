/*
 * Codes carried by BeaconManagerErrorEventArgs.
 */
namespace Plugin.Beacon
{
    public enum BeaconManagerErrors
    {
        NoBeaconsRangedInRegion = 0,
        NoBeaoconsMonitored = 1,
        RangingError = 2,
        /// <summary>
        /// Has the same value 2 as RangingError, so the two cannot be told apart.
        /// </summary>
        MonitoredRegionCount = RangingError,
        DidEnterRegion = 4
    }
}
