/*
 * Identifies one app build by customer unique name, package name and platform.
 */
namespace Forum.Models.Admin.Commands
{
    public class GetNextRevision
    {
        public string CustomerUniqueName { get; set; }
        public string PackageName { get; set; }
        public Forum.Admin.Models.Platforms Platform { get; set; }
    }
}
