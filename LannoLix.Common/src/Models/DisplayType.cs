/*
 * Four display kinds; Na is 0 and so the default.
 */
namespace LannoLix.Models
{
    public enum DisplayType
    {
        Na,
        gps,
        Beacon,
        Screen,
    }
}
