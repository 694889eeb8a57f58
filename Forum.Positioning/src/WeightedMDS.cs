using System.Linq;

using MathNet.Numerics.LinearAlgebra;
using Forum.Positioning.WMDS;

namespace Forum.Positioning
{
	public class WeightedMDS
	{
		/// <summary>
		/// Calculates a classical MDS and refines the results using weighted stress minimization
		/// </summary>
		/// <returns>The calculated data.
		/// The matrix has a row for each data point and a column for each dimension.</returns>
		/// <param name="D">The distances.</param>
		/// <param name="weights">Matrix holding the weights of each distance measurement.
		/// Column j weighs the distances from data point j to the other points (row).</param>
		/// <param name="dimensions">The number of dimensions of your target space.</param>
		/// <param name="maxIterations">Maximum number of major iterations.</param>
		public static double[][] Calculate (double[,] D, double[][] weights, int dimensions, int maxIterations)
		{
			double[] eigenValues;
			double[][] eigenVectors;
			double[] strain;

			return Calculate (D, weights, dimensions, maxIterations, out eigenValues, out eigenVectors, out strain);
		}

		/// <summary>
		/// Calculates a classical MDS and refines the results using weighted stress minimization
		/// </summary>
		/// <returns>The calculated data.
		/// The matrix has a row for each data point and a column for each dimension.</returns>
		/// <param name="D">The distances.</param>
		/// <param name="weights">Matrix holding the weights of each distance measurement.
		/// Column j weighs the distances from data point j to the other points (row).</param>
		/// <param name="dimensions">The number of dimensions of your target space.</param>
		/// <param name="maxIterations">Maximum number of major iterations.</param>
		public static double[][] Calculate (double[,] D, double[][] weights, int dimensions, int maxIterations, out double[] eigenValues, out double[][] eigenVectors, out double[] strain)
		{
			// D must be square with one row per point; n is taken from its first dimension only.
			int n = D.GetLength (0);
			var X = Data.CreateJagged (n, n, 0.0);
			// X receives the transpose of D, which for a symmetric distance matrix is the same
			// matrix in jagged form.
			for (int n0 = 0; n0 < n; n0++) {
				for (int n1 = 0; n1 < n; n1++) {
					X [n1] [n0] = D [n0, n1];
				}
			}

			// Classical MDS gives the starting layout as n rows by dimensions columns; majorize is
			// then handed the transposed layout.
			var mds = TorgersenMds.Calculate (D, dimensions, out strain, out eigenValues, out eigenVectors);
				
			// tmx is the transpose of mds, with one row per dimension and one column per point.
			var tmx = Data.CreateJagged (mds [0].Length, mds.Length, 0.0);
			for (int j = 0; j < mds.Length; ++j)
				for (int jj = 0; jj < mds [0].Length; ++jj)
					tmx [jj] [j] = mds [j] [jj];

			StressMinimization.majorize (tmx, X, weights, maxIterations);
			// The refined coordinates are copied back into mds, which is returned, so the caller
			// receives the stress-minimized positions.
			for (int j = 0; j < mds.Length; ++j)
				for (int jj = 0; jj < mds [0].Length; ++jj)
					mds [j] [jj] = tmx [jj] [j];

			return mds;
		}
	}
}
