using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Forum.Positioning
{
	public static class OptimalTransformation
	{
	    /// <summary>
	    /// Transform coordinates in one coordinate system (fromB) to another (toA)
	    /// </summary>
	    /// <param name="toA">The coordinate system from which to transform to</param>
	    /// <param name="fromB">The coordinate system to transform from</param>
		/// <param name="allowMirroring">allow mirroring of fromB while transforming</param>
		/// <param name="allowRescale">allow uniform rescaling of fromB coordinate system</param>
		/// <returns></returns>
		private static Func<double[][], bool, double[][]> Kabsch<TColl>(TColl toA, TColl fromB, bool allowMirroring, bool allowRescale) where TColl : IEnumerable<double[]>
        {
            double[] centroidA, centroidB;
            Matrix<double> rotation;
            double reScaleBtoA;
            GenerateTransformComponents(toA, fromB, out centroidA, out centroidB, out rotation, out reScaleBtoA, allowMirroring, allowRescale);
            // The returned delegate captures the fitted components, so the fitting is done only
            // once.
            return (M, inverse) => CoreTransform(centroidA, centroidB, rotation , reScaleBtoA, M, inverse);
		}

	    
        /// <summary>
        /// Transform coordinates in one coordinate system (fromB) to another (toA)
        /// </summary>
        /// <param name="toA">The coordinate system from which to transform to</param>
        /// <param name="fromB">The coordinate system to transform from</param>
        /// <param name="allowMirroring">allow mirroring of fromB while transforming</param>
        /// <param name="allowRescale">allow uniform rescaling of fromB coordinate system</param>
        /// <returns></returns>
        private static Func<IEnumerable<TKey>, IEnumerable<double[]>, bool, Txyz> Kabsch<TKey, TColl, Txyz>(TColl toA, TColl fromB, bool allowMirroring, bool allowRescale)
            where TColl : IEnumerable<double[]>
            where Txyz : Dictionary<TKey, double[]>, new()
        {
            double[] centroidA, centroidB;
            Matrix<double> rotation;
            double reScaleBtoA;
            GenerateTransformComponents(toA, fromB, out centroidA, out centroidB, out rotation, out reScaleBtoA, allowMirroring, allowRescale);
            return (keys, M, inverse) => CoreTransform<TKey, Txyz>(centroidA, centroidB, rotation, reScaleBtoA, keys, M, inverse);
	    }

        /// <summary>
        /// Generates the components necessary to transform from one coordinate system to another
        /// </summary>
        /// <param name="toA">The coordinate system from which to transform to</param>
        /// <param name="fromB">The coordinate system to transform from</param>
        /// <param name="allowReflection">allow mirroring of fromB while transforming</param>
        /// <param name="allowRescale">allow uniform rescaling of fromB coordinate system</param>
        /// <param name="centroidA">centroid of coordinate system A</param>
        /// <param name="centroidB">centroid of coordinate system B</param>
        /// <param name="rotationBA">rotation that needs to be applied to B's coordinates in orderto transform into A's</param>
        /// <param name="reScaleBtoA">rescaling factor B->A</param>
        /// <returns></returns>
        private static void GenerateTransformComponents<TColl>(TColl toA, TColl fromB, out double[] centroidA, out double[] centroidB, out Matrix<double> rotationBA,  out double reScaleBtoA, bool allowReflection, bool allowRescale) where TColl : IEnumerable<double[]>
		{
		    int lengthA = toA.Count(), lengthB = fromB.Count();

            // Only the first point's length is read; every point is assumed to have that
            // dimension.
            int dimensionA = toA.First().Length, dimensionB=fromB.First().Length;
		    int dimension = dimensionA < dimensionB ? dimensionA : dimensionB; 
           

            if (lengthB != lengthA)
				throw new ArgumentException(String.Format("GenerateTransformComponents: Mismatching number of points: fromA.Count = {0} != {1} == toB.Count.", lengthA, lengthB));

				centroidA = toA.AverageOfRows();
                centroidB = fromB.AverageOfRows();

				// Centering both sets removes the translation, so the SVD gives rotation alone.
				Matrix<double> a_centered = toA.ToMatrix(true).SubtractFromRows(centroidA, true);
				Matrix<double> b_centered = fromB.ToMatrix(true).SubtractFromRows(centroidB, true);

				// Cross-covariance B^T A; its SVD gives the least-squares rotation from B to A.
				Matrix<double> C = b_centered.TransposeThisAndMultiply(a_centered);
				// Single value decomposition
                var svd = C.Svd(true);


				Matrix<double> u = svd.U, //rotation a->tmp
					            v = svd.VT; //rotation tmp->b

			    // A negative determinant product means the best fit is a reflection.
			    double deta = u.Determinant();
                double detv = v.Determinant();
                double dev = deta * detv;

                Matrix<double> S = ExtensionMatrix.ToDiagonalMatrix(1, dimensionB, dimensionA);
                // With reflection allowed, dev becomes positive and the last diagonal entry of S
                // keeps its sign, so the mirrored fit is accepted.
                if ((dev < 0.0) && allowReflection)
				    dev = -dev; //Allow reflection

                // Construct m to ensure that the reversing can be taken into account
                int lsLength = Math.Min(dimensionA - 1, dimensionB - 1);
			    // With dev = -1 the smallest singular direction is flipped, which forces a proper
			    // rotation.
			    S[lsLength, lsLength] = S[lsLength, lsLength] / dev;

				rotationBA = u.Multiply(S).Multiply(v);
            // A single point gives no spread to scale by, so the scale stays 1.
            if (allowRescale && lengthA!=1 && lengthB != 1)
            {
				var svdS = svd.S;
                // Trace of Sigma times S is the covariance captured by the chosen rotation.
                double trS = svdS.DotProduct(S.Diagonal());
				var normX = SumSquareNorm(a_centered);
                // With that we actually have simple equations for calculating what mag(B->A) is and then of course 1/mag(B->A)==mag(A->B)
                var aLength = normX / trS;
                reScaleBtoA = aLength;
            }
            else
            {
                reScaleBtoA = 1;
            }
		}

        private static double SumSquareNorm(Matrix<double> M)
        {
			int cols = M.ColumnCount;
			int rows = M.RowCount;

	        double n = 0;
			// Sum of the squares of every entry, i.e. the squared Frobenius norm.
			for (int i = 0; i < cols; i++)
            {
                var colA = M.Column(i);
                double column_length = colA.DotProduct(colA);
                n += column_length;
            }
			return n;
        }


        private static double[][] CoreTransform(double[] centroidA, double[] centroidB, Matrix<double> rotateBtoA, double reScaleBtoA , double[][] fromB, bool inverse)
        {
            double[][] transformed;
            // Forward: centre on B, rotate and scale, then move onto A's centroid; the inverse
            // undoes this with the transpose and 1/scale.
            if(!inverse)
                transformed = fromB.ToMatrix(true)
                         .SubtractFromRows(centroidB, true)
                         .Multiply(rotateBtoA * reScaleBtoA)
                         .AddToRows(centroidA, true)
                         .ToRowArrays(); //Transform to A space
            else
                transformed = fromB.ToMatrix(true)
                        .SubtractFromRows(centroidA, true)
                        .Multiply(rotateBtoA.Transpose()/reScaleBtoA)
                        .AddToRows(centroidB, true)
                        .ToRowArrays(); //Transform back to B space

            return transformed;
        }


        private static Txyz CoreTransform<TKey, Txyz>(double[] centroidA, double[] centroidB, Matrix<double> rotateBtoA, double reScaleBtoA, IEnumerable<TKey> keys, IEnumerable<double[]> fromB, bool inverse) where Txyz: Dictionary<TKey, double[]>, new()
        {
            Txyz transformed;

            if (!inverse)
                transformed = fromB.ToMatrix(true)
                    .SubtractFromRows(centroidB, true)
                    .Multiply(rotateBtoA*reScaleBtoA)
                    .AddToRows(centroidA, true)
                    .ToDictionary<TKey, Txyz>(keys,true); //Transform to A space
            else
                transformed = fromB.ToMatrix(true)
                    .SubtractFromRows(centroidA, true)
                    .Multiply(rotateBtoA.Transpose()/reScaleBtoA)
                    .AddToRows(centroidB, true)
                    .ToDictionary<TKey, Txyz>(keys, true); //Transform back to B space            

            return transformed;
        }


	    /// <summary>
	    /// Transform coordinates in one coordinate system (fromB) to another (toA)
	    /// </summary>
	    /// <param name="toA">The coordinate system from which to transform to</param>
	    /// <param name="fromB">The coordinate system to transform from</param>
		/// <param name="allowMirroring">allow mirroring of fromB while transforming</param>
		/// <param name="allowRescale">allow uniform rescaling of fromB coordinate system</param>
		/// <returns></returns>
        public static Func< double[][], bool, double[][]> MatchToThis(this double[][] toA, double[][] fromB, bool allowMirroring, bool allowRescale=false)
        {
            return Kabsch(toA, fromB, allowMirroring, allowRescale);
        }
        
	    /// <summary>
	    /// Transform coordinates in one coordinate system (fromB) to another (toA)
	    /// </summary>
	    /// <param name="toA">The coordinate system from which to transform to</param>
	    /// <param name="fromB">The coordinate system to transform from</param>
	    /// <param name="allowMirroring">allow mirroring of fromB while transforming</param>
	    /// <param name="allowRescale">allow uniform rescaling of fromB coordinate system</param>
	    /// <returns></returns>
        public static Func<IEnumerable<TKey>, IEnumerable<double[]>, bool, Txyz> MatchToThis
            <TKey, Txyz>(this IDictionary<TKey, double[]> toA, IDictionary<TKey, double[]> fromB, bool allowMirroring,
                         bool allowRescale = false) where Txyz : Dictionary<TKey, double[]>, new()
        {
            // Only keys present in both maps are matched, so the points are paired by key.
            var commonKeys = toA.Keys.HasInCommonWith(fromB.Keys);
            int nCommon = commonKeys.Count;
            // A null result means there is no overlap to align on.
            if (nCommon == 0)
                return null;
            int minDim = Math.Min(toA[commonKeys.First()].Length,
                                  fromB[commonKeys.First()].Length);

			// keyA and keyB are filled in the same order, which keeps the rows of the two matrices
			// paired.
			var keyA = new Dictionary<TKey, double[]>(nCommon);
            foreach (TKey key in commonKeys)
                keyA[key] = toA[key];

			var keyB = new Dictionary<TKey, double[]>(nCommon);
            foreach (TKey key in commonKeys)
                keyB[key] = fromB[key];


            return Kabsch<TKey,  IEnumerable<double[]>, Txyz>(keyA.Values, keyB.Values, allowMirroring, allowRescale);
		}

	}
}
