/*
 * Keeps a wired-plug flag and a Bluetooth flag, and writes their OR to
 * LannoLixAndroid.IsAudioHeadsetConnected after each change. Start seeds the Bluetooth flag from
 * the adapter's profile states. It then registers for three broadcasts and feeds each returned
 * intent through HandleIntent, the same path OnReceive uses. A Bluetooth connect event does not
 * set the flag directly: it starts a timer that polls the output devices until an A2DP route
 * appears.
 */
using System;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace LannoLix.Common.Droid
{
    /// <summary>
    /// Tracks wired plug and Bluetooth audio connections and publishes their combined state to
    /// LannoLixAndroid.IsAudioHeadsetConnected.
    /// </summary>
    public class AudioHeadsetManager : BroadcastReceiver
    {
        /// <summary>
        /// Polling timer created on a Bluetooth connect event and disposed once an A2DP output is
        /// found.
        /// </summary>
        private Timer bluetoothConnectedTimer;
        private bool bluetoothConnected = false;
        private bool plugConnected = false;
        private AudioManager audioManager;

        public void Start(Context context) 
        {
            // Seeds the published value from Bluetooth alone, since the plug state is not yet
            // known.
            LannoLixAndroid.IsAudioHeadsetConnected = bluetoothConnected = IsBluetoothHeadsetConnected() ;

            // For a sticky broadcast, RegisterReceiver returns the last one sent, so the current
            // state is applied at once. Otherwise it returns null, which HandleIntent ignores.
            HandleIntent(context.RegisterReceiver(this, new IntentFilter (AudioManager.ActionHeadsetPlug)));
            HandleIntent(context.RegisterReceiver(this, new IntentFilter (BluetoothHeadset.ActionConnectionStateChanged)));
            HandleIntent(context.RegisterReceiver(this, new IntentFilter (BluetoothAdapter.ActionStateChanged)));
            audioManager = (AudioManager)context.GetSystemService(Context.AudioService);
        }

        public void Stop(Context context)
        {
            try
            {
                // Any exception, for instance from a receiver that was never registered, is
                // swallowed.
                context.UnregisterReceiver(this);
            }
            catch (Exception) {}
        }

        public override void OnReceive(Context context, Intent intent)
        {
            HandleIntent (intent);
        }

        private void HandleIntent(Intent intent)
        {
            if (intent == null) 
            {
                return;
            }

            if (AudioManager.ActionHeadsetPlug.Equals (intent.Action))
            {
                // The extra is 0 for unplugged and 1 for plugged. The default of -1 matches
                // neither case, so the flag keeps its value.
                int state = intent.GetIntExtra ("state", -1);
                switch (state)
                {
                    case 0:
                        plugConnected = false;
                        break;
                    case 1:
                        plugConnected = true;
                        break;
                }
            } 
            else if (BluetoothHeadset.ActionConnectionStateChanged.Equals (intent.Action))
            {
                ProfileState state = (ProfileState)intent.GetIntExtra ("android.bluetooth.profile.extra.STATE", 0);
                // Transitional states such as connecting match no case and leave the flag
                // unchanged.
                switch (state)
                {
                    case ProfileState.Disconnected:
                        bluetoothConnected = false;
                        break;
                    case ProfileState.Connected:
                        bluetoothConnectedTimer?.Dispose ();
                        bluetoothConnectedTimer = null;
                        // The state argument is the flag's value at this moment, so the callback
                        // scans only if Bluetooth was not already connected. The first check comes
                        // after 1100 ms, then every 2000 ms.
                        bluetoothConnectedTimer = new Timer (UpdateBluetoothAudioRouteStatus, bluetoothConnected, 1100, 2000);
                        break;
                }
            } 
            else if (BluetoothAdapter.ActionStateChanged.Equals (intent.Action))
            {
                Android.Bluetooth.State state = (Android.Bluetooth.State)intent.GetIntExtra (BluetoothAdapter.ExtraState, 10);
                // Only a switch to Off clears the flag. Other adapter states leave it alone, and
                // so does a missing extra, whose default is read as 10.
                if (state == Android.Bluetooth.State.Off && bluetoothConnected)
                    bluetoothConnected = false;
            }

            // Runs after every intent, matched or not, so the published value always reflects both
            // flags.
            LannoLixAndroid.IsAudioHeadsetConnected = plugConnected || bluetoothConnected;
        }

        void UpdateBluetoothAudioRouteStatus(object state)
        {
            // Runs on a timer thread. Once it finds a Bluetooth A2DP output, it sets the flag,
            // publishes, and disposes its own timer.
            if (state is bool stosresult && !stosresult)
            {
                var devices = audioManager.GetDevices(GetDevicesTargets.Outputs);
                foreach (var device in devices)
                {
                    if (device.Type == AudioDeviceType.BluetoothA2dp)
                    {
                        bluetoothConnected = true;
                        LannoLixAndroid.IsAudioHeadsetConnected = plugConnected || bluetoothConnected;
                        bluetoothConnectedTimer?.Dispose();
                        bluetoothConnectedTimer = null;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when there is no adapter or it is disabled. Otherwise it returns true if
        /// either the Headset or the A2DP profile reports Connected.
        /// </summary>
        private bool IsBluetoothHeadsetConnected () 
        {
            BluetoothAdapter btAdapter = BluetoothAdapter.DefaultAdapter;
            if (btAdapter == null || !btAdapter.IsEnabled)
                return false;

            ProfileState headset = btAdapter.GetProfileConnectionState (ProfileType.Headset);
            ProfileState a2dp = btAdapter.GetProfileConnectionState (ProfileType.A2dp);
            bool retValue = headset == ProfileState.Connected || a2dp == ProfileState.Connected;
            return retValue;
        }
    }
}
