/*
 * Android application object that sets up process-wide behaviour at startup and routes background
 * beacon region events to shared code. OnCreate registers the object for activity lifecycle
 * callbacks, sends three unhandled-exception events to one logger, starts the geofence service,
 * and passes a callback to the beacon manager that later creates the background monitoring region.
 * The lifecycle callbacks keep CrossCurrentActivity set to the latest activity. The region enter
 * and exit callbacks read that activity and pass an event on only when none is recorded.
 * OnTrimMemory clears the image cache and forces garbage collection at certain memory-pressure
 * levels.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using AltBeaconOrg.BoundBeacon;
using FFImageLoading;
using LannoLix.Common.Droid;
using LannoLix.Common.Droid.Helpers;
using Java.Net;
using Microsoft.AppCenter.Analytics;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using Exception = System.Exception;
using File = Java.IO.File;
using Region = AltBeaconOrg.BoundBeacon.Region;
using Uri = System.Uri;

namespace LannoLix.Droid
{
	/// <summary>
	/// Implements IBootstrapNotifier so a RegionBootstrap created with this object delivers region
	/// enter, exit and state callbacks here.
	/// </summary>
	[Application]
	public class MainApplication : Application, Application.IActivityLifecycleCallbacks, IBootstrapNotifier
	{
		public MainApplication ()
		{
		}

		public MainApplication (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Stays false until the first DidEnterRegion after the process starts, and never goes back
		/// to false.
		/// </summary>
		private bool haveDetectedBeaconsSinceBoot = false;
		private Region backgroundRegion;
		private RegionBootstrap regionBootstrap;

		/// <summary>
		/// Assigned in OnCreate; StartService and StopService use it, so calling them before
		/// OnCreate runs would dereference null.
		/// </summary>
		public static Context AppContext;

		public override void OnCreate ()
		{
			base.OnCreate ();
			RegisterActivityLifecycleCallbacks (this);

			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

			// Must come before StartService on the next lines, which reads AppContext.
			AppContext = ApplicationContext;
			GeofenceService.InitializeGeofence ();
			StartService ();

			Resources.GetString (Resource.String.debugKey);

			// The beacon manager gets MonitorBeaconsInBackground as a callback and may call it
			// later with a region id and UUID.
			LannoLixAndroid.InitializeBeaconManager (MonitorBeaconsInBackground);
				
			StartPushService ();
		}

		static void AndroidEnvironment_UnhandledExceptionRaiser (object sender, Android.Runtime.RaiseThrowableEventArgs e)
		{
			LogUnhandledException (new Exception ("AndroidEnvironment.UnhandledExceptionRaiser Event", e.Exception));
		}

		private static void TaskScheduler_UnobservedTaskException (object sender, UnobservedTaskExceptionEventArgs e)
		{
			LogUnhandledException (new Exception ("TaskScheduler.UnobservedTaskException Event", e.Exception));
		}

		private static void CurrentDomain_UnhandledException (object sender, UnhandledExceptionEventArgs e)
		{
			// The `as` cast yields a null inner exception when the thrown object is not an
			// Exception, but the wrapper still carries the event name.
			LogUnhandledException (new Exception ("AppDomain.CurrentDomain.UnhandledException Event", e.ExceptionObject as Exception));
		}

		/// <summary>
		/// Each handler wraps the original exception, so the argument here is never null. The empty
		/// catch stops a failure while logging from raising a further unhandled exception.
		/// </summary>
		internal static void LogUnhandledException (Exception exception)
		{
			try {
                var errorMessage = String.Format("Time: {0}\r\nError: Unhandled Exception\r\n{1}", DateTime.Now, exception.ToString());
				Log.Error ("Crash Report", errorMessage);
				Analytics.TrackEvent (exception.Message);
			} catch {
				// just suppress any error logging exceptions
			}
		}

		/// <summary>
		/// If either argument is blank, nothing changes and any earlier bootstrap keeps running.
		/// </summary>
		private void MonitorBeaconsInBackground(string id, string uuid) {
			if (!string.IsNullOrWhiteSpace(id) && !string.IsNullOrWhiteSpace(uuid)) {
				// Major and minor are null, so the region matches any beacon with this UUID.
				backgroundRegion = new Region(id, Identifier.Parse(uuid), null, null);
				// The plugin's manager registers the iBeacon layout the bootstrap needs to hear the region.
				var beaconManager = Plugin.Beacon.CrossBeaconManager.Instance;
				// Disables the previous bootstrap before replacing it, so an earlier region is not
				// left registered alongside the new one.
				regionBootstrap?.Disable();
				regionBootstrap = new RegionBootstrap(this, backgroundRegion);
			}
		}

		/// <summary>
		/// Using the Android constants: level 15 (RunningCritical) clears the cache and forces a
		/// full collection. Level 80 (Complete) matches both of the last two blocks. Level 20
		/// (UiHidden) and level 5 trigger nothing.
		/// </summary>
		public override void OnTrimMemory ([Android.Runtime.GeneratedEnum] TrimMemory level)
		{
			//https://docs.microsoft.com/en-us/xamarin/android/app-fundamentals/memory-perf-best-practices#constants
			if ((int)level >= 10 && (int)level <= 15) {
				Analytics.TrackEvent ("OnTrimMemory: " + level.ToString () + " - ImageService InvalidateMemoryCache");
				ImageService.Instance.InvalidateMemoryCache ();
			}

			if (level == TrimMemory.RunningCritical) {
				Analytics.TrackEvent ("OnTrimMemory: " + level.ToString () + " - GC Collect Max");
				// CompactOnce makes the next full blocking collection compact the large object
				// heap, after which the setting reverts.
				global::System.Runtime.GCSettings.LargeObjectHeapCompactionMode = global::System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
				GC.Collect (GC.MaxGeneration, GCCollectionMode.Forced);
			}

			if ((int)level >= 40) {
				Analytics.TrackEvent ("OnTrimMemory: " + level.ToString () + " - ImageService InvalidateMemoryCache");
				ImageService.Instance.InvalidateMemoryCache ();
			}

			if ((int)level >= 60) {
				Analytics.TrackEvent ("OnTrimMemory: " + level.ToString () + " - GC Collect Max");
				global::System.Runtime.GCSettings.LargeObjectHeapCompactionMode = global::System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
				GC.Collect (GC.MaxGeneration, GCCollectionMode.Forced);
			}
			base.OnTrimMemory (level);
		}

		#region Lifecycle

		public override void OnTerminate ()
		{
			base.OnTerminate ();
			UnregisterActivityLifecycleCallbacks (this);
		}

		public void OnActivityCreated (Activity activity, Bundle savedInstanceState)
		{
			// Created, started and resumed all overwrite the current activity; no callback here
			// clears it.
			CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivityDestroyed (Activity activity)
		{
		}

		public void OnActivityPaused (Activity activity)
		{
		}

		public void OnActivityResumed (Activity activity)
		{
			CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivitySaveInstanceState (Activity activity, Bundle outState)
		{
		}

		public void OnActivityStarted (Activity activity)
		{
			CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivityStopped (Activity activity)
		{
		}
		#endregion

		#region Push Geofencing Service

	    public static void StartService()
		{
			// On API 26 and later the method does nothing. Below that it starts the service and
			// cancels any alarm matching a PendingIntent for the same service with request code 0.
			if(Build.VERSION.SdkInt < BuildVersionCodes.O){
				AppContext.StartService(new Intent(AppContext, typeof(GeofenceService)));
				if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) {
					var intent = PendingIntent.GetService (AppContext, 0, new Intent (AppContext, typeof (GeofenceService)), 0);
					var manager = AppContext.GetSystemService (AlarmService) as AlarmManager;
					manager.Cancel (intent);
				}
			}
		}

		/// <summary>
		/// Mirrors StartService: same version check and alarm cancellation, but stops the service.
		/// </summary>
		public static void StopService()
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.O) {
				AppContext.StopService(new Intent(AppContext, typeof(GeofenceService)));
				if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) {
					var intent = PendingIntent.GetService(AppContext, 0, new Intent(AppContext, typeof(GeofenceService)), 0);
					var manager = AppContext.GetSystemService(AlarmService) as AlarmManager;
					manager.Cancel(intent);
				}
			}
		}

		#endregion

		#region Push Notification Service

		/// <summary>
		/// Called from OnCreate; both push methods have empty bodies.
		/// </summary>
		public static void StartPushService()
		{
		}

		public static void StopPushService()
		{
		}

		#endregion

		#region Background Monitoring
		public void DidDetermineStateForRegion (int state, Region region)
		{
		}

		public void DidEnterRegion (Region region)
		{
			// On the first entry, the event is forwarded only when no activity exists. The flag is
			// still set, so every later entry takes the else branch.
			if (haveDetectedBeaconsSinceBoot == false)
			{
				LannoLixAndroid.ShowDebugMessage ($"BeaconBackground boot enter.");
				if (CrossCurrentActivity.Current.Activity == null)
				{
					HandleBackgroundBeaconRegionResult (region, true);
				}
				haveDetectedBeaconsSinceBoot = true;
			}
			else
			{
				if (CrossCurrentActivity.Current.Activity != null)
				{
					// If the app is inthe foreground, Ignore enter/exit events
					// On android, monitoring will switch from the background detector to the forground one
					LannoLixAndroid.ShowDebugMessage ($"BeaconBackground did enter region.");
				}
				else
				{
					HandleBackgroundBeaconRegionResult (region, true);
				}
			}
		}

		public void DidExitRegion (Region region)
		{
			LannoLixAndroid.ShowDebugMessage ($"BeaconBackground did exit region.");

			// Exits are forwarded only when no activity is recorded, matching the enter handling.
			if (CrossCurrentActivity.Current.Activity == null)
			{
				HandleBackgroundBeaconRegionResult (region, false);
			}
		}

		/// <summary>
		/// Because this is async void, callers cannot observe failures, so the catch reports them
		/// as a debug message instead.
		/// </summary>
		public async void HandleBackgroundBeaconRegionResult (Region region, bool entering)
		{
			try {
				// A process started for the region has no activity, so Forms is not started yet;
				// the shared code needs it.
				Forms.Init (this, null);
				var id = region.UniqueId;
				// A missing Id1 passes a null UUID; Id2 and Id3 become nullable major and minor
				// values in the same way.
				var uuid = region.Id1 == null ? null : region.Id1.ToUuid ().ToString ();

				var handled = await LannoLixAndroid.HandleBackgroundBeaconRegionResult (id, uuid,
					(ushort?)region.Id2?.ToInt (),
					(ushort?)region.Id3?.ToInt (),
					entering);

				LannoLixAndroid.ShowDebugMessage ($"Beacon was handled by Shared Code {handled}");
			} catch (Exception e) {
				LannoLixAndroid.ShowDebugMessage (e.Message);
			}
		}
		#endregion
	}
}
