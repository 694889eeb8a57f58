// Stand-in for Plugin.Geofence.Abstractions: a circular region and its notification options, the
// state reported for a region, a location, the listener the app registers, and the monitor.
using System;
using System.Collections.Generic;

namespace Plugin.Geofence.Abstractions
{
    /// <summary>
    /// Holds data and contracts only: a region carries its centre, radius and notify flags, a
    /// result records the last transition and position for one region id, and IGeofence is the
    /// monitor that CrossGeofence.Current hands out.
    /// </summary>
    public enum GeofenceTransition
    {
        Entered,
        Exited,
        Stayed,
        All
    }

    public enum GeofencePriority
    {
        /// <summary>
        /// Only BalancedPower is defined in this stub, while the plugin's enum offers further
        /// accuracy levels.
        /// </summary>
        BalancedPower
    }

    public class GeofenceCircularRegion
    {
        public GeofenceCircularRegion(string id, double latitude, double longitude, double radius,
            bool notifyOnEntry, bool notifyOnExit, bool notifyOnStay, bool showNotification, bool persistent,
            bool showEntryNotification, bool showExitNotification, bool showStayNotification)
        {
            Id = id;
            Latitude = latitude;
            Longitude = longitude;
            Radius = radius;
            NotifyOnEntry = notifyOnEntry;
            NotifyOnExit = notifyOnExit;
            NotifyOnStay = notifyOnStay;
            ShowNotification = showNotification;
            Persistent = persistent;
            ShowEntryNotification = showEntryNotification;
            ShowExitNotification = showExitNotification;
            ShowStayNotification = showStayNotification;
        }

        public string Id { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// In metres.
        /// </summary>
        public double Radius { get; set; }

        public bool NotifyOnEntry { get; set; }

        public bool NotifyOnExit { get; set; }

        public bool NotifyOnStay { get; set; }

        public bool ShowNotification { get; set; }

        public bool Persistent { get; set; }

        public bool ShowEntryNotification { get; set; }

        public bool ShowExitNotification { get; set; }

        public bool ShowStayNotification { get; set; }

        public string NotificationEntryMessage { get; set; }

        public string NotificationExitMessage { get; set; }

        public string NotificationStayMessage { get; set; }

        /// <summary>
        /// How long the device must stay inside before Stayed is reported.
        /// </summary>
        public TimeSpan StayedInThresholdDuration { get; set; }
    }

    public class GeofenceResult
    {
        public string RegionId { get; set; }

        public GeofenceTransition Transition { get; set; }

        public DateTime? LastEnterTime { get; set; }

        public DateTime? LastExitTime { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override string ToString() => $"{Transition} {RegionId} at {Latitude},{Longitude}";
    }

    public class GeofenceLocation
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTime Date { get; set; }
    }

    public interface IGeofenceListener
    {
        void OnMonitoringStarted(string identifier);

        void OnMonitoringStopped();

        void OnMonitoringStopped(string identifier);

        void OnRegionStateChanged(GeofenceResult result);

        void OnError(string error);

        void OnAppStarted();

        void OnLocationChanged(GeofenceLocation location);
    }

    public interface IGeofence
    {
        IReadOnlyDictionary<string, GeofenceCircularRegion> Regions { get; }

        IReadOnlyDictionary<string, GeofenceResult> GeofenceResults { get; }

        bool IsMonitoring { get; }

        GeofenceLocation LastKnownLocation { get; }

        void IsLocationEnabled(Action<bool> returnAction);

        void StartMonitoring(GeofenceCircularRegion region);

        void StartMonitoring(IList<GeofenceCircularRegion> regions);

        void StopMonitoring(string regionIdentifier);

        void StopMonitoring(IList<string> regionIdentifiers);

        void StopMonitoringAllRegions();
    }
}
