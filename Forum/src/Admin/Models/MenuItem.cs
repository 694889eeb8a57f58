/*
 * Names of app menu entries; implicit values run 0 to 9 in declaration order.
 */
namespace Forum.Admin.Models
{
    public enum MenuItem
    {
        Guide,
        Exhibition,
        About,
        Beacons,
        Rss,
        Twitter,
        Podcast,
        Settings,
        Intro,
        Developer
    }
}
