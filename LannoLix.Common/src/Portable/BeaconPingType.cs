/*
 * Four ping kinds: monitor entering or exiting, and ranged foreground or background.
 */
namespace LannoLix.Portable
{
    public enum BeaconPingType
    {
        MonitorEntering,
        MonitorExiting,
        RangedForeground,
        RangedBackground,
    }
}
