using System;
using System.Collections.Generic;

namespace Forum.Models.Guide
{
    /// <summary>
    /// A batch of the client's position reports.
    /// </summary>
    public class ReportClientLocationCommand
    {
        public Guid ClientId { get; set; }
        public bool? Test { get; set; }
        public List<ClientLocationReport> Reports { get; set; }
    }

    /// <summary>
    /// Where the client was at Time (UTC): its nearest display, the content it showed, its map
    /// position (X = longitude, Y = latitude) and its distances to the displays.
    /// </summary>
    public class ClientLocationReport
    {
        public DateTime Time { get; set; }
        public int? DisplayedContentId { get; set; }
        public int? NearestDisplayId { get; set; }
        public int? MapId { get; set; }
        public double? PositionX { get; set; }
        public double? PositionY { get; set; }
        public ClientDisplayDistance[] Distances { get; set; }
    }

    /// <summary>
    /// Statistics of the measured distance to one display over Samples measurements.
    /// </summary>
    public class ClientDisplayDistance
    {
        public int DisplayId { get; set; }
        public double Average { get; set; }
        public double AverageSquared { get; set; }
        public double Maximum { get; set; }
        public double Minimum { get; set; }
        public int Samples { get; set; }
    }
}
