/*
 * Plain data containers with no behaviour: DistanceMeasurement holds summary statistics for one
 * from/to pair of integer ids (average, average of squares, minimum, maximum, count and an
 * optional calibrated power), and RssiMap groups a sequence of them with a set of nullable numeric
 * settings.
 */
using System.Collections.Generic;
using System.Linq;

namespace LannoLix.Common.Models
{
    public class DistanceMeasurement
    {
        public int from { get; set; }
        public int to { get; set; }
        public double average { get; set; }
        public double averagesquared { get; set; }
        public double minimum { get; set; }
        public double maximum { get; set; }
        public int count { get; set; }
        public int? calibratedPower { get; set; }
    }

    public class RssiMap
    {
        public IEnumerable<DistanceMeasurement> measurements { get; set; }
        public double? smoothingWeight { get; set; }
        public double? minimumRelativeDistance { get; set; }
        public int? numberOfBeacons { get; set; }
        public int? dimensions { get; set; }
        public int? foregroundScanInterval { get; set; }
        public int? foregroundWaitTime { get; set; }
    }
}
