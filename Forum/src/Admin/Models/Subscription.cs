/*
 * Links a venue to a service with a decimal count from a start date; End is nullable and may be
 * absent.
 */
using System;
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    [JsonObject]
    public class Subscription
    {
        public int Id { get; set; }
        public int VenueId { get; set; }
        public int ServiceId { get; set; }
        public decimal Count { get; set; }
        public DateTime Start { get; set; }
        public DateTime? End { get; set; }
    }
}
