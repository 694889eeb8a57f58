/*
 * Search criteria for customers by partial name or partial unique name.
 */
namespace Forum.Models.Admin.Commands
{
    public class FindCustomer
    {
        public string PartialName { get; set; }

        public string PartialUniqueName { get; set; }
    }
}
