/*
 * Handler type for IPositionManager's event of the same name, NearbyBeaconRangeChanged.
 */
namespace LannoLix.Common.Services
{
    public delegate void NearbyBeaconRangeChanged(object sender, NearbyBeaconRangeChangedEventArgs args);
}
