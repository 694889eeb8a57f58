namespace Forum.Positioning
{
    /// <summary>
    /// All-pairs shortest paths (Floyd–Warshall) over a matrix of values.
    /// </summary>
    public static class ShortestPath
    {
        /// <summary>
        /// Replaces every D[i,j] in place with the shortest path value from i to j, adding values
        /// with <see cref="IValue.Plus"/>. A null cell means no edge; the diagonal is left as it is.
        /// </summary>
        /// <param name="D">Square matrix of edge values.</param>
        /// <param name="next">When given, receives the first intermediate node of each shortened path (-1 for a direct edge).</param>
        public static void CreateAllPaths(IValue[,] D, int[,] next)
        {
            int n = D.GetLength(0);
            if (next != null)
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        next[i, j] = -1;

            for (int k = 0; k < n; k++)
                for (int i = 0; i < n; i++)
                {
                    if (i == k || D[i, k] == null)
                        continue;
                    for (int j = 0; j < n; j++)
                    {
                        if (j == k || j == i || D[k, j] == null)
                            continue;
                        var viaK = D[i, k].Plus(D[k, j]);
                        if (D[i, j] == null || viaK.Value < D[i, j].Value)
                        {
                            D[i, j] = viaK;
                            if (next != null)
                                next[i, j] = k;
                        }
                    }
                }
        }
    }
}
