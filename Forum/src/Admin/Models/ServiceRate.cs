/*
 * One rate for a service from a start date; End is nullable, so a rate may have no end date.
 */
using System;
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    [JsonObject]
    public class ServiceRate
    {
        public int Id { get; set; }
        public int ServiceId { get; set; }
        public decimal Rate { get; set; }
        public DateTime Start { get; set; }
        public DateTime? End { get; set; }
    }
}
