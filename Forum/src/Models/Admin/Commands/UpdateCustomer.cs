/*
 * Carries customer fields for an update: contact and billing details, domain, external billing id,
 * seven colours and the app theme. It has none of Customer's BasePath, BuildTheme, ConfigFile,
 * Venues or Apps.
 */
namespace Forum.Models.Admin.Commands
{
    public class UpdateCustomer
    {
        /// <summary>
        /// Nullable, so a request can arrive without an id.
        /// </summary>
        public int? Id { get; set; }
        public string Name { get; set; }
        public string MailingAddress { get; set; }
        public string BillingAddress { get; set; }
        public string GeneralEmail { get; set; }
        public string NotificationEmail { get; set; }
        public string BillingEmail { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string UniqueName { get; set; }
        public string ForumDomain { get; set; }
        public string ExternalBillingSystemId { get; set; }

        /// <summary>
        /// These are the same seven colour names as on Customer and Venue.
        /// </summary>
        public string ColourAccent { get; set; }
        public string ColourNavigationBarTitle { get; set; }
        public string ColourPrimary { get; set; }
        public string ColourPrimaryDark { get; set; }
        public string ColourWindowBackground { get; set; }
        public string ColourMenuBackground { get; set; }
        public string ColourMenuFooter { get; set; }

        public string AppTheme { get; set; }
    }
}
