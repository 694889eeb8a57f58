/*
 * Source of the user's position, beacons or GPS, numbered from 1.
 */
namespace Forum.Models {
    public enum UserPositionSource {
        Beacons = 1,
        Gps = 2
    }
}
