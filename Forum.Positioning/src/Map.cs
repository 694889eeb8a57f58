using System.Collections.Generic;

namespace Forum.Positioning
{
    /// <summary>
    /// Provides mapping functionalities.
    /// </summary>
    public static class Map
    {
        /// <summary>
        /// Calculates distances between node coordinates.
        /// </summary>
        /// <param name="map">Map with vectorial entries for nodes.</param>
        /// <param name="weight">Weight To be included for each edge (e.g. distance).</param>
        /// <returns>Graph with distance values</returns>
        public static Graph<WeightedDistance> CalculateDistances(this IDictionary<Beacon, double[]> map, double weight = 0.0)
        {
            // The graph is undirected, so each unordered pair is written twice with the same
            // value, and self-pairs get distance 0.
            var g = new Graph<WeightedDistance>(false);

            foreach (var from in map.Keys)
            {
                foreach (var to in map.Keys)
                {
                    // Each edge gets the same weight; points of different dimensions go straight
                    // to EuclideanDistance unchecked.
                    g[from,to] = new WeightedDistance(map[from].EuclideanDistance(map[to]),weight);
                }
            }

            return g;
        }
    }
}
