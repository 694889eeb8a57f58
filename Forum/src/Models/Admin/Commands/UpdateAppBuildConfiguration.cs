/*
 * Carries a new build revision and store major and minor numbers for one app build, identified by
 * customer unique name, package name and platform.
 */
namespace Forum.Models.Admin.Commands
{
    public class UpdateAppBuildConfiguration
    {
        public string CustomerUniqueName { get; set; }
        public string PackageName { get; set; }
        public Forum.Admin.Models.Platforms Platform { get; set; }
        public int BuildRevision { get; set; }
        public int StoreMajor { get; set; }
        public int StoreMinor { get; set; }
    }
}
