/*
 * Keeps a lock-guarded table of circular geofence regions and acts as the geofence plugin's
 * listener. AddGeofence builds each region, takes its notification text from an explicit message
 * or from the enter, stay and exit templates, and stores it by id. CheckGeofenceMonitoring later
 * hands the plugin every stored region whose radius meets the background threshold, or stops all
 * monitoring when background monitoring is off. Transitions reported by the plugin are optionally
 * logged into Events and then passed to HandleGeofenceResult, which matches the region id against
 * configured GPS locations to update the nearby state and show or hide a notification.
 */
using LannoLix.Common.Models;
using LannoLix.Models;
using LannoLix.Util.Helpers;
using Plugin.Geofence;
using Plugin.Geofence.Abstractions;
using System.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Plugin.CrossNotifications;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace LannoLix.Common.Helpers
{
	public class GeofenceHelper : IGeofenceListener
	{
		/// <summary>
		/// Replaced by a new source on each HandleGeofenceResult call; its token is passed to the
		/// configuration lookup.
		/// </summary>
		private CancellationTokenSource handleGeofenceResult;
		/// <summary>
		/// Regions added through AddGeofence, keyed by id; every access locks on this dictionary
		/// itself.
		/// </summary>
		Dictionary<string, GeofenceCircularRegion> GeoFences = new Dictionary<string, GeofenceCircularRegion>();
		/// <summary>
		/// Filled by OnRegionStateChanged only while TrackEvents is true, and cleared or pruned
		/// when monitoring stops.
		/// </summary>
		public ObservableCollection<Event> Events = new ObservableCollection<Event>();
		/// <summary>
		/// Backs DoMonitoringInBackground; because it starts as true, CheckGeofenceMonitoring
		/// restarts monitoring whenever the plugin is idle.
		/// </summary>
		bool StartMonitoring = true;

		String RegionName = string.Empty;

		string EnterMessage = string.Empty;
		string StayMessage = string.Empty;
		string ExitMessage = string.Empty;

		/// <summary>
		/// CheckGeofenceMonitoring skips regions below this radius, so with the default of 100 a
		/// region of radius 80 is never started by it.
		/// </summary>
		int MinRadiusForBackroundMonitoring =  100;
		int MinRadiusForForegroundMonitoring =  100;		
		int ThresholdSeconds =  10;

		public GeofenceHelper(){ }
		/// <summary>
		/// Casts whatever listener the plugin holds, so it throws InvalidCastException if a
		/// different IGeofenceListener type was registered.
		/// </summary>
		public static GeofenceHelper Instance => (GeofenceHelper)Plugin.Geofence.CrossGeofence.GeofenceListener;
		public bool DoMonitoringInBackground { get { return  StartMonitoring; } internal set { StartMonitoring = value; } }
		public string GeofenceRegionName { get { return RegionName; } set { RegionName = value; } }
		/// <summary>
		/// Underscores become spaces, so "Welcome_to_{0}" is stored as "Welcome to {0}"; the value
		/// must not be null because Contains is called on it.
		/// </summary>
		public string MessageGeofenceEnter { get { return EnterMessage; } set { EnterMessage = value; if (EnterMessage.Contains("_")) EnterMessage = EnterMessage.Replace("_", " "); } }
		public string MessageGeofenceStay { get { return StayMessage; } set { StayMessage = value; if (StayMessage.Contains("_")) StayMessage = StayMessage.Replace("_", " "); } }
		public string MessageGeofenceExit { get { return ExitMessage; } set { ExitMessage = value; if (ExitMessage.Contains("_")) ExitMessage = ExitMessage.Replace("_", " "); } }
		public int MonitorBackgroundRadiusThreshold { get { return MinRadiusForBackroundMonitoring; } set { MinRadiusForBackroundMonitoring = value; } }
		public int MonitorForegroundRadiusThresholds { get { return MinRadiusForForegroundMonitoring; } set { MinRadiusForForegroundMonitoring = value; } }
		public bool TrackEvents { get; set; }
		public int StayedInThresholdSeconds { get { return ThresholdSeconds; } set { ThresholdSeconds = value; } }
		public string LastError { get; internal set; }
		public float SmallestDisplacement { get { return CrossGeofence.SmallestDisplacement; } set { CrossGeofence.SmallestDisplacement = value; } }
		public bool RequestNotificationPermission { get { return CrossGeofence.RequestNotificationPermission; } set { CrossGeofence.RequestNotificationPermission = value; } }
		public bool RequestLocationPermission { get { return CrossGeofence.RequestLocationPermission; } set { CrossGeofence.RequestLocationPermission = value; } }
		public IReadOnlyDictionary<string, GeofenceCircularRegion> Regions => CrossGeofence.Current.Regions;
		public IReadOnlyDictionary<string, GeofenceResult> GeofenceResults => CrossGeofence.Current.GeofenceResults;
		public bool IsMonitoring => CrossGeofence.Current.IsMonitoring;
		public bool IsInitilized => CrossGeofence.IsInitialized;
		public GeofenceLocation LastKnownLocation => CrossGeofence.Current.LastKnownLocation;
		public void OnLocationEnabled(Action<bool> action) => Plugin.Geofence.CrossGeofence.Current.IsLocationEnabled(action);

		/// <summary>
		/// Builds a region and stores it under id, replacing any earlier one; the plugin monitors
		/// it only once startMonitoring is true or CheckGeofenceMonitoring runs.
		/// </summary>
		public void AddGeofence(string id, double lat, double lon, double radius = 100d, string Name = "",
			string ExplicitMessage = "", GeofenceTransition ExplicitTransition = GeofenceTransition.Stayed, bool notification = false, int DwellingInSeconds = 600, bool startMonitoring = false)
		{
			lock (GeoFences)
			{
				if (ExplicitMessage.Contains("_")) ExplicitMessage = ExplicitMessage.Replace("_", " ");
				if (string.IsNullOrWhiteSpace(Name))
				{
					Name = id;
				}
				if (Name.Contains("_")) Name = Name.Replace("_", " ");

				// An explicit message overrides all three templates, and "{0}" is filled with
				// Name, which falls back to id: with EnterMessage "Welcome to {0}", no Name and id
				// "Main_Hall", the entry text is "Welcome to Main Hall".
				var EnterText = !string.IsNullOrWhiteSpace(ExplicitMessage) ? ExplicitMessage : EnterMessage;
				if (EnterText.Contains("{0}")) EnterText = string.Format(EnterText, Name);
				var StayText = !string.IsNullOrWhiteSpace(ExplicitMessage) ? ExplicitMessage : StayMessage;
				if (StayText.Contains("{0}")) StayText = string.Format(StayText, Name);
				var ExitText = !string.IsNullOrWhiteSpace(ExplicitMessage) ? ExplicitMessage : ExitMessage;
				if (ExitText.Contains("{0}")) ExitText = string.Format(ExitText, Name);

				var circularRegion = new GeofenceCircularRegion(id, lat, lon, radius, true, true, false, true, true, true, true, true);

				// Every branch asks the plugin for entry, stay and exit callbacks; the transition
				// only decides which notification is shown and carries text, and the dwell time is
				// set only for Stayed and All.
				switch (ExplicitTransition)
				{
					case GeofenceTransition.Entered:
						circularRegion.NotifyOnEntry = true;
						circularRegion.NotifyOnStay = true;
						circularRegion.NotifyOnExit = true;
						circularRegion.ShowEntryNotification = notification;
						circularRegion.ShowStayNotification = false;
						circularRegion.ShowExitNotification = false;
						circularRegion.NotificationEntryMessage = EnterText;
						break;
					case GeofenceTransition.Stayed:
						circularRegion.NotifyOnEntry = true;
						circularRegion.NotifyOnStay = true;
						circularRegion.NotifyOnExit = true;
						circularRegion.ShowEntryNotification = false;
						circularRegion.ShowStayNotification = notification;
						circularRegion.ShowExitNotification = false;
						circularRegion.NotificationStayMessage = StayText;
						circularRegion.StayedInThresholdDuration = TimeSpan.FromSeconds(DwellingInSeconds);
						break;
					case GeofenceTransition.Exited:
						circularRegion.NotifyOnEntry = true;
						circularRegion.NotifyOnStay = true;
						circularRegion.NotifyOnExit = true;
						circularRegion.ShowEntryNotification = false;
						circularRegion.ShowStayNotification = false;
						circularRegion.ShowExitNotification = notification;
						circularRegion.NotificationExitMessage = ExitText;
						break;
					case GeofenceTransition.All:
						circularRegion.NotifyOnEntry = true;
						circularRegion.NotifyOnStay = true;
						circularRegion.NotifyOnExit = true;
						circularRegion.ShowEntryNotification = notification;
						circularRegion.ShowStayNotification = notification;
						circularRegion.ShowExitNotification = notification;
						circularRegion.NotificationEntryMessage = EnterText;
						circularRegion.NotificationStayMessage = StayText;
						circularRegion.NotificationExitMessage = ExitText;
						circularRegion.StayedInThresholdDuration = TimeSpan.FromSeconds(DwellingInSeconds);
						break;
					default:
						circularRegion.NotifyOnEntry = true;
						circularRegion.NotifyOnStay = true;
						circularRegion.NotifyOnExit = true;
						circularRegion.ShowEntryNotification = false;
						circularRegion.ShowStayNotification = false;
						circularRegion.ShowExitNotification = false;
						break;
				}

				if (GeoFences.ContainsKey(id))
				{
					GeoFences[id] = circularRegion;
				}
				else
				{
					GeoFences.Add(id, circularRegion);
				}

				if (startMonitoring)
					Plugin.Geofence.CrossGeofence.Current.StartMonitoring(circularRegion);
			}
		}

		/// <summary>
		/// A missing id leaves the table unchanged, but StopMonitoring is still called by default,
		/// so the plugin drops the region either way.
		/// </summary>
		public void RemoveGeofence(string id, bool stopMonitoring = true)
		{
			lock (GeoFences)
			{
				if (GeoFences.ContainsKey(id))
				{
					GeoFences.Remove(id);
				}

				if (stopMonitoring)
					Plugin.Geofence.CrossGeofence.Current.StopMonitoring(id);
			}
		}

		/// <summary>
		/// A null or empty list does nothing, and plugin exceptions land in LastError instead of
		/// propagating.
		/// </summary>
		void StartMonitoringAllGeofenceRegions(List<GeofenceCircularRegion> list)
		{
			try
			{
				if (list != null && list.Any())
				{
					Plugin.Geofence.CrossGeofence.Current.StartMonitoring(list);

					var Ids = string.Join(",", list?.Select(C => C.Id).ToArray());
				}
			}
			catch (Exception ex)
			{
				LastError = ex.Message;
			}
		}

		public void StopMonitoringGeofence(string identifier)
		{
			CrossGeofence.Current.StopMonitoring(identifier);
		}

		public void RemoveAllGeofence()
		{
			lock (GeoFences)
			{
				GeoFences.Clear();
				StopMonitoringAllGeofenceRegions();
			}
		}

		/// <summary>
		/// Does nothing unless the plugin is initialized and monitoring; a null or empty list stops
		/// every region, otherwise only the listed ids.
		/// </summary>
		public void StopMonitoringAllGeofenceRegions(List<string> list = null)
		{
			try
			{
				if (CrossGeofence.IsInitialized && CrossGeofence.Current.IsMonitoring)
				{
					if (list != null && list.Any())
					{
						Plugin.Geofence.CrossGeofence.Current.StopMonitoring(list);
					}
					else
					{
						Plugin.Geofence.CrossGeofence.Current.StopMonitoringAllRegions();
					}
				}
			}
			catch (Exception ex)
			{
				LastError = ex.Message;
			}
		}


		#region Custom Event handling

		public event GeofenceChanged OnGeofenceChangedHandler;
		public delegate void GeofenceChanged(object sender, GeofenceChangedEventArgs args);

		/// <summary>
		/// Scans the invocation list so the same delegate (same target and method) is not
		/// subscribed twice and fired twice per event.
		/// </summary>
		public void RegisterEventHandler(GeofenceChanged newHandler)
		{
			var Added = false;
			if (OnGeofenceChangedHandler != null)
			{
				foreach (GeofenceChanged existingHandler in OnGeofenceChangedHandler.GetInvocationList())
				{
					if (existingHandler == newHandler)
					{
						Added = true;
					}
				}
			}

			if (!Added)
				OnGeofenceChangedHandler += newHandler;
		}

		public void UnregisterEventHandler(GeofenceChanged newHandler)
		{
			var BeenRemoved = false;
			if (OnGeofenceChangedHandler != null)
			{
				foreach (GeofenceChanged existingHandler in OnGeofenceChangedHandler.GetInvocationList())
				{
					if (existingHandler == newHandler)
					{
						BeenRemoved = true;
					}
				}
			}

			if (BeenRemoved)
				OnGeofenceChangedHandler -= newHandler;
		}

		public class GeofenceChangedEventArgs : EventArgs
		{
			public GeofenceResult GeofenceResult { get; set; }
		}


		public event LocationChanged OnLocationChangedHandler;
		public delegate void LocationChanged(object sender, LocationChangedEventArgs args);

		public class LocationChangedEventArgs : EventArgs
		{
			public GeofenceLocation LocationResult { get; set; }
		}


		#endregion

		#region IGeofenceListener

		public void OnMonitoringStarted(string region)
		{
		}

		/// <summary>
		/// Clears the event log regardless of TrackEvents.
		/// </summary>
		public void OnMonitoringStopped()
		{
			Events.Clear();
		}

		/// <summary>
		/// Matches by substring of the event description, which is the result's ToString, so
		/// identifier "A1" also removes events whose text contains "A10"; ToList takes a snapshot
		/// so removal during the loop is allowed.
		/// </summary>
		public void OnMonitoringStopped(string identifier)
		{
			if (TrackEvents)
			{
				foreach (var ev in Events.ToList())
				{
					if (ev.Description.Contains(identifier))
					{
						Events.Remove(ev);
					}
				}
			}
		}

		public void OnError(string error)
		{
			LastError = error;
		}

		public void OnRegionStateChanged(GeofenceResult result)
		{
			if (TrackEvents)
			{
				// Exit events carry the last exit time and all other transitions the last enter
				// time; the new Id is the current count plus one, for example 4 when three events
				// are held.
				var date = result.Transition == GeofenceTransition.Exited ? result.LastExitTime : result.LastEnterTime;

				var ev = new Event
				{
					Date = date.HasValue ? date.ToString() : null,
					Id = Events.Count + 1,
					Description = result.ToString()
				};
				Events.Add(ev);
			}
			// Called whether or not events are tracked.
			HandleGeofenceResult(result);
		}
		#endregion

		#region IGeofenceListener

		public void OnAppStarted()
		{
		}


		/// <summary>
		/// Returns early unless the plugin is initialized and location permission is granted. If
		/// background monitoring is off but the plugin is monitoring, everything stops. Otherwise
		/// regions are (re)started when the plugin is idle or force is true; for example,
		/// DoMonitoringInBackground true with IsMonitoring false gives ReStartMonitoring true.
		/// </summary>
		public async void CheckGeofenceMonitoring(bool force = false)
		{
			if (!await IsReady())
				return;

			var ReStartMonitoring = DoMonitoringInBackground && !IsMonitoring;

			LannoLixImpl.ShowDebugMessage($"monitor geofence: {DoMonitoringInBackground} , Is monitoring: {IsMonitoring} , Restart monitoring: { ReStartMonitoring } Force Start: {force}",Constants.DEBUG_FLAGS.Geofence);

			if (!DoMonitoringInBackground && IsMonitoring)
			{
				StopMonitoringAllGeofenceRegions();
			}
			else if (ReStartMonitoring | force)
			{
				// Qualifying regions are copied under the lock, and the plugin call happens after
				// the lock is released.
				List<GeofenceCircularRegion> monitor = new List<GeofenceCircularRegion>();
				lock (GeoFences)
				{
					foreach (var geo in GeoFences.Values)
					{
						if (geo.Radius >= MinRadiusForBackroundMonitoring)
						{
							monitor.Add(geo);
						}
					}
				}

				StartMonitoringAllGeofenceRegions(monitor);

				 LannoLixImpl.ShowDebugMessage($"Started Monitoring {monitor.Count} Geofence in background", Constants.DEBUG_FLAGS.Geofence);
			}
		}

		public void OnLocationChanged(GeofenceLocation location)
		{
			OnLocationChangedHandler?.Invoke(this, new GeofenceHelper.LocationChangedEventArgs
			{
				LocationResult = location
			});
		}

		/// <summary>
		/// Region ids must equal a configured GPS location's Name to match. Entered marks the
		/// location as nearby and shows its notification; Stayed only marks it nearby. Exited hides
		/// the notification but clears the nearby state only if it still points at this location.
		/// Returns true whenever the configuration has any GPS locations, even with no match.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> HandleGeofenceResult(GeofenceResult result)
		{
			var venueId = Settings.IsOrganizationApp ? null : Settings.AppConfigSelectedId;

			handleGeofenceResult = new CancellationTokenSource();
			var RootGuideConfig = await LannoLixImpl.GetConfigurationForAllVenues("HandleGeofenceResult", handleGeofenceResult.Token);
			if (RootGuideConfig?.GpsLocations != null && (RootGuideConfig?.GpsLocations?.Any() == true))
			{
				var geo = RootGuideConfig.GpsLocations.FirstOrDefault(x => x.Name.Equals(result.RegionId));
				if (geo != null) 
				switch (result.Transition)
				{
					case GeofenceTransition.Entered:
						LannoLixImpl.UpdateNearbyCheck(geo.VenueId, geo.Id);
							await LannoLixImpl.ShowNotification(new GuideDisplay(geo));

							break;
						case GeofenceTransition.Exited:
						if (Settings.NearbyVenueId == geo.VenueId && Settings.NearbyDisplayId == geo.Id)
						{
							//only clear nearby display is it is set to this id - someone may have changed screens!...
							LannoLixImpl.UpdateNearbyCheck(null, null); // clear the nearby status
						}
						LannoLixImpl.HideNotification(new GuideDisplay(geo),false);

						break;
						case GeofenceTransition.Stayed:
						LannoLixImpl.UpdateNearbyCheck(geo.VenueId, geo.Id);
						break;
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// Location permission is checked only after initialization is confirmed.
		/// </summary>
		async System.Threading.Tasks.Task<bool> IsReady()
		{
			var ready = this.IsInitilized;
			if (ready)
				ready = await CrossPermissions.Current
					.CheckPermissionStatusAsync(Permission.Location) == PermissionStatus.Granted;
			return ready;

		}

		public void ShowNotification(Plugin.Geofence.Abstractions.GeofenceResult result, bool IsMainTread)
		{
			var builder = new BaseNotification(100, NotificationType.Silent);

			// Cancelling id 100 first keeps at most one of these silent notifications visible.
			CrossPlatformNotifications.Current.Cancel(100, NotificationType.Silent);

			var notification = builder.SetTitle($"On Main Thread: {IsMainTread}").SetBody($"{result.ToString()}");
			
			CrossPlatformNotifications.Current.Show(notification);
			
		}
		#endregion
	}
}
