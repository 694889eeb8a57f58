// Stand-in for Plugin.Geolocator.CrossGeolocator: the GPS of the stand-in device. Positions come
// from StandIn.DeviceState (set by the launcher's "location" command or a test); the location
// permission and the location service are the device's too.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using StandIn;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly Lazy<IGeolocator> current = new Lazy<IGeolocator>(() => new DeviceGeolocator());

        public static IGeolocator Current => current.Value;
    }

    class DeviceGeolocator : IGeolocator
    {
        Position lastPosition;
        double minimumDistance;
        DateTimeOffset lastReport;
        TimeSpan minimumTime;

        public double DesiredAccuracy { get; set; } = 100;

        public bool IsListening { get; private set; }

        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => DeviceState.IsLocationServiceOn;

        public event EventHandler<PositionEventArgs> PositionChanged;

        public event EventHandler<PositionErrorEventArgs> PositionError;

        static bool IsAllowed => DeviceState.IsPermissionGranted("Location");

        /// <summary>
        /// The device's position now, or null when it has no fix.
        /// </summary>
        Position ReadDevice()
        {
            if (!DeviceState.Latitude.HasValue || !DeviceState.Longitude.HasValue)
                return null;
            return lastPosition = new Position(DeviceState.Latitude.Value, DeviceState.Longitude.Value)
            {
                Accuracy = DesiredAccuracy > 0 ? Math.Min(DesiredAccuracy, 10) : 10,
                Timestamp = DateTimeOffset.UtcNow
            };
        }

        /// <summary>
        /// Waits up to the timeout (default 30 s) for a fix. Throws when the permission is refused
        /// or the location service is off; returns null when no fix came in time.
        /// </summary>
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            if (!IsAllowed)
                throw new GeolocationException(GeolocationError.Unauthorized);
            if (!IsGeolocationEnabled)
                throw new GeolocationException(GeolocationError.PositionUnavailable);

            var fix = new TaskCompletionSource<bool>();
            EventHandler changed = (s, e) => fix.TrySetResult(true);
            DeviceState.LocationChanged += changed;
            try
            {
                var position = ReadDevice();
                if (position != null)
                    return position;
                await Task.WhenAny(fix.Task, Task.Delay(timeout ?? TimeSpan.FromSeconds(30))).ConfigureAwait(false);
                return ReadDevice();
            }
            finally
            {
                DeviceState.LocationChanged -= changed;
            }
        }

        public Task<Position> GetLastKnownLocationAsync()
        {
            return Task.FromResult(IsAllowed ? lastPosition ?? ReadDevice() : null);
        }

        /// <summary>
        /// From now on every device position at least minimumTime after the last reported one, or
        /// at least minimumDistance metres away from it, raises PositionChanged.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance)
        {
            if (IsListening)
                throw new InvalidOperationException("This Geolocator is already listening");
            if (!IsAllowed)
            {
                PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.Unauthorized));
                return Task.FromResult(false);
            }
            this.minimumTime = minimumTime;
            this.minimumDistance = minimumDistance;
            lastReport = DateTimeOffset.MinValue;
            IsListening = true;
            DeviceState.LocationChanged += OnDeviceLocationChanged;
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            if (!IsListening)
                return Task.FromResult(true);
            DeviceState.LocationChanged -= OnDeviceLocationChanged;
            IsListening = false;
            return Task.FromResult(true);
        }

        void OnDeviceLocationChanged(object sender, EventArgs e)
        {
            if (!IsGeolocationEnabled)
            {
                PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.PositionUnavailable));
                return;
            }
            var previous = lastPosition;
            var position = ReadDevice();
            if (position == null)
                return;
            var moved = previous == null ? double.MaxValue : GeolocatorUtils.CalculateDistance(previous, position) * 1000;
            if (position.Timestamp - lastReport < minimumTime && moved < minimumDistance)
                return;
            lastReport = position.Timestamp;
            PositionChanged?.Invoke(this, new PositionEventArgs(position));
        }
    }
}
