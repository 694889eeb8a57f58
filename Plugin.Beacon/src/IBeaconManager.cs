/*
 * Platform-neutral beacon manager contract, plus the status codes Initialize returns. Monitored
 * regions report entry and exit changes through RegionStatusChanged. Ranged regions deliver
 * batches of beacons through Ranged. Failures arrive on Error as BeaconManagerErrors codes.
 * FetchNearbyBeacons and FetchRangedBeacons return beacons as tasks instead of events.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace Plugin.Beacon
{
    public enum BeaconInitStatus
    {
        Unknown,
        PermissionDenied,
        InvalidOperatingSystem,
        LocationServicesDisabled,
        Success,
		RequireBetterLocationPermission,
        NotAuthorized,
        StatusLocationPermissionsDenied,
        StatusNoLocationAccessOrUserInteractionRequired,
        StatusBluetoothDisabled,
        StatusNoBluetooth,
        StatusPowerSaveMode,
        StatusInitialized
    }


    public interface IBeaconManager
    {
        /// <summary>
        /// backgroundMonitoring defaults to true when omitted.
        /// </summary>
        Task<BeaconInitStatus> Initialize(bool backgroundMonitoring = true);


        /// <summary>
        /// Read-only view of the regions registered through StartMonitoring.
        /// </summary>
        IReadOnlyList<BeaconRegion> MonitoringRegions { get; }
        void StartMonitoring(BeaconRegion region);
        void StopMonitoring(BeaconRegion region);
        void StopAllMonitoring();
        event EventHandler<BeaconRegionStatusChangedEventArgs> RegionStatusChanged;
        event EventHandler<BeaconManagerErrorEventArgs> Error;


        /// <summary>
        /// waitTime is optional and may be left null.
        /// </summary>
        Task<IEnumerable<IBeacon>> FetchNearbyBeacons(BeaconRegion region, bool IsBackground = false, TimeSpan? waitTime = null);


        Task<IEnumerable<IBeacon>> FetchRangedBeacons();
        void ClearRangedBeacons();
        void SetForegroundScanPeriod(long scanPeriod, long waitTime);
        void SetBackgroundScanPeriod(long scanPeriod, long waitTime);


        /// <summary>
        /// Read-only view of the regions registered through StartRanging.
        /// </summary>
        IReadOnlyList<BeaconRegion> RangingRegions { get; }
        void StartRanging(BeaconRegion region);
        void StopRanging(BeaconRegion region);
        void StopAllRanging();
        event EventHandler<IEnumerable<IBeacon>> Ranged;

        /// <summary>
        /// If you want the plugin to be able to run in the background
        /// </summary>
        void SetBackgroundModeOn(bool TurnOn);

        bool IsBluetoothLeAvailable();
    }
}
