// Stand-in for Plugin.Compass: the compass of the stand-in device. While started it reports each
// heading StandIn.DeviceState is given (by the launcher or a test).
using System;
using Plugin.Compass.Abstractions;
using StandIn;

namespace Plugin.Compass.Abstractions
{
    public enum SensorSpeed
    {
        Ui
    }

    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(double heading)
        {
            Heading = heading;
        }

        /// <summary>
        /// Degrees from north.
        /// </summary>
        public double Heading { get; }
    }

    public interface ICompass
    {
        event EventHandler<CompassChangedEventArgs> CompassChanged;

        void Start(SensorSpeed sensorSpeed);

        void Stop();
    }
}

namespace Plugin.Compass
{
    public static class CrossCompass
    {
        static readonly Lazy<ICompass> current = new Lazy<ICompass>(() => new DeviceCompass());

        public static bool IsSupported => true;

        public static ICompass Current => current.Value;
    }

    class DeviceCompass : ICompass
    {
        bool started;

        public event EventHandler<CompassChangedEventArgs> CompassChanged;

        /// <summary>
        /// Reports the heading now and at every change until stopped.
        /// </summary>
        public void Start(SensorSpeed sensorSpeed)
        {
            if (started)
                return;
            started = true;
            DeviceState.HeadingChanged += OnHeadingChanged;
            OnHeadingChanged(null, EventArgs.Empty);
        }

        public void Stop()
        {
            started = false;
            DeviceState.HeadingChanged -= OnHeadingChanged;
        }

        void OnHeadingChanged(object sender, EventArgs e)
        {
            CompassChanged?.Invoke(this, new CompassChangedEventArgs(DeviceState.Heading));
        }
    }
}
