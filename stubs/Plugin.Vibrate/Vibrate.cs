// Stand-in for Plugin.Vibrate (CrossVibrate): the device's vibrator. The headless host cannot
// shake, so each vibration's length is kept in CrossVibrate.Vibrations for the host to show.
using System;
using System.Collections.Generic;
using Plugin.Vibrate.Abstractions;

namespace Plugin.Vibrate.Abstractions
{
    public interface IVibrate
    {
        void Vibration(TimeSpan? vibrateSpan = null);
    }
}

namespace Plugin.Vibrate
{
    public static class CrossVibrate
    {
        static readonly List<TimeSpan> vibrations = new List<TimeSpan>();

        public static IVibrate Current { get; } = new DeviceVibrate();

        /// <summary>
        /// How long the device vibrated each time so far.
        /// </summary>
        public static IReadOnlyList<TimeSpan> Vibrations => vibrations;

        class DeviceVibrate : IVibrate
        {
            /// <summary>
            /// Vibrates for the span (half a second by default).
            /// </summary>
            public void Vibration(TimeSpan? vibrateSpan = null)
            {
                lock (vibrations)
                    vibrations.Add(vibrateSpan ?? TimeSpan.FromMilliseconds(500));
            }
        }
    }
}
