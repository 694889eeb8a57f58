using System;

namespace Forum.Positioning.WMDS
{
    /// <summary>
    /// Weighted stress minimization by majorization (SMACOF style).
    /// </summary>
    public static class StressMinimization
    {
        /// <summary>
        /// Refines x in place to lower the weighted stress sum w[i][j] (|x_i - x_j| - d[i][j])^2.
        /// Each point in turn is moved to the weighted mean of the positions its neighbours
        /// ask for (the majorizing step); a point whose weights are all zero stays where it is.
        /// </summary>
        /// <param name="x">Coordinates, one row per dimension, one column per point.</param>
        /// <param name="d">Distances between the points.</param>
        /// <param name="w">Weights of the distances.</param>
        /// <param name="iterations">Number of sweeps over all points.</param>
        public static void majorize(double[][] x, double[][] d, double[][] w, int iterations)
        {
            int dims = x.Length, n = d.Length;
            var xi = new double[dims];
            for (int it = 0; it < iterations; it++)
            {
                for (int i = 0; i < n; i++)
                {
                    double wSum = 0;
                    Array.Clear(xi, 0, dims);
                    for (int j = 0; j < n; j++)
                    {
                        if (j == i || w[i][j] == 0)
                            continue;
                        double dist = 0;
                        for (int k = 0; k < dims; k++)
                            dist += (x[k][i] - x[k][j]) * (x[k][i] - x[k][j]);
                        dist = Math.Sqrt(dist);
                        double ratio = dist > 0 ? d[i][j] / dist : 0;
                        for (int k = 0; k < dims; k++)
                            xi[k] += w[i][j] * (x[k][j] + ratio * (x[k][i] - x[k][j]));
                        wSum += w[i][j];
                    }
                    if (wSum == 0)
                        continue;
                    for (int k = 0; k < dims; k++)
                        x[k][i] = xi[k] / wSum;
                }
            }
        }
    }
}
