/*
 * Drives the library's shared BeaconManager on behalf of AbstractBeaconManagerImpl and turns its
 * callbacks into that class's events. The constructor registers frame layouts and a BeaconCallback
 * whose delegates point back at this instance. Initialize attaches the notifiers, binds the
 * service on a worker thread that blocks until OnBeaconServiceConnect signals, then restarts
 * monitoring of stored regions. Ranging batches arrive in DidRangeBeaconsInRegion, which wraps
 * them, joins battery readings from non-iBeacon frames to iBeacons with equal Major and Minor, and
 * raises OnRanged. While collectData is set, it also keeps the raw batches for FetchRangedBeacons.
 */
using System.Collections.Generic;
using AltBeaconOrg.BoundBeacon;
using Android.Util;
using System.Threading.Tasks;
using System;
using System.Threading;
using System.Linq;

namespace Plugin.Beacon
{
    public class BeaconManagerImpl : AbstractBeaconManagerImpl
    {
        /// <summary>
        /// Battery readings whose iBeacon was not in the same ranging batch, held at most one per
        /// Major and Minor pair until an iBeacon with those numbers is ranged and takes the value.
        /// </summary>
        List<Beacon> outstandingBatteryLevelReports = new List<Beacon>();
        const string DEBUG_TAG = "Plugin.Beacon.BeaconManagerImpl";
        /// <summary>
        /// Starts unsignalled. Connect waits on it after binding, OnBeaconServiceConnect sets it,
        /// and Connect then resets it so a later bind waits again.
        /// </summary>
        private readonly ManualResetEvent locker = new ManualResetEvent(false);
        readonly IList<Beacon> beaconsInRange;
        /// <summary>
        /// Raw ranging batches stamped with their UTC arrival time, appended only while collectData
        /// is set and guarded by locking the list itself.
        /// </summary>
        private LinkedList<Tuple<DateTime, ICollection<global::AltBeaconOrg.BoundBeacon.Beacon>>> rangedBeacons;
        private BeaconCallback callbacks;
        private readonly BeaconManager beaconManager;

        public BeaconManagerImpl()
        {
            beaconsInRange = new List<Beacon>();
            rangedBeacons = new LinkedList<Tuple<DateTime, ICollection<global::AltBeaconOrg.BoundBeacon.Beacon>>>();

            beaconManager = BeaconManager.GetInstanceForApplication(Android.App.Application.Context);

            //iBeacon
            var ibp = new global::AltBeaconOrg.BoundBeacon.BeaconParser().SetBeaconLayout("m:2-3=0215,i:4-19,i:20-21,i:22-23,p:24-24"); //ibeacon
            // Three layouts are added: one for iBeacon frames and two matching frames whose
            // service identifier is feaa, which Beacon later separates by ServiceUuid.
            beaconManager.BeaconParsers.Add(ibp);
            //eddystone
            var edp = new global::AltBeaconOrg.BoundBeacon.BeaconParser().SetBeaconLayout("s:0-1=feaa,m:2-2=00,p:3-3:-41,i:4-13,i:14-19");//eddystone
            var edpTLM = new global::AltBeaconOrg.BoundBeacon.BeaconParser().SetBeaconLayout("x,s:0-1=feaa,m:2-2=20,d:3-3,d:4-5,d:6-7,d:8-11,d:12-15");//eddystone
            beaconManager.BeaconParsers.Add(edp);
            beaconManager.BeaconParsers.Add(edpTLM);


            // Method groups bind the callback to this instance, so library events reach the public
            // handlers further down.
            callbacks = new BeaconCallback(
                DidEnterRegion,
                DidExitRegion,
                DidRangeBeaconsInRegion,
                OnBeaconServiceConnect);
        }

        void InitEventHandlers()
        {
            beaconManager.AddRangeNotifier(callbacks);
            beaconManager.AddMonitorNotifier(callbacks);
        }

        /// <summary>
        /// Returns null, not an empty sequence, when no batch has been collected. Otherwise it
        /// copies the batches under the list's lock, orders them by arrival time, and wraps each
        /// raw beacon with its batch's time as LastPing. The stored batches are not removed, so
        /// later calls return them again.
        /// </summary>
        public override async Task<IEnumerable<IBeacon>> FetchRangedBeacons()
        {
            if (!this.rangedBeacons.Any()) return null;
            var beacons = new List<Beacon>(this.rangedBeacons.Count * 10);

            return await Task.Run(() =>
            {
                lock (this.rangedBeacons)
                {
                    var sorted = this.rangedBeacons.ToList();
                    sorted.Sort((a, b) => a.Item1.CompareTo(b.Item1));

                    foreach (var batch in sorted)
                    {
                        foreach (var beacon in batch.Item2)
                        {
                            beacons.Add(new Beacon(beacon, batch.Item1));
                        }
                    }
                }

                return beacons;
            });
        }

        public override void SetBackgroundScanPeriod(long scanPeriod, long waitTime)
        {
            beaconManager.BackgroundScanPeriod = scanPeriod;
            beaconManager.BackgroundBetweenScanPeriod = waitTime;
            beaconManager.UpdateScanPeriods();
        }

        public override void SetForegroundScanPeriod(long scanPeriod, long waitTime)
        {
            beaconManager.ForegroundScanPeriod = scanPeriod;
            beaconManager.ForegroundBetweenScanPeriod = waitTime;
            beaconManager.UpdateScanPeriods();
        }

        /// <summary>
        /// Notifiers are attached before the early return, so a repeat call adds them again. When
        /// already connected, it returns the status without rebinding; otherwise, after the bind,
        /// each region in MonitoringRegions is handed to the freshly bound service.
        /// </summary>
        public override async Task<BeaconInitStatus> Initialize(bool backgroundMonitoring)
        {
            InitEventHandlers();

            if (isConnected) return InitStatus();

            await Connect();

            // reinitialize the monitoring regions
            foreach (var region in MonitoringRegions)
            {
                StartMonitoringNative(region);
            }

            return InitStatus();
        }

        /// <summary>
        /// NotAuthorized without the fine location permission BLE scans need, else whether
        /// Bluetooth LE is available.
        /// </summary>
        BeaconInitStatus InitStatus()
        {
            // Permission is checked first, so a device lacking the location permission reports
            // NotAuthorized even when Bluetooth LE is also unavailable.
            if (Android.App.Application.Context.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
                return BeaconInitStatus.NotAuthorized;
            return IsBluetoothLeAvailable() ? BeaconInitStatus.StatusInitialized : BeaconInitStatus.StatusBluetoothDisabled;
        }

        /// <summary>
        /// The wait runs inside a started task because WaitOne blocks, with no timeout, until
        /// OnBeaconServiceConnect sets locker. If the callback is already bound, nothing is awaited
        /// and isConnected is left unchanged.
        /// </summary>
        protected virtual async Task Connect()
        {
            await Task.Factory.StartNew(() =>
            {
                if (isConnected)
                {
                    Log.Debug(DEBUG_TAG, "Already connected to beacon service");
                }
                else
                {
                    if (!beaconManager.IsBound(callbacks))
                    {
                        beaconManager.Bind(callbacks);
                        locker.WaitOne();
                        locker.Reset();
                    }
                }
            });
        }

        protected override void StartMonitoringNative(BeaconRegion region)
        {
            Log.Debug(DEBUG_TAG, "StartMonitoringNative");

            var native = ToNative(region);

            beaconManager.StartMonitoringBeaconsInRegion(native);
        }

        protected override void StopMonitoringNative(BeaconRegion region)
        {
            var native = ToNative(region);
            beaconManager.StopMonitoringBeaconsInRegion(native);
        }

        protected override void StartRangingNative(BeaconRegion region)
        {
            var native = ToNative(region);
            beaconManager.StartRangingBeaconsInRegion(native);

            if (region.Uuid != null)
            {
                // A companion region is ranged as well, named with a -battery suffix and built
                // from the first 20 hex digits (10 bytes) of the dash-free UUID:
                // 11112222-3333-4444-5555-666677778888 becomes 11112222333344445555.
                var uuid = region.Uuid.Replace("-", "").Substring(0, 20);
                var batteryRegion = new BeaconRegion(region.Identifier + "-battery", uuid);
                beaconManager.StartRangingBeaconsInRegion(ToNative(batteryRegion));
            }
        }

        protected override void StopRangingNative(BeaconRegion region)
        {
            var native = ToNative(region);
            beaconManager.StopRangingBeaconsInRegion(native);
            lock (beaconsInRange)
            {
                beaconsInRange.Clear();
            }
        }

        protected virtual BeaconRegion FromNative(Region native)
        {
            return new BeaconRegion(
                native.UniqueId,
                native.Id1?.ToUuid().ToString(),
                native.Id2 == null ? (ushort?)null : (ushort)native.Id2.ToInt(),
                native.Id3 == null ? (ushort?)null : (ushort)native.Id3.ToInt()
            );
        }

        /// <summary>
        /// Major and Minor count only when greater than zero, and Minor only together with Major.
        /// Major 5 with Minor 9 gives three identifiers; Major 5 with Minor null or 0 gives two;
        /// Major 0 or null drops both. A null Uuid is replaced by a fixed UUID so parsing still
        /// succeeds.
        /// </summary>
        protected virtual Region ToNative(BeaconRegion region)
        {
            Region native;
            if (region.Major > 0 && region.Minor > 0)
                native = new Region(region.Identifier, Identifier.Parse(region.Uuid), Identifier.FromInt(region.Major.Value), Identifier.FromInt(region.Minor.Value));
            else if (region.Major > 0)
                native = new Region(region.Identifier, Identifier.Parse(region.Uuid), Identifier.FromInt(region.Major.Value), null);
            else
                native = new Region(region.Identifier, Identifier.Parse(region.Uuid ?? "00000000-0000-0000-0000-000000000000"), null, null);
            return native;
        }

        protected override void UpdateRangingList()
        {
            base.UpdateRangingList();
        }

        /// <summary>
        /// Only BleNotAvailableException maps to false; any other exception from CheckAvailability
        /// reaches the caller.
        /// </summary>
        public override bool IsBluetoothLeAvailable()
        {
            try
            {
                beaconManager.CheckAvailability();
                return true;
            }
            catch (AltBeaconOrg.BoundBeacon.BleNotAvailableException)
            {
                return false;
            }
        }

        public override void SetBackgroundModeOn(bool TurnOn)
        {
            beaconManager.BackgroundMode = TurnOn;
        }

        /// <summary>
        /// Linear search matching the UUID case-insensitively plus Major and Minor; returns -1 when
        /// nothing matches, including on an empty list.
        /// </summary>
        int GetIndexOfBeacon(Beacon beacon)
        {
            for (int i = 0; i < beaconsInRange.Count; i++)
            {
                var currentBeacon = beaconsInRange[i];
                if (currentBeacon.Uuid.Equals(beacon.Uuid, StringComparison.InvariantCultureIgnoreCase)
                    && currentBeacon.Major == beacon.Major && currentBeacon.Minor == beacon.Minor)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// A null or empty batch is reported as a RangingError, and nothing is stored or raised.
        /// Otherwise two passes run. The first wraps each iBeacon, copies in any stored battery
        /// reading with the same Major and Minor, then drops that reading. The second gives each
        /// non-iBeacon battery reading to every iBeacon in this batch with equal numbers, or else
        /// stores it, replacing an older one. So a reading for 7/3 that arrives before iBeacon 7/3
        /// waits, then attaches in the next batch containing it. Matching ignores UUIDs.
        /// </summary>
        public void DidRangeBeaconsInRegion(ICollection<global::AltBeaconOrg.BoundBeacon.Beacon> beacons, Region region)
        {
            if (beacons == null || beacons.Count == 0)
            {
                OnError(BeaconManagerErrors.RangingError);
                return;
            }

            var ping = DateTime.UtcNow;
            if (collectData)
            {
                lock (rangedBeacons)
                {
                    rangedBeacons.AddLast(new Tuple<DateTime, ICollection<global::AltBeaconOrg.BoundBeacon.Beacon>>(ping, beacons));
                }
            }

            try
            {
                var rangedIBeacons = new List<Beacon>();

                foreach (var beaconInRange in beacons)
                {
                    var externalBeacon = new Beacon(beaconInRange, ping);

                    if (externalBeacon.IsiBeacon)
                    {
                        foreach (var b in outstandingBatteryLevelReports)
                        {
                            if (externalBeacon.Major == b.Major && externalBeacon.Minor == b.Minor)
                            {
                                externalBeacon.BatteryMillivolts = b.BatteryMillivolts;
                            }
                        }
                        outstandingBatteryLevelReports.RemoveAll(r => r.Major == externalBeacon.Major && r.Minor == externalBeacon.Minor);
                        rangedIBeacons.Add(externalBeacon);
                    }
                }

                //now iterate over the battery reports
                foreach (var beacon in beacons)
                {
                    var batteryReport = new Beacon(beacon, ping);
                    if (!batteryReport.IsiBeacon && batteryReport.BatteryMillivolts.HasValue)
                    {
                        var foundBeacon = false;
                        //check to see if we have out iBeacon in our list
                        foreach (var b in rangedIBeacons)
                        {
                            var i = b;
                            if (i.Major == batteryReport.Major && i.Minor == batteryReport.Minor)
                            {
                                i.BatteryMillivolts = batteryReport.BatteryMillivolts;
                                foundBeacon = true;
                            }
                        }

                        if (!foundBeacon)
                        {
                            //bugger, we are missing this one.  Save this to the outstanding list for the next ping
                            outstandingBatteryLevelReports.RemoveAll(r => r.Major == batteryReport.Major && r.Minor == batteryReport.Minor);
                            outstandingBatteryLevelReports.Add(batteryReport);
                        }
                    }
                }

                // OnRanged fires only when the batch held an iBeacon; batches of only other frames
                // just update stored battery readings. Exceptions from either pass are logged, not
                // rethrown.
                if (rangedIBeacons.Count > 0) 
					OnRanged(rangedIBeacons);
			}
			catch (Exception e)
			{
				Log.Debug(DEBUG_TAG, "DidRangeBeaconsInRegion()", ExceptionToDictionary(e));
			}
		}

		/// <summary>
		/// Converts the region back and raises a status change with true on entry; DidExitRegion
		/// does the same with false.
		/// </summary>
		public void DidEnterRegion(Region region)
		{
			Log.Debug(DEBUG_TAG, "EnteredRegion Event");
			var eventRegion = FromNative(region);
			OnRegionStatusChanged(eventRegion, true);
		}

		public void DidExitRegion(Region region)
		{
			Log.Debug(DEBUG_TAG, "ExitedRegion Event");
			var eventRegion = FromNative(region);
			OnRegionStatusChanged(eventRegion, false);
		}

        /// <summary>
        /// isConnected is set before locker is released, so once Connect's wait ends, Initialize
        /// and later calls already see the connection.
        /// </summary>
        public void OnBeaconServiceConnect()
        {
            Log.Debug(DEBUG_TAG, "Successfully connected to beacon service");
            this.isConnected = true;
            locker?.Set();
        }

        /// <summary>
        /// Records only one level of inner exception; the inner keys are present only when
        /// InnerException is set.
        /// </summary>
        Dictionary<string, string> ExceptionToDictionary(Exception ex)
        {
            var dict = new Dictionary<string, string>();
            dict["message"] = ex.Message;
            dict["source"] = ex.Source;
            dict["stackTrace"] = ex.StackTrace;

            if (ex.InnerException != null)
            {
                dict["inner.message"] = ex.InnerException.Message;
                dict["inner.source"] = ex.InnerException.Source;
                dict["inner.stackTrace"] = ex.InnerException.StackTrace;
            }

            return dict;
        }
    }
}
