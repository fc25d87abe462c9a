// Stand-in for the Android part of Plugin.Permissions (Plugin.Permissions.PermissionsImplementation).
// On this phone a permission request is answered at once (DeviceState.AllowPermissions in stubs/Device),
// so no request waits for the activity's result and there is nothing to complete here.
using Android.Content.PM;

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}
