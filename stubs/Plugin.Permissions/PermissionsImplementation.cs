// Stand-in for Plugin.Permissions.PermissionsImplementation (Android part): the activity hands it
// the answers to permission requests.
namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>Requests are answered at once from the device stand-in, so no request waits for these answers.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
