using System.Collections.Generic;

namespace Forum.Positioning
{
    /// <summary>
    /// Creates a (relative) map of beacon coordinates from the distances between beacons.
    /// </summary>
    public interface IMapper
    {
        IDictionary<Beacon, double[]> CreateMap(Graph<WeightedDistance> distances);
    }
}
