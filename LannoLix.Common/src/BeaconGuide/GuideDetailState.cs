/*
 * Three detail states, Shown, Hidden and Closed; Shown is 0 and the default.
 */
namespace LannoLix.BeaconGuide
{
    public enum GuideDetailState
    {
        Shown,
        Hidden,
        Closed,
    }
}
