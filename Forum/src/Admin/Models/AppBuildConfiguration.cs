/*
 * Holds build numbering for one app on one platform: a build revision plus store major and minor
 * numbers.
 */
using Newtonsoft.Json;

namespace Forum.Admin.Models
{
    public class AppBuildConfiguration
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        [JsonIgnore]
        public AppConfiguration App { get; set; }

        public Platforms Platform { get; set; }
        public int BuildRevision { get; set; }
        public int StoreMajor { get; set; }
        public int StoreMinor { get; set; }
    }
}
