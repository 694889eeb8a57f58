// Stand-in for AltBeaconOrg.BoundBeacon's BeaconManager, its notifier interfaces and RegionBootstrap.
// The "radio" is BeaconsInRange, which the host fills; each scan cycle (scan period plus between-scan
// period, run on the main looper) ranges the ranged regions and tells monitor notifiers of regions
// entered and left.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace AltBeaconOrg.BoundBeacon
{
    public interface IRangeNotifier
    {
        void DidRangeBeaconsInRegion(ICollection<Beacon> beacons, Region region);
    }

    public interface IMonitorNotifier
    {
        void DidDetermineStateForRegion(int state, Region region);
        void DidEnterRegion(Region region);
        void DidExitRegion(Region region);
    }

    public interface IBeaconConsumer
    {
        Context ApplicationContext { get; }
        bool BindService(Intent intent, IServiceConnection serviceConnection, Bind flags);
        void OnBeaconServiceConnect();
        void UnbindService(IServiceConnection serviceConnection);
    }

    public interface IBootstrapNotifier : IMonitorNotifier
    {
        Context ApplicationContext { get; }
    }

    /// <summary>Host: the beacons the phone's radio hears now.</summary>
    public static class BeaconsInRange
    {
        static readonly List<Beacon> beacons = new List<Beacon>();

        /// <summary>An iBeacon comes into range (or its signal changes).</summary>
        public static void Put(string uuid, int major, int minor, int rssi)
        {
            var beacon = new Beacon(uuid, major, minor, rssi);
            lock (beacons)
            {
                beacons.RemoveAll(b => b.Id1.Equals(beacon.Id1) && b.Id2.Equals(beacon.Id2) && b.Id3.Equals(beacon.Id3));
                beacons.Add(beacon);
            }
        }

        /// <summary>Every beacon goes out of range.</summary>
        public static void Clear()
        {
            lock (beacons)
            {
                beacons.Clear();
            }
        }

        internal static List<Beacon> Snapshot()
        {
            lock (beacons)
            {
                return beacons.ToList();
            }
        }
    }

    public class BeaconManager : Java.Lang.Object
    {
        public const int Inside = 1;
        public const int Outside = 0;

        static BeaconManager instance;
        readonly Handler handler = new Handler(Looper.MainLooper);
        readonly List<IRangeNotifier> rangeNotifiers = new List<IRangeNotifier>();
        readonly List<IMonitorNotifier> monitorNotifiers = new List<IMonitorNotifier>();
        readonly List<IBeaconConsumer> consumers = new List<IBeaconConsumer>();
        readonly List<Region> rangedRegions = new List<Region>();
        readonly Dictionary<Region, bool> monitoredRegions = new Dictionary<Region, bool>();
        bool scanning;

        public static BeaconManager GetInstanceForApplication(Context context) => instance ?? (instance = new BeaconManager());

        /// <summary>
        /// Starts empty here, so nothing is heard until a parser is added; the library's list
        /// already holds the AltBeacon parser.
        /// </summary>
        public IList<BeaconParser> BeaconParsers { get; } = new List<BeaconParser>();

        public long ForegroundScanPeriod { get; set; } = 1100;

        public long ForegroundBetweenScanPeriod { get; set; }

        public long BackgroundScanPeriod { get; set; } = 10000;

        /// <summary>
        /// Defaults to 0 here, so background cycles last only BackgroundScanPeriod; the library's
        /// default between-scan period in background is five minutes.
        /// </summary>
        public long BackgroundBetweenScanPeriod { get; set; }

        public bool BackgroundMode { get; set; }

        public void AddRangeNotifier(IRangeNotifier notifier)
        {
            if (!rangeNotifiers.Contains(notifier))
                rangeNotifiers.Add(notifier);
        }

        public void AddMonitorNotifier(IMonitorNotifier notifier)
        {
            if (!monitorNotifiers.Contains(notifier))
                monitorNotifiers.Add(notifier);
        }

        /// <summary>
        /// Does nothing here, because Schedule reads the period properties again for every cycle;
        /// in the library this call hands the new periods to the running scanning service.
        /// </summary>
        public void UpdateScanPeriods()
        {
        }

        /// <summary>Whether the radio is on; a phone without Bluetooth LE would throw, the host's phone has it.</summary>
        public bool CheckAvailability() => StandIn.DeviceState.IsBluetoothOn;

        public bool IsBound(IBeaconConsumer consumer) => consumers.Contains(consumer);

        /// <summary>Connects the consumer to the scanning service, which is up at once on the host.</summary>
        public void Bind(IBeaconConsumer consumer)
        {
            if (!consumers.Contains(consumer))
                consumers.Add(consumer);
            // Called synchronously, before Bind returns and without using the consumer's
            // BindService; the library calls it later, once the service binding has connected.
            consumer.OnBeaconServiceConnect();
        }

        public void StartRangingBeaconsInRegion(Region region)
        {
            rangedRegions.Remove(region);
            rangedRegions.Add(region);
            Schedule();
        }

        public void StopRangingBeaconsInRegion(Region region) => rangedRegions.Remove(region);

        public void StartMonitoringBeaconsInRegion(Region region)
        {
            monitoredRegions[region] = false;
            Schedule();
        }

        public void StopMonitoringBeaconsInRegion(Region region) => monitoredRegions.Remove(region);

        void Schedule()
        {
            if (scanning)
                return;
            scanning = true;
            var period = BackgroundMode ? BackgroundScanPeriod + BackgroundBetweenScanPeriod : ForegroundScanPeriod + ForegroundBetweenScanPeriod;
            handler.PostDelayed(ScanCycle, Math.Max(100, period));
        }

        void ScanCycle()
        {
            scanning = false;
            if (rangedRegions.Count == 0 && monitoredRegions.Count == 0)
                return;
            var heard = StandIn.DeviceState.IsBluetoothOn
                ? BeaconsInRange.Snapshot().Where(b => BeaconParsers.Any(p => p.Matches(b))).ToList()
                : new List<Beacon>();
            foreach (var region in rangedRegions.ToList())
            {
                var seen = heard.Where(region.MatchesBeacon).ToList();
                foreach (var notifier in rangeNotifiers.ToList())
                    notifier.DidRangeBeaconsInRegion(seen, region);
            }
            foreach (var region in monitoredRegions.Keys.ToList())
            {
                var inside = heard.Any(region.MatchesBeacon);
                if (!monitoredRegions.TryGetValue(region, out var wasInside) || inside == wasInside)
                    continue;
                monitoredRegions[region] = inside;
                foreach (var notifier in monitorNotifiers.ToList())
                {
                    if (inside)
                        notifier.DidEnterRegion(region);
                    else
                        notifier.DidExitRegion(region);
                    notifier.DidDetermineStateForRegion(inside ? Inside : Outside, region);
                }
            }
            Schedule();
        }
    }

    /// <summary>Monitors the region for the application from its start, telling the notifier of entries and exits.</summary>
    public class RegionBootstrap : Java.Lang.Object
    {
        readonly BeaconManager beaconManager;
        readonly Region region;

        public RegionBootstrap(IBootstrapNotifier application, Region region)
        {
            this.region = region;
            beaconManager = BeaconManager.GetInstanceForApplication(application.ApplicationContext);
            beaconManager.AddMonitorNotifier(application);
            beaconManager.StartMonitoringBeaconsInRegion(region);
        }

        public void Disable() => beaconManager.StopMonitoringBeaconsInRegion(region);
    }
}
