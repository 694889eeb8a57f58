/*
 * Groups image definitions into icon and launch-image lists, both null until set.
 */
using System.Collections.Generic;

namespace Forum.Admin.Models
{
    public class OutputDefinitions
    {
        public List<ImageDefinition> Icons { get; set; }
        public List<ImageDefinition> LaunchImages { get; set; }
    }
}
