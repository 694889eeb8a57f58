/*
 * Array, matrix and list helpers for the positioning math. They cover running-mean averages and
 * row offsets on rectangular arrays, products delegated to MathNet.Numerics matrices, per-column
 * statistics folded through StatisticalValue.Include, and element-wise vector operations that can
 * write into their input. They also handle set intersection, the squaring and double-centering
 * steps of multidimensional scaling, and generation of a serpentine grid of points inside a box.
 * WalkGrid relies on CubeSplits, which in turn uses Volume, for its step sizes. The generic list
 * methods get their output container from IListFactory and choose between index assignment and Add
 * by the container's starting Count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using MathNet.Numerics.LinearAlgebra;

namespace Forum.Positioning
{
    public static class ExtensionsDoubleArray
    {
        #region Generic array Related
        public static double[] AverageOfRows(this double[,] M)
        {
            double[] sum = new double[M.GetLength(1)];
            for (int r = 0; r < M.GetLength(0); r++)
            {
                for (int c = 0; c < M.GetLength(1); c++)
                    sum[c] += (M[r, c] - sum[c]) / (r + 1);
            }
            return sum;
        }
        public static double[] AverageOfRows(this IEnumerable<double[]> M)
        {
            // The width comes from the first row, so an empty sequence throws. nRows starts at 1,
            // so the first row is divided by 1 and copied as is.
            double[] sum = new double[M.First().Length];
            int nRows = 1;
            foreach (double[] row in M)
            {
                for (int i = 0; i < row.Length; i++)
                    sum[i] += (row[i] - sum[i]) / (nRows);
                nRows++;
            }
            return sum;
        }
        public static double[,] AddToRows(this double[,] M, double[] p, bool modifyOriginal = false)
        {
            // Clone copies the whole double array, so the caller's matrix is untouched unless
            // modifyOriginal is set. p needs at least as many entries as there are columns.
            M = (modifyOriginal) ? M : (double[,])M.Clone();
            for (int r = 0; r < M.GetLength(0); r++)
            {
                for (int c = 0; c < M.GetLength(1); c++)
                    M[r, c] += p[c];
            }

            return M;
        }
        public static double[,] SubtractFromRows(this double[,] M, double[] p, bool modifyOriginal = false)
        {
            M = (modifyOriginal) ? M : (double[,])M.Clone();
            for (int r = 0; r < M.GetLength(0); r++)
            {
                for (int c = 0; c < M.GetLength(1); c++)
                    M[r, c] -= p[c];
            }

            return M;
        }
        public static double[,] CoVariance(this double[,] A, double[,] B)
        {
            var result = new double[A.GetLength(1), B.GetLength(1)];
            // Computes Aᵀ·B: each cell sums A[r, cr]·B[r, cc] over the rows of A. There is no mean
            // removal and no division by the row count, so it only gives a covariance once the
            // inputs are centered, for example with SubtractFromRows, and scaled by the caller. B
            // needs at least as many rows as A.
            for (int r = 0; r < A.GetLength(0); r++)
            {
                for (int cr = 0; cr < A.GetLength(1); cr++)
                {
                    for (int cc = 0; cc < B.GetLength(1); cc++)
                        result[cr, cc] += A[r, cr] * B[r, cc];
                }
            }
            return result;
        }

        public static double[,] MatrixMultiply(this double[,] A, double[,] B)
        {
            var a = A.ToMatrix();
            var b = B.ToMatrix();

            // Ordinary product A·B through MathNet, converted back to a 2-D array.
            var c = a.Multiply(b);

            double[,] result = c.ToArray();
            return result;
        }

        public static double[,] MatrixMultiplyTransposed(this double[,] A, double[,] B)
        {
            var a = A.ToMatrix();
            var b = B.ToMatrix();
            // MathNet's TransposeAndMultiply gives A·Bᵀ.
            var c = a.TransposeAndMultiply(b);

            double[,] result = c.ToArray();
            return result;
        }
        public static double[,] MatrixTransposeAndMultiply(this double[,] A, double[,] B)
        {
            var a = A.ToMatrix();
            var b = B.ToMatrix();
            // MathNet's TransposeThisAndMultiply gives Aᵀ·B, the same result as CoVariance.
            var c = a.TransposeThisAndMultiply(b);

            double[,] result = c.ToArray();
            return result;
        }

        public static double[,] Extract(this double[,] A, IList<int> indexes, bool takeRows = true)
        {
            var n = indexes.Count;
            var nRow = takeRows ? n : A.GetLength(0);
            var nCol = !takeRows ? n : A.GetLength(1);
            double[,] result = new double[nRow, nCol];
            if (takeRows)
            {
                for (int r = 0; r < nRow; r++)
                    for (int c = 0; c < nCol; c++)
                        result[r, c] = A[indexes[r], c];
            }
            else
            {
                for (int r = 0; r < nRow; r++)
                    for (int c = 0; c < nCol; c++)
                        result[r, c] = A[r, indexes[c]];
            }
            return result;
        }

        public static StatisticalValue GetStatistics(this double[,] M)
        {
            // Every cell is folded into one statistic. Include returns the updated value, which
            // must be reassigned.
            StatisticalValue result = StatisticalValue.Zero();
            for (int r = 0; r < M.GetLength(0); r++)
            {
                for (int c = 0; c < M.GetLength(1); c++)
                    result = result.Include(M[r, c]);
            }
            return result;
        }

        public static double[] Span(this IList<StatisticalValue> ests)
        {
            var result = new double[ests.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = ests[i].Maximum - ests[i].Minimum;
            return result;
        }

        public static StatisticalValue[] GetStatistics(this IEnumerable<double[]> M)
        {
            // One statistic per column, sized by the first row. Later rows contribute only up to
            // the shorter of their own length and that size.
            StatisticalValue[] result = StatisticalValue.Zero(M.First().Length);
            foreach (var row in M)
                for (int c = 0; c < result.Length && c < row.Length; c++)
                    result[c] = result[c].Include(row[c]);
            return result;
        }
        #endregion
        #region Vector/Matrix extensions

        public static double DoubleCenter(this double[,] D, double[] rowAvgs, double[] colAvgs = null)
        {
            // Default column means to the row means, which is valid for a symmetric matrix, where
            // both are equal.
            if (colAvgs == null)
                colAvgs = rowAvgs;
            else if (rowAvgs == null)
                rowAvgs = colAvgs;
            // Turns squared distances into the centered Gram matrix (rowMean_r + colMean_c - D²[r,
            // c] - grandMean) / 2, in place, and returns the grand mean. Example: D² = [[0, 4],
            // [4, 0]] has row means [2, 2] and grand mean 2, giving 1 on the diagonal and -1 off
            // it.
            double avg = Avg(rowAvgs);
            for (int r = 0; r < rowAvgs.Length; r++)
                for (int c = 0; c < colAvgs.Length; c++)
                    D[r, c] = (rowAvgs[r] + colAvgs[c] - D[r, c] - avg) / 2;
            return avg;
        }

        public static double DoubleCenter(this double[][] D, double[] rowAvgs, double[] colAvgs = null)
        {
            if (colAvgs == null)
                colAvgs = rowAvgs;
            else if (rowAvgs == null)
                rowAvgs = colAvgs;
            // Same double centering for jagged arrays. The loop bounds come from the averages'
            // lengths, not from D.
            double avg = Avg(rowAvgs);
            for (int r = 0; r < rowAvgs.Length; r++)
                for (int c = 0; c < colAvgs.Length; c++)
                    D[r][c] = (rowAvgs[r] + colAvgs[c] - D[r][c] - avg) / 2;
            return avg;
        }

        public static double Avg(this double[] array)
        {
            double avg = 0d;
            for (int i = 0; i < array.Length; i++)
                avg += (array[i] - avg) / (i + 1);
            return avg;
        }

        public static long Avg(this long[] array)
        {
            long avg = 0L;
            // Sums deviations from the first element so that large values such as ticks do not
            // overflow. Integer division truncates: [10, 13, 14] gives 7 / 3 = 2, plus 10, which
            // is 12. The array needs at least one element.
            long first = array[0];
            for (int i = 1; i < array.Length; i++)
                avg += array[i] - first;
            avg = avg / array.Length + first;
            return avg;
        }

        /// <summary>
        /// Double product filtering out any element equal to zero
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static double ProductNonZero(this double[] a)
        {
            double result = 1;
            foreach (var d in a)
                result *= d == 0 ? 1 : d;

            return result;
        }

        public static double[] Scale(this double[] a, double s, bool reUse = false, bool inverse = false)
        {
            // With reUse the input array is overwritten and returned. inverse computes s / a[i],
            // not a[i] / s: s = 2 and a = [4] give 0.5.
            double[] result = reUse ? a : new double[a.Length];
            for (int i = 0; i < a.Length; i++)
                result[i] = inverse ? s / a[i] : s * a[i];
            return result;
        }

        public static TList Scale<TList>(this TList a, double s, bool reUse = false, bool inverse = false)
            where TList : IList<double>, new()
        {
            // The factory returns either a same-length array, which has Count equal to a.Count and
            // is overwritten by index, or an empty list that is grown with Add. n tells the loop
            // which case applies.
            var result = reUse ? a : IListFactory<double, TList>(a);
            var n = result.Count;
            for (int i = 0; i < a.Count; i++)
            {
                var factor = inverse ? s / a[i] : s * a[i];
                if (i < n)
                    result[i] = factor;
                else result.Add(factor);
            }
            return result;
        }


        public static TList Product<TList>(this TList a, IList<double> s, bool inverse = false)
            where TList : IList<double>
        {
            // Always writes into a and returns it. s needs at least a.Count entries, and inverse
            // computes s[i] / a[i].
            for (int i = 0; i < a.Count; i++)
            {
                var prod = inverse ? s[i] / a[i] : s[i] * a[i];
                a[i] = prod;
            }
            return a;
        }

        public static double[] Add(this double[] a, double addend, bool reUse = false)
        {
            double[] result = reUse ? a : new double[a.Length];
            for (int i = 0; i < a.Length; i++)
                result[i] = a[i] + addend;
            return result;
        }

        public static double[] Plus(this double[] a, double[] b, double wa = 1, double wb = 1, bool reUse = false)
        {
            // Weighted sum over the common length. With wa = -1 and wb = 1 it gives b - a. When
            // reUse is set, the entries of a past that length stay unchanged.
            var n = Math.Min(a.Length, b.Length);
            double[] result = reUse ? a : new double[n];
            for (int i = 0; i < n; i++)
                result[i] = wa * a[i] + wb * b[i];
            return result;
        }

        public static double[] Abs(this double[] a, bool reUse = false)
        {
            double[] result = reUse ? a : new double[a.Length];
            for (int i = 0; i < a.Length; i++)
                result[i] = Math.Abs(a[i]);
            return result;
        }

        /// <summary>
        /// Non-not checking/validating L2-norm
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="dimensions"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static double EuclideanDistance(this double[] a, double[] b, int dimensions = 0, int startIndex = 0)
        {
            // A negative dimensions value is added to the available length, so -1 with 3 common
            // entries and startIndex 0 uses 2 coordinates.
            var l = Math.Min(a.Length, b.Length);
            // A non-positive dimensions means use the common length from startIndex onward.
            if (!(dimensions > 0))
                dimensions += l - startIndex;

            double dist = 0;

            for (int i = startIndex; i < dimensions + startIndex; i++)
            {
                var diff = (a[i] - b[i]);
                dist += diff * diff;
            }

            // Uses the tolerant Sqrt extension, so a sum of squares at or below 1e-12 gives
            // distance 0.
            return dist.Sqrt();
        }

        public static double[] Max(this double[] a, double[] b, bool reUseA = false, int howMany = 0, int startIndex = 0)
        {
            var n = Math.Min(a.Length, b.Length);
            // Wraps howMany into 1..n: 0 gives n, n + 1 gives 1, and -1 gives n - 1. An empty
            // input makes n zero and the modulo divides by zero.
            howMany = (howMany - 1 + n) % n + 1;
            double[] result = reUseA ? a : new double[howMany + startIndex];
            // Without reUseA, the new array is howMany + startIndex long, so index i stays within
            // it.
            for (int i = startIndex; i < howMany + startIndex; i++)
                result[i] = Math.Max(a[i], b[i]);

            return result;
        }

        public static double[] Min(this double[] a, double[] b, bool reUseA = false, int howMany = 0, int startIndex = 0)
        {
            var n = Math.Min(a.Length, b.Length);
            howMany = (howMany - 1 + n) % n + 1;
            // Same wrapping as Max. In a new result array, the slots below startIndex stay 0.
            double[] result = reUseA ? a : new double[howMany + startIndex];
            for (int i = startIndex; i < howMany + startIndex; i++)
                result[i] = Math.Min(a[i], b[i]);
            return result;
        }

        public static int MaxIdx(this double[] a)
        {
            int result = 0;
            var currMax = a[0];
            // Strict > keeps the first index on ties. The array must be non-empty.
            for (int i = 1; i < a.Length; i++)
                if (a[i] > currMax)
                {
                    currMax = a[i];
                    result = i;
                }
            return result;
        }

        public static int MinIdx(this double[] a)
        {
            int result = 0;
            var currMin = a[0];
            // Strict < keeps the first index on ties. The array must be non-empty.
            for (int i = 1; i < a.Length; i++)
                if (a[i] < currMin)
                {
                    currMin = a[i];
                    result = i;
                }
            return result;
        }

        /// <summary>
        /// Partition (P) the specified box into #n (PI) non-unfiorm boxes that have the same volume (V)
        /// with V(PI) = (1/nParts)*V(P)
        /// </summary>
        /// <param name="box"></param>
        /// <param name="nParts"></param>
        /// <param name="result"></param>
        /// <param name="idxs"></param>
        /// <returns></returns>
        public static TList CubeSplits<TList>(this TList box, int nParts,
                                              TList result = default(TList), IList<int> idxs = null)
            where TList : IList<double>, new()
        {
            // When result is supplied, it is written in place and must already have dim entries.
            // Otherwise a new list is filled with dim zeros.
            var dim = box.Count;
            var initialized = result != null;
            result = !initialized ? new TList() : result;
            if (!initialized)
                for (int i = 0; i < dim; i++)
                    result.Add(0);
            var subVolume = Volume(box) / nParts;
            idxs = idxs ?? new List<int>(dim).ToCounters(dim, 0, 1);
            var rordIdxs = idxs.GetOrderBy(box);

            // Dimensions are visited in the order of rordIdxs. Each gets an equal share of the
            // remaining volume, the (dim - i)-th root, capped by the box's side. Dividing by the
            // chosen side leaves the volume for the rest. Example: box [10, 1], nParts 4, volume
            // 2.5, visiting dimension 1 first: the root 1.58 is capped to 1, then dimension 0 gets
            // 2.5, giving [2.5, 1].
            for (int i = 0; i < dim; i++)
            {
                var nEq = Math.Pow(subVolume, 1.0 / (dim - i));
                var min_nEq = Math.Min(nEq, box[rordIdxs[i]]);
                result[rordIdxs[i]] = min_nEq;
                subVolume /= min_nEq;
            }

            return result;
        }


        /// <summary>
        /// Calculates sum x = (x_1^2 + .. + x_n^2)^0.5
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static double Amplitude(this IEnumerable<double> a)
        {
            double sum = 0;
            foreach (var item in a)
                sum += item * item;
            // Uses the tolerant Sqrt, so tiny sums of squares give 0.
            return sum.Sqrt();
        }

        /// <summary>
        /// Multiplicative sum x = (x_1 * x_2 * ... * x_n)
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static double Volume(this IEnumerable<double> a)
        {
            // An empty sequence gives 1.
            double prod = 1;
            foreach (var item in a)
                prod *= item;
            return prod;
        }

        // Multidimensional Scaling routines
        // In normal use you'd do a sequence like this:
        // var rowAvgs = D.SquareAndGetRowAverages()
        // D.DoubleCenter(rowAvgs) // DoubleCenter calculates mean(D()^2)
        // Solve[D]

        /// <summary>
        /// Squares the specified row based array and then calculates the row averages,
        /// This function was optimized for in place operation
        /// </summary>
        /// <param name="D">Symmetrical input matrix</param>
        /// <returns></returns>
        public static double[] SquareAndGetRowAverages(this double[,] D, double[] avgs = null, double farAway = float.MaxValue)
        {
            int n = D.GetLength(0);
            int m = D.GetLength(1);
            // A supplied avgs is not cleared, but the running mean at column 0 sets avgs[r] to the
            // first value, so any earlier content is discarded.
            if (avgs == null)
                avgs = new double[n];

            for (int r = 0; r < n; r++)
            {
                for (int c = 0; c < m; c++)
                {
                    var distance = D[r, c];
                    distance *= distance;

                    // NaN squares and squares above farAway, including overflow to infinity, are
                    // capped at farAway.
                    if (double.IsNaN(distance) || distance > farAway)
                        distance = farAway;
                    D[r, c] = distance;

                    avgs[r] += (distance - avgs[r]) / (c + 1);
                }
            }
            return avgs;
        }

        /// <summary>
        /// Squares the specified jagged row based array and then calculates the row averages,
        /// This function was optimized for in place operation
        /// </summary>
        /// <param name="D">Symmetrical input jagged matrix</param>
        /// <returns></returns>
        public static double[] SquareAndGetRowAverages(this double[][] D, double[] avgs = null, double farAway = float.MaxValue)
        {
            int n = D.GetLength(0);
            // D.GetLength(0) on a jagged array is its row count. The column count comes from the
            // first row, so every row must be at least that long.
            int m = n > 0 ? D[0].Length : 0;

            if (avgs == null)
                avgs = new double[n];

            for (int r = 0; r < n; r++)
            {
                for (int c = 0; c < m; c++)
                {
                    var distance = D[r][c];
                    distance *= distance;
                    if (double.IsNaN(distance) || distance > farAway)
                        distance = farAway;

                    D[r][c] = distance;

                    avgs[r] += (distance - avgs[r]) / (c + 1);
                }
            }
            return avgs;
        }

        public static StatisticalValue[] GetDifferenceStatistics<TKey, Txyz>(this Dictionary<TKey, double[]> A, Txyz B,
                                          StatisticalValue[] diffs = null, bool useAbs = false)
                                          where TKey : IEquatable<TKey>
                                          where Txyz : Dictionary<TKey, double[]>, new()
        {
            // The vector length comes from the first shared key, so with no shared keys First
            // throws. Each component of B - A, or its absolute value, is folded into its own
            // statistic. A supplied diffs keeps accumulating across calls.
            var keys = A.Keys.HasInCommonWith(B.Keys);
            var n = Math.Min(A[keys.First()].Length, B[keys.First()].Length);
            diffs = diffs ?? StatisticalValue.Zero(n);
            foreach (var macAddr in keys)
            {
                var apoA = A[macAddr];
                var apoB = B[macAddr];
                var diff = apoA.Plus(apoB, -1, 1);
                if (useAbs)
                    diff = diff.Abs(reUse: true);
                for (int i = 0; i < n; i++)
                    diffs[i] = diffs[i].Include(diff[i]);
            }
            return diffs;
        }

        public static void WalkGrid(this double[] boxSize, int n, ref List<double[]> truePos)
        {
            // Regular grid search
            truePos = truePos ?? new List<double[]>(n);
            // truePos is created if null, then cleared and filled with n points.
            truePos.Clear();
            // The step in each dimension is the side of a sub-box holding 1/n of the box's volume.
            List<double> avgs = boxSize.ToList().CubeSplits(n);
            var stepSize = avgs.Scale(0).ToArray();      // rounding errors make it imperative that we dont use *= on our grid boxes
            // Serpentine walk. Dimension 0 advances each step, and when it leaves the box its
            // direction flips, the next dimension advances once, and it is clamped back inside.
            // The cascade repeats upward while a dimension overflows. Example: box [2, 2], n = 4,
            // steps [1, 1] give (0, 0), (1, 0), (2, 0), then dimension 0 reaches 3, flips and
            // clamps to 2 while dimension 1 becomes 1, giving (2, 1).
            for (int rrr = 0; rrr < n; rrr++)
            {
                // limited magnitude evaluation permutation
                bool overflow = stepSize[0] > boxSize[0];
                bool underflow = stepSize[0] < 0;
                for (int rr = 0; rr < stepSize.Length && (overflow | underflow); rr++)
                {
                    avgs[rr] = -avgs[rr];
                    // cascade increment
                    if (rr + 1 < stepSize.Length)
                    {
                        stepSize[rr + 1] += avgs[rr + 1];
                        overflow = stepSize[rr + 1] > boxSize[rr + 1];
                        underflow = stepSize[rr + 1] < 0;
                    }
                    // clamp back into the box
                    stepSize[rr] = Math.Min(boxSize[rr], Math.Max(stepSize[rr], 0));
                }
                // A copy is stored, because stepSize keeps being mutated.
                truePos.Add(stepSize.ToArray());
                // "carriage return on typewriter"
                stepSize[0] += avgs[0];
            }
        }


        #endregion

        #region Double-array utilities

        /// <summary>
        /// Element-wise combination of a and b, written into a when reUseA is set, otherwise into a new list
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="foo"></param>
        /// <param name="reUseA"></param>
        /// <returns></returns>
        public static TList MapCombine<TList>(this TList a, IList<double> b,
            Func<double, double, double> foo, bool reUseA = false)
            where TList : IList<double>, new()
        {
            // Result creation follows the same overwrite-or-append rule as Scale. b needs at least
            // a.Count entries. With reUseA, each a[i] is read before its slot is overwritten.
            var result = reUseA ? a : IListFactory<double, TList>(a);
            var preOverwrites = result.Count;
            for (int i = 0; i < a.Count; i++)
            {
                var val = foo(a[i], b[i]);
                if (i < preOverwrites)
                    result[i] = val;
                else result.Add(val);
            }
            return result;
        }

        public static TList Map<TList>(this TList a, Func<double, double> foo, bool reUseA = false)
            where TList : IList<double>, new()
        {
            // Same overwrite-or-append rule as MapCombine, applied to a single-argument function.
            var result = reUseA ? a : IListFactory<double, TList>(a);
            var preOverwrites = result.Count;
            for (int i = 0; i < a.Count; i++)
            {
                var val = foo(a[i]);
                if (i < preOverwrites)
                    result[i] = val;
                else result.Add(val);
            }
            return result;
        }

        public static TList IListFactory<T, TList>(this TList a) where TList : IList<T>, new()
        {
            TList result;
            // Arrays get a new array of a.Count, so callers assign by index. Lists get an empty
            // List with capacity a.Count, and any other type gets its parameterless constructor.
            // Callers use the resulting Count to choose between assigning and Add.
            if (a is T[])
                result = (TList)(object)new T[a.Count];
            else if (a is List<T>)
                result = (TList)(object)new List<T>(a.Count);
            else
                result = new TList();
            return result;
        }

        public static T[,] InitMatrix<T>(this T[,] D, int nDim0, int nDim1, T onDiagonal, T nonDiagonal)
        {
            // D is reused only when both dimensions already match. Otherwise a new matrix is
            // allocated, so callers must use the returned matrix.
            if (D == null || D.GetLength(0) != nDim0 || D.GetLength(1) != nDim1)
                D = new T[nDim0, nDim1];
            for (int i = 0; i < nDim0; i++)
                for (int j = 0; j < nDim1; j++)
                    D[i, j] = i == j ? onDiagonal : nonDiagonal;
            return D;
        }

        public static double[] ToArray(this double x, int n, double[] a = null)
        {
            // A supplied array is reused when it holds at least n entries. Entries past n are left
            // as they were, so the returned array may be longer than n.
            a = a != null && a.Length >= n ? a : new double[n];
            for (int i = 0; i < n; i++)
                a[i] = x;
            return a;
        }

        public static List<double> ToList(this double x, int n, List<double> a = null)
        {
            a = a == null ? new List<double>(n) : a;
            // A supplied list is cleared first, so it ends with exactly n copies of x.
            a.Clear();
            for (int i = 0; i < n; i++)
                a.Add(x);
            return a;
        }


        /// <summary>
        /// Allocating the larger by allocating to a hashset the smaller then looping the larger list 
        /// and checking whether membership is true then enlisting that entry
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <returns></returns>
        public static ICollection<T> HasInCommonWith<T>(this IEnumerable<T> A, IEnumerable<T> B)
        {
            var lA = A.Count();
            var lB = B.Count();
            // Swaps so that A is the smaller input, or the one already a HashSet, and is the side
            // hashed, while B is streamed. The three XORs exchange lA and lB without a temporary.
            if (lA > lB || (B is HashSet<T> && !(A is HashSet<T>)))
            {
                lB ^= lA;
                lA ^= lB;
                lB ^= lA;
                var swapper = A;
                A = B;
                B = swapper;
            }
            // An existing HashSet is used directly, with its own equality comparer.
            var aHash = A is HashSet<T> ? (HashSet<T>)A : new HashSet<T>(A);
            var result = new List<T>(Math.Min(lA, lB));
            // Result order follows the streamed collection, and its duplicates are repeated.
            foreach (var item in B)
                if (aHash.Contains(item))
                    result.Add(item);
            return result;
        }

        public static int CountInCommonWith<T>(this IEnumerable<T> A, IEnumerable<T> B)
        {
            var lA = A.Count();
            var lB = B.Count();
            // Same choice of which side to hash as HasInCommonWith, but only the matches are
            // counted.
            if (lA > lB || (B is HashSet<T> && !(A is HashSet<T>)))
            {
                lB ^= lA;
                lA ^= lB;
                lB ^= lA;
                var swapper = A;
                A = B;
                B = swapper;
            }
            var aHash = A is HashSet<T> ? (HashSet<T>)A : new HashSet<T>(A);
            int matches = 0;
            foreach (var item in B)
                if (aHash.Contains(item))
                    matches++;
            return matches;
        }

        public static double[][] ToJagged(this double[,] D)
        {
            int nRow = D.GetLength(0);
            // Produces independent row arrays, so later changes to D do not affect the result.
            int nCol = D.GetLength(1);
            double[][] result = new double[nRow][];
            for (int i = 0; i < nRow; i++)
            {
                result[i] = new double[nCol];
                for (int j = 0; j < nCol; j++)
                    result[i][j] = D[i, j];
            }
            return result;
        }


        public static double[,] ToMultiDim(this double[][] D)
        {
            int nRow = D.Length;
            // The column count comes from the first row, so D must be non-empty and every row at
            // least that long.
            int nCol = D[0].Length;
            double[,] result = new double[nRow, nCol];
            for (int i = 0; i < nRow; i++)
                for (int j = 0; j < nCol; j++)
                    result[i, j] = D[i][j];
            return result;
        }

        public static double[][] Copy(this double[][] source)
        {
            int n = source.Length;
            var res = new double[n][];
            // Copies every row into a new array, so the result shares no storage with source. Rows
            // may differ in length.
            for (int i = 0; i < n; i++)
            {
                var a = source[i];
                int m = a.Length;
                var b = new double[m];
                System.Array.Copy(a, b, m);
                res[i] = b;
            }
            return res;
        }

        /// <summary>
        /// Transposes the jagged matrix
        /// </summary>
        /// <param name="D"></param>
        /// <returns></returns>
        public static double[][] Transpose(this double[][] D)
        {
            int nRow = D.Length;
            // Output dimensions come from the first row's length, so every row must be at least
            // that long.
            int nCol = D[0].Length;
            double[][] result = new double[nCol][];
            for (int i = 0; i < nCol; i++)
            {
                result[i] = new double[nRow];
                for (int j = 0; j < nRow; j++)
                    result[i][j] = D[j][i];
            }
            return result;
        }
        #endregion
    }

}
