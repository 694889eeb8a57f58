/*
 * Two page kinds; Consumable is 0 and so the default.
 */
namespace LannoLix.Portable
{
    public enum GuidePageType
    {
        Consumable,
        Durable,
    }
}
