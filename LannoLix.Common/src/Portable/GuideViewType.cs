/*
 * Six view kinds; Main comes first, so it is the default value.
 */
namespace LannoLix.Portable
{
    public enum GuideViewType
    {
        Main,
        Detail,
        Game,
        Back,
        Explore,
        Map,
    }
}
