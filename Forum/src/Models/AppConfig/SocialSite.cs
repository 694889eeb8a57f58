/*
 * One social link with type, title, URL and icon; OpenByDeviceSystem starts true unless JSON sets
 * it.
 */
namespace Forum.Models.AppConfig
{
    public class SocialSite
    {
        public SocialSiteType SocialSiteType { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string Icon { get; set; }
        public string IconColor { get; set; }

        public bool OpenByDeviceSystem { get; set; } = true;
    }
}
