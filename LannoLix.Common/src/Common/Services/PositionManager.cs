/*
 * Picks the guide display nearest the user from two sources: Bluetooth beacon ranging fed into a
 * Positioner, and GPS geofences checked against geolocator position updates.
 * SetDisplayPositionsFromConfig or UpdateDisplayPositions fill Beacons and GpsLocations, and
 * BeaconMajor, GeoLocationAccuracy and UpdateUserPosition set Major, Accuracy and
 * MonitorUserPosition; Start reads all of these, so they must come first. A beacon hit or a
 * geofence entry goes through OnDisplayChanged, which raises DisplayChanged only for a new
 * display. A beacon hit unregisters the geofences, and a run of empty ranging errors, counted in
 * UnknownBeaconCount, registers them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;

using Forum.Positioning;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using Plugin.Beacon;
using LannoLix.Common.Models;
using LannoLix.Models;
using Forum.Models;
using Forum.Models.Guide;
using LannoLix.Common.Helpers;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Portable.Helpers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Beacon = Forum.Models.Guide.Beacon;
using DisplayType = Forum.Models.DisplayType;

namespace LannoLix.Common.Services
{
	/// <summary>
	/// All state lives in instance fields shared by the public methods, the async void setup
	/// methods and the beacon and geolocator event handlers.
	/// </summary>
	public class PositionManager : IPositionManager
    {
        /// <summary>
        /// Assigned only in Start from CrossBeaconManager.Instance, so it stays null until Start
        /// runs; Stop checks for that before unsubscribing.
        /// </summary>
        private IBeaconManager beaconManager;
        /// <summary>
        /// Created lazily by UpdateSelectableBeaconsInPositioner and set to null by Stop; while it
        /// is null, BeaconManager_Ranged drops its samples and reports no nearest beacon or
        /// distances.
        /// </summary>
        private Positioner beaconPositioner;
 
        /// <summary>
        /// Last known user fix. RegisterUserPositionMonitoring, RegisterGeoFenceMonitoring (only
        /// when empty) and OnUserPositionChanged write it, and on iOS its Timestamp is used to drop
        /// older fixes.
        /// </summary>
        private Position CurrentUserGeoPosition;
        /// <summary>
        /// Keyed by GpsLocation.Name; when two locations share a name, only the first one becomes a
        /// fence.
        /// </summary>
        private IDictionary<string, GpsCircularRegion> GeoFences;
        /// <summary>
        /// The fence the user is currently inside, or null when outside all fences; its Timestamp
        /// drives the five-second debounce in UpdateNearestGeoFence.
        /// </summary>
        private GpsCircularRegion NearestGeoFenceRegion;
        /// <summary>
        /// Starts at 2000 and is replaced by UpdateDisplayPositions (500 when the map gives none);
        /// RegisterGeoFenceMonitoring compares fence centres against it to report whether the map
        /// should follow the user.
        /// </summary>
        private double AutoFollowUserDistanceInMeters = 2000;
        public ObservableCollection<GpsLocation> GpsLocations { get; set; }
        public ObservableCollection<Beacon> Beacons { get; set; }
        public GuideDisplay NearestDisplay { get; private set; }
        public event NearestDisplayChangedEvent DisplayChanged;
        public event DisplayDistancesChanged DistancesChanged;
        public event PositionManagerStatusChanged StatusChanged;
        public event NearbyBeaconRangeChanged NearbyBeaconRangeChanged;
        /// <summary>
        /// Read only in Start, so a change made after Start takes effect at the next Start.
        /// </summary>
        public bool MonitorUserPosition { get; private set; }
        public int? Major { get; private set; }
        public double Accuracy { get; private set; }

        /// <summary>
        /// Counts MonitoredRegionCount errors since the last non-empty ranging callback. It is
        /// reset to 0 by ranged samples and by UnregisterGeoFenceMonitoring.
        /// </summary>
        int UnknownBeaconCount = 0;

		public PositionManager() { }

        /// <summary>
        /// Reads both lists from the global guide configuration; GpsLocations is filled only when
        /// hasMap is true and is otherwise null, which turns geofencing off.
        /// AutoFollowUserDistanceInMeters is left unchanged.
        /// </summary>
        public void SetDisplayPositionsFromConfig(bool hasMap = false)
        {
            // Building a new collection from the configuration sequence means adding to or
            // removing from Beacons later does not change the configuration list itself.
            Beacons = LannoLixImpl.GuideConfiguration?.Beacons != null ? new ObservableCollection<Beacon>(LannoLixImpl.GuideConfiguration?.Beacons) : null;
            GpsLocations = hasMap && LannoLixImpl.GuideConfiguration?.GpsLocations != null ? new ObservableCollection<GpsLocation>(LannoLixImpl.GuideConfiguration?.GpsLocations) : null;
            // When beacon positioning is not possible, an existing positioner keeps its previous
            // selectable beacons.
            if (HasBeaconsAndMajorForPositioning())
            {
                UpdateSelectableBeaconsInPositioner();
            }
        }

        /// <summary>
        /// Rebuilds both lists from the map's displays, resolving each DisplayId against the
        /// configuration. It also changes each display entry in place: a missing Radius is filled
        /// from the matched beacon or GPS location, and the generic act type is narrowed to act_ble
        /// or act_gps.
        /// </summary>
        public void UpdateDisplayPositions(DisplayMap displayMap) 
        {
            GpsLocations = new ObservableCollection<GpsLocation>();
            Beacons = new ObservableCollection<Beacon>();
            // A null AutoFollowUserDistance on the map falls back to 500 metres.
            AutoFollowUserDistanceInMeters = displayMap.AutoFollowUserDistance ?? 500;
            // With no displays, both lists stay empty rather than null, so beacon and GPS
            // positioning are both reported as unavailable.
            if (displayMap?.Displays?.Any() == true)
            {
                foreach (var displayPosition in displayMap.Displays)
                {
                    // Display types other than the three handled here add nothing to either list.
                    switch (displayPosition.Type)
                    {
                        case DisplayType.act:
                            // The beacon lookup runs first, so a display id that matches both a
                            // beacon and a GPS location becomes act_ble and only the beacon is
                            // added.
                            var beacon = GuideContentHelper.GetConfigurationBeaconFromDisplayId(displayPosition.DisplayId);
                            if (beacon != null)
                            {
                                Beacons.Add(beacon);
                                // A radius set on the map is kept; only a missing one is copied
                                // from the configuration.
                                if (!displayPosition.Radius.HasValue)
                                    displayPosition.Radius = beacon.Radius;


                                displayPosition.Type = DisplayType.act_ble;
                            }
                            else
                            {
                                var gps = GuideContentHelper.GetConfigurationGpsLocationFromDisplayId(displayPosition.DisplayId);
                                if (gps != null)
                                {
                                    GpsLocations.Add(gps);
                                    if (!displayPosition.Radius.HasValue)
                                        displayPosition.Radius = gps.RadiusInMeter;
                                    displayPosition.Type = DisplayType.act_gps;
                                }
                            }
                            break;
                        // For types already narrowed, only the matching lookup is tried, and an id
                        // not found there is silently dropped. Two displays with the same id add
                        // the same beacon or location twice.
                        case DisplayType.act_ble:
                            var beacon2 = GuideContentHelper.GetConfigurationBeaconFromDisplayId(displayPosition.DisplayId);
                            if (beacon2 != null)
                            {
                                Beacons.Add(beacon2);
                                if (!displayPosition.Radius.HasValue)
                                    displayPosition.Radius = beacon2.Radius;
                            }
                            break;
                        case DisplayType.act_gps:
                            var gps2 = GuideContentHelper.GetConfigurationGpsLocationFromDisplayId(displayPosition.DisplayId);
                            if (gps2 != null)
                            {
                                GpsLocations.Add(gps2);
                                if (!displayPosition.Radius.HasValue)
                                    displayPosition.Radius = gps2.RadiusInMeter;
                            }
                            break;
                    }
                }

                if (HasBeaconsAndMajorForPositioning())
                {
                    UpdateSelectableBeaconsInPositioner();
                }
            }
        }

        /// <summary>
        /// Because the method is async void, it returns to the caller at the first await. Code
        /// after Start must not assume that ranging, geofences or status events are already set up.
        /// </summary>
        public async void Start()
        {
            beaconManager = CrossBeaconManager.Instance;
            // The beacon manager's initialisation result decides below whether any positioning
            // starts at all.
            var status = await beaconManager.Initialize();

            // On Android the location permission status overrides the beacon init status
            if (Device.RuntimePlatform.Equals("Android"))
            {
                // Only Denied, Restricted and Disabled replace the beacon status; any other
                // permission state keeps the result of Initialize.
                var locationPermission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                switch (locationPermission)
                {
                    case PermissionStatus.Denied:
                        status = BeaconInitStatus.StatusLocationPermissionsDenied;
                        break;
                    case PermissionStatus.Restricted:
                        status = BeaconInitStatus.StatusNoLocationAccessOrUserInteractionRequired;
                        break;
                    case PermissionStatus.Disabled:
                        status = BeaconInitStatus.StatusBluetoothDisabled;
                        break;
                }
            }


            // Clearing the current display means the next beacon or geofence display is always
            // treated as a change by OnDisplayChanged.
            NearestDisplay = null;
            // Only StatusInitialized starts beacon or GPS work; the other handled statuses only
            // raise a status event, and unlisted statuses do nothing.
            switch (status)
            {
                case BeaconInitStatus.StatusNoBluetooth:
                    // not supported
                    OnStatusChanged(PositionManagerStatusType.StatusInvalidOperatingSystem, "Start");
                    break;
                case BeaconInitStatus.StatusBluetoothDisabled:
                    OnStatusChanged(PositionManagerStatusType.StatusBeaconLocationServicesDisabled, "Start");
                    break;
                case BeaconInitStatus.StatusLocationPermissionsDenied:
                    // Permissions are denied
                    OnStatusChanged(PositionManagerStatusType.StatusBeaconLocationPermissionDenied, "Start");
                    break;
                case BeaconInitStatus.StatusPowerSaveMode:
                case BeaconInitStatus.StatusNoLocationAccessOrUserInteractionRequired:
                    // Power save mode enabled or never ask again selected (Android)
                    // Markers for iOS and Android to alert user that they should change these settings from system
                    OnStatusChanged(PositionManagerStatusType.RequireBetterLocationPermission, "Start");
                    break;
                case BeaconInitStatus.StatusInitialized:
                    if (HasBeaconsAndMajorForPositioning())
                    {
                        beaconManager.SetForegroundScanPeriod(LannoLixImpl.ForegroundScanInterval, LannoLixImpl.ForegroundWaitTime);
                        // Removing the handlers before adding them keeps a repeated Start from
                        // subscribing BeaconManager_Ranged and BeaconManager_Error twice.
                        beaconManager.Ranged -= BeaconManager_Ranged;
                        beaconManager.Error -= BeaconManager_Error;
                        beaconManager.Ranged += BeaconManager_Ranged;
                        beaconManager.Error += BeaconManager_Error;

                        beaconManager.StartRanging(LannoLixImpl.GetBeaconRangingRegion());
                        UpdateSelectableBeaconsInPositioner();
                        // IsBluetoothEnabled also raises StatusBluetoothEnabled when it returns
                        // true, so one of the two Bluetooth statuses is always reported here.
                        if (!IsBluetoothEnabled())
                        {
                            // Advise to Activate Bluetooth connectivity to for a better experience
                            OnStatusChanged(PositionManagerStatusType.StatusBluetoothDisabled, "Start");
                        }
                    }
                    else
                    {
                        // Without beacons or a Major, any ranging left over from an earlier Start
                        // is stopped.
                        beaconManager.StopAllRanging();
                    }

                    // Geofences are registered whether or not beacons are in use. User-position
                    // tracking is added only if UpdateUserPosition(true) was called before Start.
                    if (CrossGeolocator.Current.IsGeolocationAvailable)
                    {
                        RegisterGeoFenceMonitoring();
                        if (MonitorUserPosition) RegisterUserPositionMonitoring();
                    }
                    break;

            }
        }

        /// <summary>
        /// After Stop, the next Start builds a fresh positioner with the current LannoLixImpl
        /// settings. StopUpdatingGeoPosition is async void and is not awaited, so geolocation may
        /// still be stopping when Stop returns.
        /// </summary>
        public void Stop()
        {
            if (beaconManager != null)
            {
                beaconManager.Ranged -= BeaconManager_Ranged;
                beaconManager.Error -= BeaconManager_Error;
                beaconManager.StopAllRanging();
            }
            beaconPositioner = null;
            StopUpdatingGeoPosition();

        }

        /// <summary>
        /// All three conditions must hold, so an empty Beacons list or a null Major disables beacon
        /// positioning, ranging and beacon display matching.
        /// </summary>
        public bool HasBeaconsAndMajorForPositioning()
        {
            return Beacons != null && Beacons.Any() && Major != null;
        }

        public bool HasGpsLocationsForPositioning()
        {
            return GpsLocations != null && GpsLocations.Any();
        }

        private void UpdateSelectableBeaconsInPositioner()
        {
            // Settings are read only when the positioner is created; later changes to the
            // LannoLixImpl values take effect only after Stop clears it.
            if (beaconPositioner == null) beaconPositioner = new Positioner(LannoLixImpl.BeaconDistances)
            {
                NumberOfBeaconsInPositioning = LannoLixImpl.NumberOfBeaconsInPositioning,
                StaleCount = LannoLixImpl.StaleCount,
                Dimensions = LannoLixImpl.DimensionsInPositioning,
                SmoothingWeight = LannoLixImpl.SmoothingWeight,
                MinimumRelativeDistance = LannoLixImpl.MinimumRelativeDistance
            };
            // Only beacons with a DisplayedItemId are offered to the positioner. A null Beacons
            // sets SelectableBeacons to null rather than to an empty list.
            beaconPositioner.SelectableBeacons = Beacons?.Where(b => b.DisplayedItemId != null).Select(b => b.ToPositioningBeacon()).ToList();
        }

        /// <summary>
        /// Subscribers are notified before logging. NoBeaconsRangedInRegion is raised on every
        /// MonitoredRegionCount ranging error and is the only status not logged.
        /// </summary>
        public void OnStatusChanged(PositionManagerStatusType statusType, string statusLogMessage = "Status")
        {
            StatusChanged?.Invoke(this, new PositionManagerStatusChangedEventArgs
            {
                StatusType = statusType,
                StatusLogMessage = statusLogMessage
            });
            if (statusType != PositionManagerStatusType.NoBeaconsRangedInRegion)
                LogAndTrack("PositionManager: " + statusLogMessage + ": " + statusType);
        }

        /// <summary>
        /// Returns null when no fix arrives. A timeout or error inside the try is logged rather
        /// than thrown, and a null result from GetPositionAsync falls back to the last known
        /// location.
        /// </summary>
        private async Task<Position> GetCurrentUserGeoPosition(double accuracy, int timeout = 5000)
        {
            Position position = null;
            // DesiredAccuracy is global on CrossGeolocator.Current, so it is saved here and
            // restored after the request. Because the catch does not rethrow, the restore also
            // runs after a failure.
            double oldAccuracy = CrossGeolocator.Current.DesiredAccuracy;
            CrossGeolocator.Current.DesiredAccuracy = accuracy;
            try
            {
                position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromMilliseconds(timeout));
                if (position == null)
                    position = await CrossGeolocator.Current.GetLastKnownLocationAsync();
            }
            catch (Exception ex)
            {
                LogAndTrack("Unable to get location, may need to increase timeout: " + ex);
            }
            CrossGeolocator.Current.DesiredAccuracy = oldAccuracy;
            return position;
        }

        /// <summary>
        /// Reports GPS or location-service statuses first, then starts listening with Accuracy as
        /// both the desired accuracy and the movement threshold. Any exception is logged and
        /// swallowed.
        /// </summary>
        public async void StartUpdatingGeoPosition()
        {
            try
            {

                if (IsLocationServiceEnabled())
                {
                    if (!IsGPSLocationEnabled())
                    {
                        // Advise Enable GPS for a better experience
                        OnStatusChanged(PositionManagerStatusType.GeolocationGpsProviderDisabled, "Start");
                    }
                }
                else
                {
                    // Geolocation is disabled
                    // Inform the user to activate thru settings otherwise
                    // it will not provides an acurate location
                    OnStatusChanged(PositionManagerStatusType.GeolocationDisabled, "Status");
                }

                CrossGeolocator.Current.DesiredAccuracy = Accuracy;
                CrossGeolocator.Current.PositionError += OnGeoPositionError;

                // The minimum interval is Accuracy times 100 milliseconds and the minimum distance
                // is Accuracy metres. For example, an Accuracy of 50 gives 5000 ms and 50 m. An
                // Accuracy that was never set gives zero for both.
                if (!CrossGeolocator.Current.IsListening)
                    await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromMilliseconds(Accuracy * 100), Accuracy);
            }
            catch (Exception ex)
            {
                LogAndTrack("Unable to start Monitoring Geo position: " + ex);
            }
        }

        /// <summary>
        /// Runs even when nothing is listening. It always resets DesiredAccuracy to 1000, and it
        /// clears the geofences and both position handlers, so the next Start has to register them
        /// again.
        /// </summary>
        public async void StopUpdatingGeoPosition()
        {
            try
            {
                CrossGeolocator.Current.DesiredAccuracy = 1000;
                if (CrossGeolocator.Current.IsListening)
                {
                    await CrossGeolocator.Current.StopListeningAsync();
                }
                UnregisterGeoFenceMonitoring();
                UnregisterUserPositionMonitoring();
                CrossGeolocator.Current.PositionError -= OnGeoPositionError;
            }
            catch (Exception ex)
            {
                LogAndTrack("Unable to stop Monitoring geo position: " + ex);
            }
        }

        public async void RegisterUserPositionMonitoring()
        {
            // An accuracy of 0 is requested with the default 5-second timeout. The result can be
            // null, and that null is still published to LannoLixImpl.CurrentUserPosition below.
            CurrentUserGeoPosition = await GetCurrentUserGeoPosition(0);
            if (!CrossGeolocator.Current.IsListening)
            {
                StartUpdatingGeoPosition();
            }

            LannoLixImpl.CurrentUserPosition = CurrentUserGeoPosition;
            // Removing before adding keeps repeated registrations from subscribing
            // OnUserPositionChanged more than once.
            CrossGeolocator.Current.PositionChanged -= OnUserPositionChanged;
            CrossGeolocator.Current.PositionChanged += OnUserPositionChanged;
        }

        public void UnregisterUserPositionMonitoring()
        {
            CrossGeolocator.Current.PositionChanged -= OnUserPositionChanged;
        }

        /// <summary>
        /// Rebuilds GeoFences from GpsLocations on every call and decides whether the map should
        /// follow the user. Following is enabled when any fence centre lies within
        /// AutoFollowUserDistanceInMeters of the current fix. For example, with a limit of 500 and
        /// one centre 320 m away, MapFollowUserPositionEnabled is raised.
        /// </summary>
        public async void RegisterGeoFenceMonitoring()
        {
            if (!HasGpsLocationsForPositioning())
            {
                UnregisterGeoFenceMonitoring();
                return;
            }
            // Clearing rather than replacing keeps the same dictionary instance, so
            // UpdateNearestGeoFence always iterates the current set.
            if (GeoFences == null)
                GeoFences = new Dictionary<string, GpsCircularRegion>();
            else
                GeoFences.Clear();

            var isUserPositionNearbyContent = false;
            LatLngPosition CurrentPosition = null;
            try
            {
                // A cached fix is reused; only when none exists is a new one requested, with a
                // 1-second timeout. Failures leave CurrentPosition null, and the follow-user check
                // then reports disabled.
                if (CurrentUserGeoPosition == null)
                    CurrentUserGeoPosition = await GetCurrentUserGeoPosition(0, 1000);

                if(CurrentUserGeoPosition != null)
                {
                    LannoLixImpl.CurrentUserPosition = CurrentUserGeoPosition;
                    CurrentPosition = new LatLngPosition(CurrentUserGeoPosition.Latitude, CurrentUserGeoPosition.Longitude);
                }
                    
            }
            catch
            {
            }
            
            foreach (var geo in GpsLocations)
            {
                // The fence radius comes from the location's metre value, and the identifier is
                // the location name. TriggerGeofenceDisplay and UpdateNearestGeoFence later use
                // that name to find the location again.
                var georeg = new GpsCircularRegion
                {
                    Identifier = geo.Name,
                    Radius = DistanceConvertion.FromMeters(geo.RadiusInMeter),
                    Center = new LatLngPosition(geo.Latitude, geo.Longitude)
                };

                if (CurrentPosition != null)
                {
                    try
                    {
                        var distance = georeg.Center.GetDistanceTo(CurrentPosition);
                        if (distance.TotalMeters <= AutoFollowUserDistanceInMeters && !isUserPositionNearbyContent)
                        {
                            isUserPositionNearbyContent = true;
                        }
                    }
                    catch (Exception) { }
                }

                if (!GeoFences.Keys.Contains(georeg.Identifier))
                {
                    GeoFences.Add(georeg.Identifier, georeg);
                }
            }

            // When fences exist, the follow status is raised and geofence updates are subscribed,
            // with removal before adding to avoid double handlers.
            if (GeoFences.Any())
            {
                if (isUserPositionNearbyContent)
                {
                    OnStatusChanged(PositionManagerStatusType.MapFollowUserPositionEnabled, "StartMonitoringGeoFence");
                }
                else
                {
                    OnStatusChanged(PositionManagerStatusType.MapFollowUserPositionDisabled, "StartMonitoringGeoFence");
                }

                if (!CrossGeolocator.Current.IsListening)
                {
                    StartUpdatingGeoPosition();
                }
                CrossGeolocator.Current.PositionChanged -= OnGeoFencePositionChanged;
                CrossGeolocator.Current.PositionChanged += OnGeoFencePositionChanged;
            }
            else
            {
                UnregisterGeoFenceMonitoring();
            }
        }

        /// <summary>
        /// Besides dropping the fences and the selected region, this resets UnknownBeaconCount, so
        /// counting toward the geofence fallback starts over.
        /// </summary>
        public void UnregisterGeoFenceMonitoring()
        {
            NearestGeoFenceRegion = null;
            if (GeoFences != null)
                GeoFences.Clear();
            UnknownBeaconCount = 0;
            CrossGeolocator.Current.PositionChanged -= OnGeoFencePositionChanged;
        }

        /// <summary>
        /// Acts only when there is no current display, it has no Type, or its Type casts to 1 or
        /// less; displays with higher Type values are never replaced from here. A selected fence is
        /// turned into a display by matching its identifier against GpsLocations by name. With no
        /// selected fence, an empty display is sent so that a geofence display the user has walked
        /// away from is cleared.
        /// </summary>
        public void TriggerGeofenceDisplay()
        {
            if (NearestDisplay?.Type == null || (int)NearestDisplay.Type <= 1)
            {
                if (NearestGeoFenceRegion != null)
                {
                    var Identifier = NearestGeoFenceRegion.Identifier;
                    GpsLocation geoLocation = null;
                    if(HasGpsLocationsForPositioning())
                        geoLocation = GpsLocations.Where(g => g.Name.Equals(Identifier)).FirstOrDefault();
                    if (geoLocation != null)
                    {
                        var display = new GuideDisplay(geoLocation);
                        if (OnDisplayChanged(display))
                        {
                            LogAndTrack("TriggeredGeofenceDisplay");
                            LannoLixImpl.CurrentUserPosition = CurrentUserGeoPosition;

                            // These two calls are made for their side effect of raising the
                            // enabled statuses; their return values are not used.
                            IsLocationServiceEnabled();
                            IsGPSLocationEnabled();
                        }
                    }
                }
                else if(NearestGeoFenceRegion == null)
                {
                    // This would be triggered if the user leaves gps area - ensure display is also removed
                    OnDisplayChanged(new GuideDisplay((string)null));
                }
            }
        }

        /// <summary>
        /// On iOS, fixes older than the moment the current fence was selected are ignored, so
        /// late-delivered updates cannot undo a newer selection.
        /// </summary>
        protected void OnGeoFencePositionChanged(object sender, PositionEventArgs args)
        {
            var position = args?.Position;
            if (position != null)
            {
                if (Device.RuntimePlatform.Equals("iOS") && NearestGeoFenceRegion != null)
                {
                    if (position.Timestamp < NearestGeoFenceRegion.Timestamp)
                        return;
                }

                UpdateNearestGeoFence(position);
            }
        }

        /// <summary>
        /// Measures the fix against every fence and publishes all the distances, with longitude as
        /// X and latitude as Y. It then picks the closest fence that contains the fix. The choice
        /// is committed only after the debounce and near-miss checks below.
        /// </summary>
        private void UpdateNearestGeoFence(Position position)
        {
            if (position == null || !HasGpsLocationsForPositioning()) return;

            GpsCircularRegion nearest = null;
            var positionCoordinates = new LatLngPosition(position.Latitude, position.Longitude);
            var isInNear = false;
            List<DisplayDistance> distances = new List<DisplayDistance>();
            foreach (var fence in GeoFences.Values)
            {
                var distance = fence.Center.GetDistanceTo(positionCoordinates);
                var display = GpsLocations.Where(g => g.Name.Equals(fence.Identifier)).FirstOrDefault();
                if (display != null)
                {
                    distances.Add(new DisplayDistance(new GuideDisplay(display), distance.TotalMeters));
                }
                // A fix counts as inside when its distance to the centre is at most the fence
                // radius, so a point exactly on the edge is inside.
                var isInFence = distance.TotalMeters <= fence.Radius.TotalMeters;
                if (isInFence)
                {
                    // Among fences that contain the user, the closest wins; ties go to the later
                    // fence. Its accuracy is stamped here, and its timestamp when it is not
                    // already the current nearest fence.
                    if (nearest == null || distance.TotalMeters <= nearest.Center.GetDistanceTo(positionCoordinates).TotalMeters)
                    {
                        nearest = fence;
                        if (nearest != NearestGeoFenceRegion)
                            nearest.Timestamp = DateTimeOffset.UtcNow;
                        nearest.Accuracy = position.Accuracy;
                    }
                }

                // Any centre within 100 m marks the fix as near, even when the fix is outside that
                // fence's radius.
                if (distance.TotalMeters <= 100)
                {
                    isInNear = true;
                }
            }
            OnDistancesChanged(distances, DateTime.UtcNow, position.Longitude, position.Latitude);

            //debounce NearestGeoFenceRegion
            if (NearestGeoFenceRegion != null)
            {
                // A fence's Timestamp is renewed only when a different fence wins, so this blocks
                // changes only during the first 5 seconds after a switch. For example, with fence
                // A selected at t=0 and the user inside B at t=3, the fix is ignored. At t=7, B is
                // stamped again and committed. Distances are still published during the blocked
                // period.
                var timeSinceLast = DateTimeOffset.UtcNow - NearestGeoFenceRegion.Timestamp;
                var deBounceSeconds = timeSinceLast.TotalSeconds;
                if (deBounceSeconds <= 5)
                    return;
            }

            // A fix within 100 m of some centre but inside no fence keeps the previous selection
            // instead of clearing it.
            if (isInNear && nearest == null)
                return;

            // A null nearest fence here means the user is away from all fences, and
            // TriggerGeofenceDisplay then clears the display.
            NearestGeoFenceRegion = nearest;
            TriggerGeofenceDisplay();

        }

        /// <summary>
        /// Tracks the user's latest fix for LannoLixImpl. On iOS it ignores fixes older than the
        /// one already stored.
        /// </summary>
        protected void OnUserPositionChanged(object sender, PositionEventArgs args)
        {
            if (args?.Position != null)
            {
                if (Device.RuntimePlatform.Equals("iOS") && CurrentUserGeoPosition != null)
                {
                    if (args.Position.Timestamp < CurrentUserGeoPosition.Timestamp)
                        return;
                }
                try
                {
                    LannoLixImpl.CurrentUserPosition = args.Position;
                    CurrentUserGeoPosition = args.Position;
                }
                catch (Exception e)
                {
                    LogAndTrack(String.Format("PositionManager.OnUserPositionChanged Error: {0}", e));
                }
            }
        }

        /// <summary>
        /// Only unavailable-position and unauthorised errors become statuses; every other
        /// geolocation error is ignored.
        /// </summary>
        protected void OnGeoPositionError(object sender, PositionErrorEventArgs args)
        {
            switch (args.Error)
            {
                case GeolocationError.PositionUnavailable:
                    // the operating system-level location service has determined that it cannot retrieve a position right now
                    OnStatusChanged(PositionManagerStatusType.NoGeolocationPositionAvailable, "Status");
                    break;
                case GeolocationError.Unauthorized:
                    // location permission has not been granted to platform
                    OnStatusChanged(PositionManagerStatusType.StatusGeolocationPermissionDenied, "Status");
                    break;
                default:
                    break;
            }
        }
   
        void BeaconManager_Error(object sender, BeaconManagerErrorEventArgs error)
        {
            switch (error.ErrorId)
            {
                // Each of these errors moves the count toward the geofence fallback before the
                // unlogged NoBeaconsRangedInRegion status is raised.
                case BeaconManagerErrors.MonitoredRegionCount:
                    CheckIfWeShouldLookForGeofenceInstead();
                    OnStatusChanged(PositionManagerStatusType.NoBeaconsRangedInRegion, "Status");
                    break;
                // Only a status is raised for this error; nothing is counted or changed.
                case BeaconManagerErrors.DidEnterRegion:
                    // we are configured to ranging
                    // we should not be configured to monitored (Android)
                    OnStatusChanged(PositionManagerStatusType.NoBeaoconsMonitored, "Status");

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Feeds ranged beacons to the positioner and shows the beacon the positioner reports as
        /// nearest. It then publishes the positioner's live distances. The beacons sequence is
        /// enumerated several times here.
        /// </summary>
        void BeaconManager_Ranged(object sender, IEnumerable<IBeacon> beacons)
        {
            // The projection is lazy, so the UUID parsing and sample building actually run inside
            // the try below, when Any and AddSamples enumerate it. A malformed UUID is therefore
            // caught and logged.
            var samples = beacons.Select(b => new RssiSample
            {
                Beacon = new Forum.Positioning.Beacon
                {
                    Uuid = new Guid(b.Uuid),
                    Major = b.Major,
                    Minor = b.Minor,
                    CalibratedReceivedPower = b.MeasuredPower
                },
                Time = b.LastPing,
                Rssi = b.Rssi
            });
            try
            {
                // A callback with at least one beacon resets the fallback count, so geofences are
                // brought back only after uninterrupted empty ranging.
                if (samples != null && samples.Any())
                    UnknownBeaconCount = 0;
                beaconPositioner?.AddSamples(samples);
            }
            catch (Exception)
            {
                LogAndTrack("LannoLix - Positioner Failed: Check beacon config,Client Beacon UUID,RSSI_MAP etc");
            }

            var nearest = beaconPositioner?.Nearest;
            if (nearest != null && HasBeaconsAndMajorForPositioning())
            {
                // The nearest beacon is matched to a configured beacon by Minor alone; Major is
                // not compared, and the first match wins.
                var beacon = Beacons.Where(b => b.Minor == nearest.Minor).FirstOrDefault();
                if (beacon != null)
                {
                    var display = new GuideDisplay(beacon);
                    if (OnDisplayChanged(display))
                    {
                        // A newly shown beacon display switches geofencing off. The event carries
                        // the minors of every beacon in this callback, not only the nearest one.
                        UnregisterGeoFenceMonitoring();
                        NearbyBeaconRangeChanged?.Invoke(this, new NearbyBeaconRangeChangedEventArgs(beacons.Select(b => b.Minor).ToList()));

                        IsLocationServiceEnabled();
                        IsBluetoothEnabled();
                    }
                }
            }

            // Each live edge links the phone and a beacon. Edges whose beacon has no configured
            // match are dropped, and a null positioner skips publishing.
            var distances = beaconPositioner?.LiveRssi.Select(edge => new DisplayDistance
            {
                Display = GetDisplayFromMeasurement(beaconPositioner, edge),
                Distance = edge.Value
            }).Where(dd => dd.Display != null).ToList();
            if (distances?.Count > 0)
            {
                // The timestamp is the LastPing of the first beacon in the sequence, converted to
                // UTC, or the current UTC time when the callback is empty.
                var mostRecent = beacons.FirstOrDefault();
                var timestamp = mostRecent == null ? DateTime.UtcNow : mostRecent.LastPing.ToUniversalTime();
                OnDistancesChanged(distances, timestamp);
            }
        }

        /// <summary>
        /// Fires the fallback exactly once, on the error that arrives when the count equals the
        /// platform threshold N, that is, the (N+1)th consecutive error. The count keeps rising
        /// past N, so later errors do not fire it again until a non-empty ranging callback or
        /// UnregisterGeoFenceMonitoring resets it.
        /// </summary>
        private void CheckIfWeShouldLookForGeofenceInstead()
        {
            if (UnknownBeaconCount == OnRuntimePlatformRangingFrequency())
            {
                UnknownBeaconCount++;
                RegisterGeoFenceMonitoring();
                NearbyBeaconRangeChanged?.Invoke(this, new NearbyBeaconRangeChangedEventArgs());
                // Clearing NearestDisplay lets TriggerGeofenceDisplay pass its type check and lets
                // the next beacon hit count as a change. RegisterGeoFenceMonitoring is async void
                // and may still be fetching a fix when the trigger runs.
                NearestDisplay = null;
                if (HasBeaconsAndMajorForPositioning())
                    UpdateSelectableBeaconsInPositioner();
                TriggerGeofenceDisplay();
            }
            else
            {
                UnknownBeaconCount++;
            }
        }

        /// <summary>
        /// Converts the empty-ranging threshold into ranging callbacks: iOS and other platforms use
        /// the constant as it is, and Android scales it by callbacks per second.
        /// </summary>
        private int OnRuntimePlatformRangingFrequency()
        {
            switch (Device.RuntimePlatform)
            {
                // iOS ranges once every second
                case "iOS":
                    return Constants.NO_BEACONS_RANGED_COUNT;

                // Android occurs much more often
                case "Android":
                    if ((LannoLixImpl.ForegroundScanInterval + LannoLixImpl.ForegroundWaitTime) > 0)
                    {
                        // The division is integral. A scan plus wait of 250 ms gives 1000 / 250 =
                        // 4, so the threshold becomes four times the constant. A sum above 1000 ms
                        // gives 0, and the constant is then returned unscaled.
                        var androidRangesOnceEvery = Constants.NO_BEACONS_RANGED_COUNT * (1000 / (LannoLixImpl.ForegroundScanInterval + LannoLixImpl.ForegroundWaitTime));
                        if(androidRangesOnceEvery>0)
                            return androidRangesOnceEvery;
                    }
                    return Constants.NO_BEACONS_RANGED_COUNT;


                default:
                    return Constants.NO_BEACONS_RANGED_COUNT;
            }
        }

        private GuideDisplay GetDisplayFromMeasurement(Positioner beaconPositioner, Edge<StatisticalValue> edge)
        {
            // Whichever end of the edge is not the phone is the beacon. It is matched to the
            // configuration by Minor, and null is returned when beacon positioning is unavailable
            // or nothing matches.
            var beacon = edge.From.Equals(beaconPositioner.Phone) ? edge.To : edge.From;
            Beacon b = null;
            if (HasBeaconsAndMajorForPositioning())
                b = Beacons.Where(b1 => b1.Minor == beacon.Minor).FirstOrDefault();
            if (b != null)
                return new GuideDisplay(b);
            return null;
        }

        /// <summary>
        /// Subscriber exceptions are caught and logged, so a failing DistancesChanged handler
        /// cannot stop ranging or geofence processing.
        /// </summary>
        private void OnDistancesChanged(IEnumerable<DisplayDistance> distances, DateTime time, double? positionX = null, double? positionY = null)
        {
            try
            {
                DistancesChanged?.Invoke(this, new DisplayDistancesChangedEventArgs
                {
                    Time = time,
                    Distances = distances,
                    PositionX = positionX,
                    PositionY = positionY
                });
            }
            catch (Exception e)
            {
                LogAndTrack(String.Format("PositionManager.OnDistancesChanged Error: {0}", e));
            }
        }

        /// <summary>
        /// Returns true only when a non-null display differs from NearestDisplay under
        /// GuideDisplay.Equals; callers run their follow-up work only on that true result.
        /// </summary>
        private bool OnDisplayChanged(GuideDisplay display)
        {
            if (display != null && !display.Equals(NearestDisplay))
            {
                LogAndTrack(String.Format("PositionManager.OnDisplayChanged({0})", display.DisplayedItemId));

                NearestDisplay = display;
                DisplayChanged?.Invoke(this, new NearestDisplayChangedEventArgs
                {
                    NearestDisplay = display
                });
                return true;
            }
            return false;
        }

        private void LogAndTrack(string what)
        {
            LannoLixImpl.TrackEventMessage(what);
        }

        /// <summary>
        /// Raises StatusBluetoothEnabled only when Bluetooth is on; it raises nothing when
        /// Bluetooth is off.
        /// </summary>
        public bool IsBluetoothEnabled()
        {
            if (DependencyService.Get<IAppDependencyService>().IsBluetoothEnabled(false))
            {
                OnStatusChanged(PositionManagerStatusType.StatusBluetoothEnabled, "IsBluetoothEnabled");
                return true;
            }
            else
                return false;
        }

        public bool IsLocationServiceEnabled()
        {
            // Counts as on only when both enabled and available.
            if (CrossGeolocator.Current.IsGeolocationEnabled && CrossGeolocator.Current.IsGeolocationAvailable)
            {
                OnStatusChanged(PositionManagerStatusType.GeolocationEnabled, "IsLocationServiceEnabled");
                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Like the other checks, it raises a status only for the enabled case and is also called
        /// just for that side effect.
        /// </summary>
        public bool IsGPSLocationEnabled()
        {
            if(DependencyService.Get<IAppDependencyService>().IsGPSLocationEnabled(false))
            {
                OnStatusChanged(PositionManagerStatusType.GeolocationGpsProviderEnabled, "IsGPSLocationEnabled");
                return true;
            }
            else
                return false;
            }

        /// <summary>
        /// Read by HasBeaconsAndMajorForPositioning, so it must be set before Start or the position
        /// setters for beacon ranging to begin.
        /// </summary>
        public void BeaconMajor(int? major)
        {
            Major = major;
        }

        /// <summary>
        /// Used by StartUpdatingGeoPosition as the desired accuracy, the listening distance in
        /// metres and, times 100, the listening interval in milliseconds.
        /// </summary>
        public void GeoLocationAccuracy(int accuracy)
        {
            Accuracy = accuracy;
        }

        /// <summary>
        /// Only Start reads this flag, to decide whether to call RegisterUserPositionMonitoring.
        /// </summary>
        public void UpdateUserPosition(bool followUser)
        {
            MonitorUserPosition = followUser;
        }
    }
}
