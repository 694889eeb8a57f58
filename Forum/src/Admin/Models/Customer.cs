/*
 * Describes a customer: contact and billing details, build and theme settings, brand colours, and
 * the customer's venues and apps. Venue and AppConfiguration each point back through a Customer
 * property that is ignored in JSON, so a customer serializes with its children without looping.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    [JsonObject]
    public class Customer
    {
        /// <summary>
        /// Both child lists start empty, so items can be added without a null check.
        /// </summary>
        public Customer()
        {
            Apps = new List<AppConfiguration>();
            Venues = new List<Venue>();
        }

        public string BasePath { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string MailingAddress { get; set; }
        public string BillingAddress { get; set; }
        public string GeneralEmail { get; set; }
        public string NotificationEmail { get; set; }
        public string BillingEmail { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string UniqueName { get; set; }
        public string BuildTheme { get; set; }
        public string ConfigFile { get; set; }
        public string ForumDomain { get; set; }
        public string ExternalBillingSystemId { get; set; }
        public string ColourAccent { get; set; }
        /// <summary>
        /// These seven colour strings match the colour set on Venue and on UpdateCustomer.
        /// </summary>
        public string ColourNavigationBarTitle { get; set; }
        public string ColourPrimary { get; set; }
        public string ColourPrimaryDark { get; set; }
        public string ColourWindowBackground { get; set; }
        public string ColourMenuBackground { get; set; }
        public string ColourMenuFooter { get; set; }

        public string AppTheme { get; set; }

        public IList<Venue> Venues { get; set; }

        public IList<AppConfiguration> Apps { get; set; }
    }
}
