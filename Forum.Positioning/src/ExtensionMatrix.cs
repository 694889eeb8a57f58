using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Forum.Positioning
{
    /// <summary>
    /// Conversions between arrays and MathNet matrices, and row-wise matrix operations.
    /// </summary>
    public static class ExtensionMatrix
    {
        /// <summary>
        /// A rows x cols matrix with diagValue on the diagonal and 0 elsewhere.
        /// </summary>
        public static Matrix<double> ToDiagonalMatrix(int diagValue, int rows, int cols)
        {
            return Matrix<double>.Build.DiagonalIdentity(rows, cols) * diagValue;
        }

        public static Matrix<double> ToMatrix(this double[,] M)
        {
            return Matrix<double>.Build.DenseOfArray(M);
        }

        /// <summary>
        /// Each array becomes a row (rowsAreRows) or a column of the matrix.
        /// </summary>
        public static Matrix<double> ToMatrix(this IEnumerable<double[]> rows, bool rowsAreRows)
        {
            return rowsAreRows ? Matrix<double>.Build.DenseOfRowArrays(rows) : Matrix<double>.Build.DenseOfColumnArrays(rows);
        }

        public static Matrix<double> SubtractFromRows(this Matrix<double> M, double[] p, bool modifyOriginal = false)
        {
            return M.AddToRows(p.Select(v => -v).ToArray(), modifyOriginal);
        }

        public static Matrix<double> AddToRows(this Matrix<double> M, double[] p, bool modifyOriginal = false)
        {
            M = modifyOriginal ? M : M.Clone();
            for (int r = 0; r < M.RowCount; r++)
                for (int c = 0; c < M.ColumnCount; c++)
                    M[r, c] += p[c];
            return M;
        }

        /// <summary>
        /// Pairs the keys in order with the rows (rowsAreEntries) or the columns of the matrix.
        /// </summary>
        public static Txyz ToDictionary<TKey, Txyz>(this Matrix<double> M, IEnumerable<TKey> keys, bool rowsAreEntries) where Txyz : Dictionary<TKey, double[]>, new()
        {
            var r = new Txyz();
            int i = 0;
            foreach (var key in keys)
            {
                r[key] = rowsAreEntries ? M.Row(i).ToArray() : M.Column(i).ToArray();
                i++;
            }
            return r;
        }
    }
}
