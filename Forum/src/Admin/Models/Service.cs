/*
 * A billable service with its dated rates; Rates stays null until assigned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    [JsonObject]
    public class Service
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public IList<ServiceRate> Rates { get; set; }
    }
}
