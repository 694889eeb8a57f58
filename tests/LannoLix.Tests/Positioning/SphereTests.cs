/*
 * Latitude and longitude are turned into Earth-centred coordinates to build exact chord distances
 * from three reference points. Sphere.CalculateIntersection must then recover the target point's
 * latitude and longitude.
 */
using System;
using Forum.Positioning;
using Xunit;

namespace LannoLix.Tests.Positioning
{
    public class SphereTests
    {
        /// <summary>
        /// The mean Earth radius in metres, used both to build points and for the intersection.
        /// </summary>
        private const double R = 6371000;

        /// <summary>
        /// Converts degrees to radians, then to x, y, z on a sphere of radius R.
        /// </summary>
        private static double[] Xyz(double lat, double lon)
        {
            double la = lat * Math.PI / 180, lo = lon * Math.PI / 180;
            return new[] { R * Math.Cos(la) * Math.Cos(lo), R * Math.Cos(la) * Math.Sin(lo), R * Math.Sin(la) };
        }

        /// <summary>
        /// A chord is the straight-line distance through the sphere, not the arc along its surface.
        /// </summary>
        private static double Chord(double lat, double lon, double[] p)
        {
            return Xyz(lat, lon).EuclideanDistance(p);
        }

        [Fact]
        public void IntersectionOfThreeChordsIsThePoint()
        {
            var p = Xyz(59.9110, 10.7530);
            Sphere.CalculateIntersection(R,
                59.9100, 10.7500, Chord(59.9100, 10.7500, p),
                59.9100, 10.7600, Chord(59.9100, 10.7600, p),
                59.9150, 10.7550, Chord(59.9150, 10.7550, p),
                out var lat, out var lon);

            // The recovered point must match the target to five decimal places in degrees.
            Assert.Equal(59.9110, lat, 5);
            Assert.Equal(10.7530, lon, 5);
        }
    }
}
