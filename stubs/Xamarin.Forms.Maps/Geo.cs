// Stand-in for Xamarin.Forms.Maps' value types: a geographic position, a distance and the
// region (centre and radius) a map shows, and the kinds of map.
using System;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// A point on the earth in degrees.
    /// </summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => $"{Latitude},{Longitude}";
    }

    /// <summary>
    /// A length, kept in metres.
    /// </summary>
    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    /// <summary>
    /// The region a map shows: a centre and the radius around it.
    /// </summary>
    public class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);

        public override bool Equals(object obj) => obj is MapSpan other && other.Center.Equals(Center) && other.Radius.Equals(Radius);

        public override int GetHashCode() => Center.GetHashCode() ^ Radius.GetHashCode();

        public override string ToString() => $"{Center} r={Math.Round(Radius.Meters)}m";
    }

    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }
}
