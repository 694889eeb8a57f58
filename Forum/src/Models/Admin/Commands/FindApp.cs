/*
 * Search criteria for apps: a customer by id or by unique name, plus partial app and package
 * names.
 */
namespace Forum.Models.Admin.Commands
{
    public class FindApp
    {
        public int? CustomerId { get; set; }

        public string CustomerUniqueName { get; set; }
        public string PartialName { get; set; }
        public string PartialPackageName { get; set; }
    }
}
