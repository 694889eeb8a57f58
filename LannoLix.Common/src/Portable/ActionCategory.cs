/*
 * Two categories, Page and Content; Page is 0 and the default.
 */
namespace LannoLix.Portable
{
    public enum ActionCategory
    {
        Page,
        Content,
    }
}
