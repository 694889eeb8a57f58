/*
 * Batches of RSSI samples are fed to Positioner, and the test checks which beacon counts as
 * nearest. It also checks which phone-to-beacon edges stay live once a beacon stops reporting.
 */
using System;
using System.Linq;
using Forum.Positioning;
using Xunit;

namespace LannoLix.Tests.Positioning
{
    public class PositionerTests
    {
        /// <summary>
        /// Every sample carries the same calibrated power of -59, so a stronger RSSI means a nearer
        /// beacon: -62 beats -80.
        /// </summary>
        private static RssiSample S(int minor, int rssi)
        {
            return new RssiSample
            {
                Beacon = new Beacon { Uuid = new Guid("921ebaaa-52ab-4fe5-bf00-aac13806630b"), Major = 1, Minor = minor, CalibratedReceivedPower = -59 },
                Time = DateTime.UtcNow,
                Rssi = rssi
            };
        }

        [Fact]
        public void StrongestBeaconIsNearestAndStaleBeaconDropsOut()
        {
            // With StaleCount 1, beacon 1 missing from the next two batches is enough to drop it.
            var positioner = new Positioner(null) { StaleCount = 1, SmoothingWeight = 0.5, MinimumRelativeDistance = 0.2 };

            positioner.AddSamples(new[] { S(1, -62), S(2, -80) });
            Assert.Equal(1, positioner.Nearest.Minor);
            Assert.Equal(2, positioner.LiveRssi.Count());

            positioner.AddSamples(new[] { S(2, -80) });
            positioner.AddSamples(new[] { S(2, -80) });

            Assert.Equal(2, positioner.Nearest.Minor);
            var edge = Assert.Single(positioner.LiveRssi);
            // The edge may point either way, so the test takes whichever end is not the phone and
            // expects beacon 2.
            Assert.Equal(2, (edge.From.Equals(positioner.Phone) ? edge.To : edge.From).Minor);
        }
    }
}
