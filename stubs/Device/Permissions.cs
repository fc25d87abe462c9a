// Stands in for Plugin.Permissions (Plugin.Permissions.Abstractions): a check answers Granted once granted; a
// request answers as the user does (DeviceState.AllowPermissions). The Android-side
// PermissionsImplementation.OnRequestPermissionsResult lives in stubs/Android.
using System.Collections.Generic;
using System.Threading.Tasks;
using GroupDiscount.Stubs;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Photos, Storage }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        internal static readonly HashSet<Permission> Granted = new HashSet<Permission>();

        public static IPermissions Current { get; } = new Implementation();

        sealed class Implementation : IPermissions
        {
            /// <summary>
            /// This gives Denied unless an earlier request here granted the permission; it never
            /// asks the operating system as Plugin.Permissions does.
            /// </summary>
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            {
                lock (Granted)
                    return Task.FromResult(Granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                var results = new Dictionary<Permission, PermissionStatus>();
                lock (Granted)
                    foreach (var p in permissions)
                    {
                        // No prompt is shown. A grant lasts until DeviceState.Reset, so a
                        // permission stays Granted even after AllowPermissions turns false.
                        if (DeviceState.AllowPermissions) Granted.Add(p);
                        results[p] = Granted.Contains(p) ? PermissionStatus.Granted : PermissionStatus.Denied;
                    }
                return Task.FromResult(results);
            }
        }
    }
}
