using System.Collections.Generic;
using System.Linq;

namespace Forum.Positioning
{
    /// <summary>
    /// Takes live RSSI samples of the beacons around the phone and keeps, per beacon, a smoothed
    /// RSSI (a <see cref="FeedbackFilter"/> on the edge phone-beacon of <see cref="LiveRssi"/>) and
    /// the nearest selectable beacon.
    /// </summary>
    public class Positioner
    {
        private readonly Graph<StatisticalValue> liveRssi = new Graph<StatisticalValue>(false);

        /// <summary>
        /// Per beacon, the number of the AddSamples round it was last heard in.
        /// </summary>
        private readonly Dictionary<Beacon, int> lastSeen = new Dictionary<Beacon, int>();

        private int round;

        /// <summary>
        /// RSSI measured between the beacons (calibration map); may be null.
        /// </summary>
        public Graph<StatisticalValue> BeaconDistances { get; private set; }

        /// <summary>
        /// How many of the strongest beacons LiveRssi gives (0: all).
        /// </summary>
        public int NumberOfBeaconsInPositioning { get; set; }

        /// <summary>
        /// Number of AddSamples rounds a beacon may go unheard before it is dropped.
        /// </summary>
        public int StaleCount { get; set; }

        public int Dimensions { get; set; }

        /// <summary>
        /// Weight of a new sample in the smoothed RSSI (see FeedbackFilter).
        /// </summary>
        public double SmoothingWeight { get; set; }

        /// <summary>
        /// Relative amount by which another beacon must seem closer than the current nearest
        /// one to replace it, e.g. 0.2: at most 80 % of its distance.
        /// </summary>
        public double MinimumRelativeDistance { get; set; }

        /// <summary>
        /// Beacons that may become <see cref="Nearest"/>; null: all.
        /// </summary>
        public List<Beacon> SelectableBeacons { get; set; }

        /// <summary>
        /// The node standing for the phone in <see cref="LiveRssi"/>.
        /// </summary>
        public Beacon Phone { get; } = new Beacon();

        public Beacon Nearest { get; private set; }

        public Positioner(Graph<StatisticalValue> beaconDistances)
        {
            BeaconDistances = beaconDistances;
        }

        /// <summary>
        /// Edges phone-beacon with the smoothed RSSI, strongest first.
        /// </summary>
        public IEnumerable<Edge<StatisticalValue>> LiveRssi
        {
            get
            {
                var edges = liveRssi.OrderByDescending(e => e.Value.Average);
                return NumberOfBeaconsInPositioning > 0 ? edges.Take(NumberOfBeaconsInPositioning).ToList() : edges.ToList();
            }
        }

        /// <summary>
        /// Adds one ranging round of samples: smooths each beacon's RSSI, drops beacons unheard
        /// for more than StaleCount rounds, and updates the nearest beacon.
        /// </summary>
        public void AddSamples(IEnumerable<RssiSample> samples)
        {
            round++;
            foreach (var sample in samples)
            {
                var filter = liveRssi[Phone, sample.Beacon];
                if (filter == null)
                    liveRssi[Phone, sample.Beacon] = filter = new FeedbackFilter(SmoothingWeight);
                filter.Include(sample.Rssi);
                lastSeen[sample.Beacon] = round;
            }

            foreach (var stale in lastSeen.Where(b => round - b.Value > StaleCount).Select(b => b.Key).ToList())
            {
                liveRssi.Remove(Phone, stale);
                lastSeen.Remove(stale);
            }

            var candidates = liveRssi.Select(e => e.From.Equals(Phone) ? e.To : e.From)
                .Where(b => SelectableBeacons == null || SelectableBeacons.Contains(b))
                .ToDictionary(b => b, Distance);
            if (candidates.Count == 0)
            {
                Nearest = null;
                return;
            }

            var best = candidates.OrderBy(c => c.Value).First();
            if (Nearest == null || !candidates.ContainsKey(Nearest)
                || best.Value < candidates[Nearest] * (1 - MinimumRelativeDistance))
                Nearest = best.Key;
        }

        /// <summary>
        /// Relative distance to a beacon from its smoothed RSSI and its calibrated power (the RSSI
        /// at 1 m) by free-space path loss: 20 dB less is 10 times as far.
        /// </summary>
        private double Distance(Beacon beacon)
        {
            var rssi = liveRssi[Phone, beacon].Average;
            return ((beacon.CalibratedReceivedPower.GetValueOrDefault() - rssi) / 2).FromDeciBel();
        }
    }
}
