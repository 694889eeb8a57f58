/*
 * Handler signature for the DistancesChanged event that IPositionManager declares.
 */
namespace LannoLix.Common.Services
{
    public delegate void DisplayDistancesChanged(object sender, DisplayDistancesChangedEventArgs args);
}
