/*
 * App update request; Id and CustomerId are nullable, so either may be absent.
 */
namespace Forum.Models.Admin.Commands
{
    public class UpdateAppConfiguration
    {
        public int? Id { get; set; }
        public int? CustomerId { get; set; }

        public string PackageName { get; set; }

        public bool BackgroundAudio { get; set; }
    }
}
