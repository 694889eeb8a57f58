/*
 * Numbered 1 to 4 with no zero member, so default(ProximityType) is 0, which matches no name.
 */
namespace LannoLix.Portable.Models
{
    public enum ProximityType
    {
        Immediate = 1,
        Nearby = 2,
        InRange = 3,
        Unknown = 4,
    }
}
