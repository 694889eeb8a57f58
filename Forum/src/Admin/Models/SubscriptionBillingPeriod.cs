/*
 * One billing period of a subscription, with required start and end dates and the invoice and
 * invoice-item ids from an external billing system.
 */
using System;
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    [JsonObject]
    public class SubscriptionBillingPeriod
    {
        public int Id { get; set; }
        public int SubscriptionId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string ExternalInvoiceItemId { get; set; }
        public string ExternalInvoiceId { get; set; }
    }
}
