using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Forum.Positioning.WMDS
{
    /// <summary>
    /// Classical (Torgerson) multidimensional scaling.
    /// </summary>
    public static class TorgersenMds
    {
        /// <summary>
        /// Places n points in the given number of dimensions so that their distances approximate D:
        /// the squared distances are double centered and the largest eigenvectors of the result,
        /// scaled by the square roots of their eigenvalues, are the coordinates.
        /// </summary>
        /// <returns>One row per point, one column per dimension.</returns>
        /// <param name="D">Symmetric distance matrix (not changed).</param>
        /// <param name="dimensions">Number of target dimensions.</param>
        /// <param name="strain">Per point, the squared error between the centered matrix and the inner products of the result.</param>
        /// <param name="eigenValues">The eigenvalues used, largest first.</param>
        /// <param name="eigenVectors">The eigenvectors used, one per dimension.</param>
        public static double[][] Calculate(double[,] D, int dimensions, out double[] strain, out double[] eigenValues, out double[][] eigenVectors)
        {
            int n = D.GetLength(0);
            var B = (double[,])D.Clone();
            B.DoubleCenter(B.SquareAndGetRowAverages());

            var evd = Matrix<double>.Build.DenseOfArray(B).Evd(Symmetricity.Symmetric);
            // Eigenvalues of a symmetric matrix come in ascending order: take the largest ones.
            var order = Enumerable.Range(0, n).OrderByDescending(i => evd.EigenValues[i].Real).Take(dimensions).ToArray();
            eigenValues = order.Select(i => evd.EigenValues[i].Real).ToArray();
            eigenVectors = order.Select(i => evd.EigenVectors.Column(i).ToArray()).ToArray();

            var X = Data.CreateJagged(n, dimensions, 0.0);
            for (int k = 0; k < order.Length; k++)
            {
                var scale = Math.Sqrt(Math.Max(eigenValues[k], 0));
                for (int i = 0; i < n; i++)
                    X[i][k] = eigenVectors[k][i] * scale;
            }

            strain = new double[n];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    double e = B[i, j];
                    for (int k = 0; k < dimensions; k++)
                        e -= X[i][k] * X[j][k];
                    strain[i] += e * e;
                }
            return X;
        }
    }
}
