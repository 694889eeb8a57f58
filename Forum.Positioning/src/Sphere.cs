/*
 * Finds a position by trilateration from three latitude/longitude anchors and their straight-line
 * distances. Each anchor becomes an Earth-centred Cartesian point, a local orthonormal frame is
 * built with A at the origin, the offsets x, y, z are solved in it, and the result is converted
 * back to degrees.
 */
using System;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Forum.Positioning
{
    public static class Sphere
    {
        public static void CalculateIntersection(double earthR, double LatA, double LonA, double DistA, double LatB, double LonB, double DistB, double LatC, double LonC, double DistC, out double lat, out double lon)
        {
        
            // Spherical to Cartesian conversion: latitude 0 and longitude 0 map to (earthR, 0, 0).
            double xa = earthR * (Math.Cos(Rad(LatA)) * Math.Cos(Rad(LonA)));
            double ya = earthR * (Math.Cos(Rad(LatA)) * Math.Sin(Rad(LonA)));
            double za = earthR * (Math.Sin(Rad(LatA)));

            double xb = earthR * (Math.Cos(Rad(LatB)) * Math.Cos(Rad(LonB)));
            double yb = earthR * (Math.Cos(Rad(LatB)) * Math.Sin(Rad(LonB)));
            double zb = earthR * (Math.Sin(Rad(LatB)));

            double xc = earthR * (Math.Cos(Rad(LatC)) * Math.Cos(Rad(LonC)));
            double yc = earthR * (Math.Cos(Rad(LatC)) * Math.Sin(Rad(LonC)));
            double zc = earthR * (Math.Sin(Rad(LatC)));

            DenseVector P1 = new DenseVector(new double[3] { xa, ya, za });
            DenseVector P2 = new DenseVector(new double[3] { xb, yb, zb });
            DenseVector P3 = new DenseVector(new double[3] { xc, yc, zc });

            // ex is the unit axis from A to B, and ey is the part of C's offset perpendicular to
            // ex, so A, B and C lie in the ex-ey plane.
            DenseVector ex = (P2-P1) / (P2-P1).Norm(2);
            double i = ex.DotProduct(P3-P1);
            DenseVector ey = (P3-P1-i*ex) / (P3-P1-i*ex).Norm(2);
            // ez = ex x ey (cross product)
            DenseVector ez = new DenseVector(new[] { ex[1]*ey[2]-ex[2]*ey[1], ex[2]*ey[0]-ex[0]*ey[2], ex[0]*ey[1]-ex[1]*ey[0] });
            var d = (P2-P1).Norm(2);
            var j = ey.DotProduct(P3-P1);

            // Subtracting the sphere equations of A and B cancels y and z and leaves x.
            double x = (Math.Pow(DistA,2) - Math.Pow(DistB,2)+Math.Pow(d,2)) / (2*d);
            double y = (Math.Pow(DistA,2) - Math.Pow(DistC,2)+Math.Pow(i,2)+Math.Pow(j,2)) / (2*j) - i/j*x;
            // Only the positive root is taken, so the point lies on the +ez side. Distances that
            // cannot meet give a negative argument and a NaN result.
            double z = Math.Sqrt(Math.Pow(DistA, 2) - Math.Pow(x, 2) - Math.Pow(y, 2));

            DenseVector triPt = P1 + x * ex + y * ey+z*ez;

            //Convert back to Lat/Long
            lat = Deg(Math.Asin(triPt[2] / earthR));
            lon = Deg(Math.Atan2(triPt[1], triPt[0]));
            
        }

        /// <Summary>
        /// Converts decimal degrees to radians
        /// </ Summary>
        private static double Rad(double degrees)
        {
            // For example, 180 degrees becomes π.
            return Math.PI / 180 * degrees;
        }

        /// <Summary>
        /// Converts radians to decimal degrees
        /// </ Summary>
        private static double Deg(double radians)
        {
            return 180 / Math.PI * radians;
        }
    }
}
