/*
 * Handler type for the StatusChanged event declared by IPositionManager.
 */
namespace LannoLix.Common.Services
{
    public delegate void PositionManagerStatusChanged(object sender, PositionManagerStatusChangedEventArgs args);
}
