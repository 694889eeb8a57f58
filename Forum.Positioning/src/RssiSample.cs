using System;

namespace Forum.Positioning
{
    /// <summary>
    /// One received signal strength reading of a beacon.
    /// </summary>
    public class RssiSample
    {
        public Beacon Beacon { get; set; }

        public DateTime Time { get; set; }

        public int Rssi { get; set; }
    }
}
