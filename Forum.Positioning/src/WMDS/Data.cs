namespace Forum.Positioning.WMDS
{
    /// <summary>
    /// Array helpers for the MDS code.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// Creates a jagged array of rows x cols filled with the given value.
        /// </summary>
        public static double[][] CreateJagged(int rows, int cols, double fill)
        {
            var r = new double[rows][];
            for (int i = 0; i < rows; i++)
            {
                r[i] = new double[cols];
                for (int j = 0; j < cols; j++)
                    r[i][j] = fill;
            }
            return r;
        }
    }
}
