/*
 * Undefined comes first, so an unset orientation value reads as Undefined.
 */
namespace LannoLix.Common.Helpers
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait,
    }
}
