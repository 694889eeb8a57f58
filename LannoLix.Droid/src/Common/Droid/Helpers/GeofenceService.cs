/*
 * An Android service whose lifecycle callbacks only pass status text to a private logging method,
 * alongside a static entry point that initializes the geofence plugin with the shared helper type
 * at balanced power priority.
 */
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Plugin.Geofence;
using Plugin.Geofence.Abstractions;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace LannoLix.Common.Droid.Helpers
{
    [Service]
    public class GeofenceService : Service
    {
        public override void OnCreate()
        {
            base.OnCreate();
            this.LogAndTrack("Geofence Service - Created");
        }

        public static void InitializeGeofence()
        {
            CrossGeofence.Initialize<LannoLix.Common.Helpers.GeofenceHelper>(GeofencePriority.BalancedPower);                       
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            this.LogAndTrack("Geofence Service - Started");
            // Sticky asks Android to recreate the service after killing it, calling this again
            // with a null intent.
            return StartCommandResult.Sticky;
        }

        public override Android.OS.IBinder OnBind(Intent intent)
        {
            this.LogAndTrack("Geofence Service - Binded");
            // Returning null means clients cannot bind; the service can only be started.
            return null;
        }

        public override void OnDestroy()
        {
            this.LogAndTrack("Geofence Service - Destroyed"); 

            base.OnDestroy();
        }

        private void LogAndTrack(string what)
        {
        }
    }
}
