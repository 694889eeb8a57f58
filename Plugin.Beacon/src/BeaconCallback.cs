/*
 * Adapts the library's Java-side notifier and consumer interfaces to four .NET delegates handed in
 * by the owner. Each library event is forwarded unchanged to the matching delegate, and is skipped
 * when that delegate is null. Service binding and unbinding go through the application context
 * rather than an activity. Region state determinations are accepted and dropped, so only enter,
 * exit, ranging and service-connect events travel on.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using AltBeaconOrg.BoundBeacon;

namespace Plugin.Beacon
{
    public class BeaconCallback : Java.Lang.Object, IRangeNotifier, IMonitorNotifier, IBeaconConsumer
    {
        readonly Action<global::AltBeaconOrg.BoundBeacon.Region> enterRegion;
        readonly Action<global::AltBeaconOrg.BoundBeacon.Region> exitRegion;
        readonly Action<ICollection<global::AltBeaconOrg.BoundBeacon.Beacon>, Region> ranged;
        readonly Action connected;
        public Context ApplicationContext => Android.App.Application.Context;

        public BeaconCallback(
            Action<global::AltBeaconOrg.BoundBeacon.Region> enterRegion,
            Action<global::AltBeaconOrg.BoundBeacon.Region> exitRegion,
            Action<ICollection<global::AltBeaconOrg.BoundBeacon.Beacon>, Region> ranged,
            Action connected)
        {
            this.enterRegion = enterRegion;
            this.exitRegion = exitRegion;
            this.ranged = ranged;
            this.connected = connected;
        }

        /// <summary>
        /// The library calls this when it binds this consumer; the result is whatever the
        /// application context's BindService reports.
        /// </summary>
        public bool BindService(Intent intent, IServiceConnection serviceConnection, [GeneratedEnum] Bind flags)
        {
            return Android.App.Application.Context.BindService(intent, serviceConnection, flags);
        }

        public void DidDetermineStateForRegion(int state, Region region)
        {
        }

        public void DidEnterRegion(global::AltBeaconOrg.BoundBeacon.Region region)
        {
            this.enterRegion?.Invoke(region);

        }

        public void DidExitRegion(global::AltBeaconOrg.BoundBeacon.Region region)
        {
            this.exitRegion?.Invoke(region);
        }

        public void DidRangeBeaconsInRegion(ICollection<global::AltBeaconOrg.BoundBeacon.Beacon> beacons, Region region)
        {
            this.ranged?.Invoke(beacons, region);
        }

        /// <summary>
        /// Fires once the library's service is bound; the owner uses it to mark itself connected
        /// and release its waiting bind.
        /// </summary>
        public void OnBeaconServiceConnect()
        {
            this.connected?.Invoke();
        }

        public void UnbindService(IServiceConnection serviceConnection)
        {
            Android.App.Application.Context.UnbindService(serviceConnection);
        }
    }
}
