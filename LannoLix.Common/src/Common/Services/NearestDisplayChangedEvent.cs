/*
 * Handler type for IPositionManager's DisplayChanged event, carrying
 * NearestDisplayChangedEventArgs.
 */
namespace LannoLix.Common.Services
{
    public delegate void NearestDisplayChangedEvent(object sender, NearestDisplayChangedEventArgs args);
}
