/*
 * Stores a latitude and longitude in degrees and gives the distance to another point over a sphere
 * of mean Earth radius, as a DistanceConvertion built from metres.
 */
using System;

namespace LannoLix.Common.Models
{
    /// <summary>
    /// A geographic position in degrees.
    /// </summary>
    public class LatLngPosition
    {
        const double EarthRadiusInMeters = 6371000d;

        public LatLngPosition(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        /// <summary>
        /// The great-circle (haversine) distance to the other position.
        /// </summary>
        public DistanceConvertion GetDistanceTo(LatLngPosition other)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180d;
            var dLat = ToRadians(other.Latitude - Latitude);
            var dLon = ToRadians(other.Longitude - Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) +
                    Math.Cos(ToRadians(Latitude)) * Math.Cos(ToRadians(other.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            // a is the haversine term. Rounding can push its square root slightly above 1 for
            // nearly opposite points, where Asin would return NaN, so it is capped at 1. Two
            // points one degree of latitude apart give 6371000 × π/180 ≈ 111195 m.
            return DistanceConvertion.FromMeters(EarthRadiusInMeters * 2 * Math.Asin(Math.Min(1, Math.Sqrt(a))));
        }
    }
}
