// Stand-in for Plugin.Geolocator.Abstractions: a GPS position, the geolocator contract, its event
// arguments and errors, and the distance helper.
using System;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Unlike the library's Position, this stub carries only latitude, longitude, accuracy and
    /// timestamp. It has no altitude, heading or speed, and no copy constructor.
    /// </summary>
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// In metres.
        /// </summary>
        public double Accuracy { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        /// <summary>
        /// In metres.
        /// </summary>
        double DesiredAccuracy { get; set; }

        bool IsListening { get; }

        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        event EventHandler<PositionEventArgs> PositionChanged;

        event EventHandler<PositionErrorEventArgs> PositionError;

        /// <summary>
        /// The library's method also takes a cancellation token and an include-heading flag; this
        /// stub's takes only the timeout.
        /// </summary>
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);

        Task<Position> GetLastKnownLocationAsync();

        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance);

        Task<bool> StopListeningAsync();
    }

    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public static class GeolocatorUtils
    {
        /// <summary>
        /// Great-circle distance between the two positions.
        /// </summary>
        public static double CalculateDistance(Position from, Position to, DistanceUnits units = DistanceUnits.Kilometers)
        {
            double rad(double degrees) => degrees * Math.PI / 180;
            var dLat = rad(to.Latitude - from.Latitude);
            var dLon = rad(to.Longitude - from.Longitude);
            var h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(rad(from.Latitude)) * Math.Cos(rad(to.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            var kilometers = 2 * 6371.0 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
            return units == DistanceUnits.Miles ? kilometers / 1.609344 : kilometers;
        }
    }
}
