using System.Collections.Generic;
using Forum.Positioning.WMDS;

namespace Forum.Positioning
{
	/// <summary>
	/// A mapper for mapping positions for the given beacons (holding distances)
	/// using multi dimensional scaling.
	/// The distances between the beacons are weighted using the weight
	/// of each distance. The recommended way of using this mapper is to collect distances on the
	/// phone (with multiple algorithms - probably) and send them to a central location
	/// (probably a PC), which calculates the positions for the beacons.
	/// 
	/// This class is not describing positions, as the relative position of the calculated map
	/// does not match to a actual anything.
	/// To make a relative collection of locations into a world location one would
	/// have to perform a transformation to align it to fit to a world grid (somehow).
	/// </summary>
	public class WeightedMdsMapper : IMapper
	{
		public int Dimensions { get; private set; }

		public WeightedMdsMapper (int dimensions)
		{
			this.Dimensions = dimensions;
		}

		#region IMapper implementation

		public IDictionary<Beacon, double []> CreateMap (Graph<WeightedDistance> distances)
		{
			// An empty graph yields null rather than an empty map, so callers must check for null.
			if (distances.NodeCount == 0)
				return null;
			// Missing pairs are filled in before the matrix is built; only direct edges end up in
			// the matrix.
			distances = distances.FillIndirectDistances ();

			IDictionary<Beacon, int> indices;
			double[,] distArray;
			double [][] weights;
			ToDistanceMatrix (distances, out distArray, out weights, out indices);

			double [] eigenvalues;
			double [][] eigenvectors;
			double [] strain;
			// Iterations are fixed at 100 major steps.
			var positions = WeightedMDS.Calculate (distArray, weights, Dimensions,
			                                   100, out eigenvalues, out eigenvectors, out strain);

			var map = new Dictionary<Beacon, double []> ();
			foreach (var beacon in indices.Keys) {
				// Each beacon gets the row of the result at the index given to it in
				// ToDistanceMatrix, so both must use the same indices.
				map [beacon] = positions [indices [beacon]];
			}
			return map;
		}

		#endregion IMapper implementation

		/// <summary>
		/// Indices are handed out in the order beacons first appear as edge endpoints. A node that
		/// never appears on an edge gets no index, and its row keeps zero distance and zero weight.
		/// </summary>
		public static void ToDistanceMatrix (Graph<WeightedDistance> liveDistances, out double[,] distances, out double[][] weights, out IDictionary<Beacon, int> indices)
		{
			int size = liveDistances.NodeCount;
			distances = new double[size, size];
			weights = Data.CreateJagged (size, size, 0.0);
			indices = new Dictionary<Beacon, int> ();

			foreach (Edge<WeightedDistance> edge in liveDistances) {
				if (!indices.ContainsKey (edge.From)) {
					indices [edge.From] = indices.Count;
					distances [indices [edge.From], indices [edge.From]] = 0.0;
					weights [indices [edge.From]] [indices [edge.From]] = 0.0;
				}
				if (!indices.ContainsKey (edge.To)) {
					indices [edge.To] = indices.Count;
					distances [indices [edge.To], indices [edge.To]] = 0.0;
					weights [indices [edge.To]] [indices [edge.To]] = 0.0;
				}
				// Each edge is written symmetrically. If the same pair occurs more than once, the
				// last edge overwrites earlier values.
				distances [indices [edge.From], indices [edge.To]] = edge.Value.Distance;
				distances [indices [edge.To], indices [edge.From]] = edge.Value.Distance;
				weights [indices [edge.From]] [indices [edge.To]] = edge.Value.Weight;
				weights [indices [edge.To]] [indices [edge.From]] = edge.Value.Weight;
			}
		}
	}
}
