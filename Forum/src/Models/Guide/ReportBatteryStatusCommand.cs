using System;
using System.Collections.Generic;

namespace Forum.Models.Guide
{
    /// <summary>
    /// Battery levels of the beacons the client has read.
    /// </summary>
    public class ReportBatteryStatusCommand
    {
        public Guid ClientId { get; set; }
        public bool? Test { get; set; }
        public List<BatteryStatus> BatteryStatuses { get; set; }
    }
}
