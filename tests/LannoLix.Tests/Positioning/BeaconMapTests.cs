/*
 * Four beacons with known 2-D positions are turned into pairwise distances and rebuilt as
 * coordinates by WeightedMdsMapper. The test checks that every pairwise distance survives to six
 * decimals. It then uses MatchToThis to map the rebuilt points back onto the known positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Forum.Positioning;
using Xunit;

namespace LannoLix.Tests.Positioning
{
    public class BeaconMapTests
    {
        /// <summary>
        /// All test beacons share one Uuid and Major, so only Minor tells them apart as dictionary
        /// keys.
        /// </summary>
        private static Beacon B(int minor)
        {
            return new Beacon { Uuid = new Guid("921ebaaa-52ab-4fe5-bf00-aac13806630b"), Major = 1, Minor = minor };
        }

        [Fact]
        public void MdsMapKeepsDistancesAndMatchesBackOntoKnownCoordinates()
        {
            var known = new Dictionary<Beacon, double[]>
            {
                [B(1)] = new[] { 0.0, 0.0 },
                [B(2)] = new[] { 4.0, 0.0 },
                [B(3)] = new[] { 4.0, 3.0 },
                [B(4)] = new[] { 1.0, 5.0 },
            };

            var distances = known.CalculateDistances(1.0);
            var map = new WeightedMdsMapper(2).CreateMap(distances);

            Assert.Equal(4, map.Count);
            // MDS fixes points only up to rotation, reflection and translation, so at this stage
            // only the distances can be compared.
            foreach (var a in known.Keys)
                foreach (var b in known.Keys)
                    Assert.Equal(known[a].EuclideanDistance(known[b]), map[a].EuclideanDistance(map[b]), 6);

            var transform = known.MatchToThis<Beacon, Dictionary<Beacon, double[]>>(map, true);
            var keys = map.Keys.ToList();
            // After matching, each rebuilt point must land on its known coordinate, for example
            // B(3) back at (4, 3).
            var matched = transform(keys, keys.Select(k => map[k]), false);

            foreach (var k in known.Keys)
            {
                Assert.Equal(known[k][0], matched[k][0], 6);
                Assert.Equal(known[k][1], matched[k][1], 6);
            }
        }
    }
}
