/*
 * Seventeen unnumbered members, so values run 0 to 16 in declaration order. Inserting one mid-list
 * shifts every later value; for example, StatusBluetoothDisabled would move from 4 to 5.
 */
namespace LannoLix.Common.Services
{
    public enum PositionManagerStatusType
    {
        GeolocationDisabled,
        GeolocationEnabled,
        GeolocationGpsProviderDisabled,
        GeolocationGpsProviderEnabled,
        StatusBluetoothDisabled,
        StatusBluetoothEnabled,
        StatusInvalidOperatingSystem,
        StatusBeaconLocationServicesDisabled,
        StatusBeaconLocationPermissionDenied,
        StatusGeolocationPermissionDenied,
        RequireBetterLocationPermission,
        NoNearbyContentFound,
        NoGeolocationPositionAvailable,
        NoBeaconsRangedInRegion,
        NoBeaoconsMonitored,
        MapFollowUserPositionEnabled,
        MapFollowUserPositionDisabled,
    }
}
