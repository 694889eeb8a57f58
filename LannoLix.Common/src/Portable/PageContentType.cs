/*
 * Thirteen content kinds numbered 0 to 12 in declaration order; Guide is 0 and Game is 12.
 */
namespace LannoLix.Portable
{
    public enum PageContentType
    {
        Guide,
        About,
        Feed,
        TwitterFeed,
        Nearby,
        Exhibitions,
        Podcast,
        Settings,
        Html,
        Intro,
        Venues,
        Url,
        Game,
    }
}
