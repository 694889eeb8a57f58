using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.Beacon
{
    /// <summary>
    /// Keeps the monitored and ranged regions and raises the manager's events; a platform
    /// implementation starts and stops the native monitoring and ranging.
    /// </summary>
    public abstract class AbstractBeaconManagerImpl : IBeaconManager
    {
        readonly List<BeaconRegion> monitoringRegions = new List<BeaconRegion>();
        readonly List<BeaconRegion> rangingRegions = new List<BeaconRegion>();

        /// <summary>
        /// Set by the platform once its beacon service is connected.
        /// </summary>
        protected bool isConnected;

        /// <summary>
        /// True while any region is ranged, so the platform keeps the ranged batches for
        /// FetchRangedBeacons.
        /// </summary>
        protected bool collectData;

        public event EventHandler<BeaconRegionStatusChangedEventArgs> RegionStatusChanged;
        public event EventHandler<BeaconManagerErrorEventArgs> Error;
        public event EventHandler<IEnumerable<IBeacon>> Ranged;

        public IReadOnlyList<BeaconRegion> MonitoringRegions => monitoringRegions.ToList();

        public IReadOnlyList<BeaconRegion> RangingRegions => rangingRegions.ToList();

        public abstract Task<BeaconInitStatus> Initialize(bool backgroundMonitoring = true);
        public abstract Task<IEnumerable<IBeacon>> FetchRangedBeacons();
        public abstract void SetForegroundScanPeriod(long scanPeriod, long waitTime);
        public abstract void SetBackgroundScanPeriod(long scanPeriod, long waitTime);
        public abstract bool IsBluetoothLeAvailable();
        public abstract void SetBackgroundModeOn(bool TurnOn);

        protected abstract void StartMonitoringNative(BeaconRegion region);
        protected abstract void StopMonitoringNative(BeaconRegion region);
        protected abstract void StartRangingNative(BeaconRegion region);
        protected abstract void StopRangingNative(BeaconRegion region);

        public void StartMonitoring(BeaconRegion region)
        {
            if (monitoringRegions.Contains(region))
                return;
            monitoringRegions.Add(region);
            StartMonitoringNative(region);
        }

        public void StopMonitoring(BeaconRegion region)
        {
            if (monitoringRegions.Remove(region))
                StopMonitoringNative(region);
        }

        public void StopAllMonitoring()
        {
            foreach (var region in MonitoringRegions)
                StopMonitoring(region);
        }

        public void StartRanging(BeaconRegion region)
        {
            if (rangingRegions.Contains(region))
                return;
            rangingRegions.Add(region);
            StartRangingNative(region);
            UpdateRangingList();
        }

        public void StopRanging(BeaconRegion region)
        {
            if (!rangingRegions.Remove(region))
                return;
            StopRangingNative(region);
            UpdateRangingList();
        }

        public void StopAllRanging()
        {
            foreach (var region in RangingRegions)
                StopRanging(region);
        }

        protected virtual void UpdateRangingList()
        {
            collectData = rangingRegions.Count > 0;
        }

        /// <summary>
        /// Ranges the region for waitTime (3 s when not given) and returns the latest reading of
        /// each beacon of the region seen meanwhile; ranging stops after unless it was already on.
        /// </summary>
        public async Task<IEnumerable<IBeacon>> FetchNearbyBeacons(BeaconRegion region, bool IsBackground = false, TimeSpan? waitTime = null)
        {
            var nearby = new Dictionary<string, IBeacon>();
            EventHandler<IEnumerable<IBeacon>> collect = (s, beacons) =>
            {
                lock (nearby)
                {
                    foreach (var beacon in beacons.Where(region.Includes))
                        nearby[$"{beacon.Uuid.ToLowerInvariant()}/{beacon.Major}/{beacon.Minor}"] = beacon;
                }
            };
            var wasRanging = rangingRegions.Contains(region);
            Ranged += collect;
            StartRanging(region);
            await Task.Delay(waitTime ?? TimeSpan.FromSeconds(3));
            Ranged -= collect;
            if (!wasRanging)
                StopRanging(region);
            lock (nearby)
            {
                return nearby.Values.ToList();
            }
        }

        /// <summary>
        /// A platform that keeps ranged batches clears them here.
        /// </summary>
        public virtual void ClearRangedBeacons()
        {
        }

        protected void OnRanged(IEnumerable<IBeacon> beacons)
        {
            Ranged?.Invoke(this, beacons);
        }

        protected void OnRegionStatusChanged(BeaconRegion region, bool entering)
        {
            RegionStatusChanged?.Invoke(this, new BeaconRegionStatusChangedEventArgs(region, entering));
        }

        protected void OnError(BeaconManagerErrors error)
        {
            Error?.Invoke(this, new BeaconManagerErrorEventArgs(error));
        }
    }
}
