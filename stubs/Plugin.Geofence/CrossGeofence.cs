// Stand-in for Plugin.Geofence.CrossGeofence: the geofence monitor of the stand-in device. Each
// position StandIn.DeviceState is given is measured against every monitored region; crossing a
// radius reports Entered or Exited to the registered listener, and staying inside for the
// region's threshold reports Stayed. Notifications the real plugin shows itself are not shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Plugin.Geofence.Abstractions;
using StandIn;

namespace Plugin.Geofence
{
    /// <summary>
    /// Hands out one DeviceGeofence for the process, built on first use of Current, and keeps the
    /// listener that every report goes to. Initialize creates the listener only the first time;
    /// later calls keep it but still call OnAppStarted again. Regions started before Initialize
    /// report to no one, because every callback is skipped while the listener is null. The monitor
    /// subscribes to DeviceState.LocationChanged while at least one region is monitored, keeps
    /// per-region results and stay timers under one lock, and calls the listener outside that lock.
    /// </summary>
    public static class CrossGeofence
    {
        static readonly Lazy<IGeofence> current = new Lazy<IGeofence>(() => new DeviceGeofence());

        public static IGeofenceListener GeofenceListener { get; private set; }

        public static bool IsInitialized => GeofenceListener != null;

        /// <summary>
        /// In metres; smaller moves are not reported.
        /// </summary>
        public static float SmallestDisplacement { get; set; }

        public static bool RequestNotificationPermission { get; set; }

        public static bool RequestLocationPermission { get; set; }

        public static GeofencePriority GeofencePriority { get; private set; }

        /// <summary>
        /// Regions are reported to GeofenceListener, once Initialize has set one.
        /// </summary>
        public static IGeofence Current => current.Value;

        /// <summary>
        /// Creates the app's listener and tells it the app started.
        /// </summary>
        public static void Initialize<T>(GeofencePriority priority = GeofencePriority.BalancedPower) where T : IGeofenceListener, new()
        {
            GeofencePriority = priority;
            if (GeofenceListener == null)
                GeofenceListener = new T();
            GeofenceListener?.OnAppStarted();
        }
    }

    class DeviceGeofence : IGeofence
    {
        readonly object sync = new object();
        readonly Dictionary<string, GeofenceCircularRegion> regions = new Dictionary<string, GeofenceCircularRegion>();
        readonly Dictionary<string, GeofenceResult> results = new Dictionary<string, GeofenceResult>();
        readonly Dictionary<string, Timer> stayTimers = new Dictionary<string, Timer>();
        bool listening;

        static IGeofenceListener Listener => CrossGeofence.GeofenceListener;

        public IReadOnlyDictionary<string, GeofenceCircularRegion> Regions
        {
            get { lock (sync) return new Dictionary<string, GeofenceCircularRegion>(regions); }
        }

        public IReadOnlyDictionary<string, GeofenceResult> GeofenceResults
        {
            get { lock (sync) return new Dictionary<string, GeofenceResult>(results); }
        }

        public bool IsMonitoring
        {
            get { lock (sync) return regions.Count > 0; }
        }

        public GeofenceLocation LastKnownLocation { get; private set; }

        public void IsLocationEnabled(Action<bool> returnAction)
        {
            returnAction(DeviceState.IsLocationServiceOn);
        }

        public void StartMonitoring(GeofenceCircularRegion region)
        {
            StartMonitoring(new List<GeofenceCircularRegion> { region });
        }

        /// <summary>
        /// Needs the location permission and service. A region already monitored under the same id
        /// is replaced; each started region is measured against the device's position at once.
        /// </summary>
        public void StartMonitoring(IList<GeofenceCircularRegion> newRegions)
        {
            if (!DeviceState.IsPermissionGranted("Location"))
            {
                Listener?.OnError("Location permission not granted");
                return;
            }
            if (!DeviceState.IsLocationServiceOn)
            {
                Listener?.OnError("Location service is off");
                return;
            }
            lock (sync)
            {
                foreach (var region in newRegions)
                {
                    // Persistent is ignored here: regions live only in this dictionary and are
                    // gone when the process ends, unlike the plugin, which stores persistent
                    // regions and restores them on restart.
                    regions[region.Id] = region;
                    results.Remove(region.Id);
                    StopStayTimer(region.Id);
                }
                if (!listening)
                {
                    listening = true;
                    DeviceState.LocationChanged += OnDeviceLocationChanged;
                }
            }
            foreach (var region in newRegions)
                Listener?.OnMonitoringStarted(region.Id);
            Measure(newRegions);
        }

        public void StopMonitoring(string regionIdentifier)
        {
            StopMonitoring(new List<string> { regionIdentifier });
        }

        public void StopMonitoring(IList<string> regionIdentifiers)
        {
            var stopped = new List<string>();
            bool none;
            lock (sync)
            {
                foreach (var id in regionIdentifiers)
                {
                    if (regions.Remove(id))
                        stopped.Add(id);
                    results.Remove(id);
                    StopStayTimer(id);
                }
                none = regions.Count == 0;
                if (none && listening)
                {
                    listening = false;
                    DeviceState.LocationChanged -= OnDeviceLocationChanged;
                }
            }
            foreach (var id in stopped)
                Listener?.OnMonitoringStopped(id);
            if (none && stopped.Count > 0)
                Listener?.OnMonitoringStopped();
        }

        public void StopMonitoringAllRegions()
        {
            List<string> ids;
            lock (sync)
                ids = regions.Keys.ToList();
            StopMonitoring(ids);
        }

        void OnDeviceLocationChanged(object sender, EventArgs e)
        {
            if (!DeviceState.Latitude.HasValue || !DeviceState.Longitude.HasValue)
                return;
            var location = new GeofenceLocation { Latitude = DeviceState.Latitude.Value, Longitude = DeviceState.Longitude.Value, Date = DateTime.Now };
            var last = LastKnownLocation;
            if (last != null && MetersBetween(last.Latitude, last.Longitude, location.Latitude, location.Longitude) < CrossGeofence.SmallestDisplacement)
                return;
            LastKnownLocation = location;
            Listener?.OnLocationChanged(location);
            List<GeofenceCircularRegion> monitored;
            lock (sync)
                monitored = regions.Values.ToList();
            Measure(monitored);
        }

        /// <summary>
        /// Compares the device's position with each region: inside when within its radius. A
        /// region seen for the first time is Entered only when inside; a change of side is Entered
        /// or Exited.
        /// </summary>
        void Measure(IEnumerable<GeofenceCircularRegion> monitored)
        {
            if (!DeviceState.Latitude.HasValue || !DeviceState.Longitude.HasValue)
                return;
            double latitude = DeviceState.Latitude.Value, longitude = DeviceState.Longitude.Value;
            foreach (var region in monitored)
            {
                // This stub computes the distance itself with the haversine formula on a sphere of
                // radius 6,371 km, while the plugin leaves the detection of crossings to the
                // platform's geofencing service.
                var inside = MetersBetween(region.Latitude, region.Longitude, latitude, longitude) <= region.Radius;
                GeofenceResult result;
                lock (sync)
                {
                    if (!regions.ContainsKey(region.Id))
                        continue;
                    results.TryGetValue(region.Id, out result);
                    var wasInside = result != null && result.Transition != GeofenceTransition.Exited;
                    if (inside == wasInside)
                        continue;
                    if (result == null)
                        results[region.Id] = result = new GeofenceResult { RegionId = region.Id };
                    result.Latitude = latitude;
                    result.Longitude = longitude;
                    if (inside)
                    {
                        result.Transition = GeofenceTransition.Entered;
                        result.LastEnterTime = DateTime.Now;
                        if (region.NotifyOnStay)
                            stayTimers[region.Id] = new Timer(_ => ReportStay(region), null, region.StayedInThresholdDuration, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        result.Transition = GeofenceTransition.Exited;
                        result.LastExitTime = DateTime.Now;
                        StopStayTimer(region.Id);
                    }
                }
                if (inside ? region.NotifyOnEntry : region.NotifyOnExit)
                    Listener?.OnRegionStateChanged(result);
            }
        }

        /// <summary>
        /// Reports Stayed when the device is still inside the region at the end of its threshold.
        /// </summary>
        void ReportStay(GeofenceCircularRegion region)
        {
            GeofenceResult result;
            lock (sync)
            {
                StopStayTimer(region.Id);
                if (!results.TryGetValue(region.Id, out result) || result.Transition != GeofenceTransition.Entered)
                    return;
                result.Transition = GeofenceTransition.Stayed;
            }
            Listener?.OnRegionStateChanged(result);
        }

        void StopStayTimer(string id)
        {
            if (stayTimers.TryGetValue(id, out var timer))
            {
                timer.Dispose();
                stayTimers.Remove(id);
            }
        }

        static double MetersBetween(double lat1, double lon1, double lat2, double lon2)
        {
            double rad(double degrees) => degrees * Math.PI / 180;
            var h = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
