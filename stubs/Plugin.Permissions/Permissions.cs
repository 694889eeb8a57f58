// Stand-in for Plugin.Permissions (CrossPermissions, Permission, PermissionStatus): each
// permission is granted or refused as StandIn.DeviceState says the person answers.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Calendar,
        Camera,
        Contacts,
        Location,
        LocationAlways,
        LocationWhenInUse,
        MediaLibrary,
        Microphone,
        Phone,
        Photos,
        Reminders,
        Sensors,
        Sms,
        Storage,
        Speech,
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown,
    }

    public interface IPermissions
    {
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);

        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);

        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new DevicePermissions();
    }

    class DevicePermissions : IPermissions
    {
        /// <summary>The device's name of a permission: the three location kinds are one ("Location").</summary>
        static string DeviceName(Permission permission) =>
            permission == Permission.LocationAlways || permission == Permission.LocationWhenInUse ? "Location" : permission.ToString();

        static PermissionStatus Status(Permission permission) =>
            StandIn.DeviceState.IsPermissionGranted(DeviceName(permission)) ? PermissionStatus.Granted : PermissionStatus.Denied;

        /// <summary>Android explains a permission again once the person has refused it.</summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) =>
            Task.FromResult(Status(permission) == PermissionStatus.Denied);

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                results[permission] = Status(permission);
            }
            return Task.FromResult(results);
        }

        /// <summary>Opens the phone's settings screen for the app; the host has no such screen to show.</summary>
        public bool OpenAppSettings() => false;
    }
}
