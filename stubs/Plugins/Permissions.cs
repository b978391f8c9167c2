// Stand-in for Plugin.Permissions: the phone's permission dialog. A request asks
// "allow <permission>? y/n" on the console; a yes is remembered while the program runs.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, Location, Storage }

    /// <summary>
    /// Only Denied and Granted exist in this stub, while the real library also reports statuses
    /// such as Unknown and Restricted.
    /// </summary>
    public enum PermissionStatus { Denied, Granted }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        readonly HashSet<Permission> granted = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                if (!granted.Contains(permission)
                    && DevicePrompt.Ask("allow " + permission.ToString().ToLowerInvariant() + "? y/n").ToLowerInvariant().StartsWith("y"))
                    granted.Add(permission);
                result[permission] = granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
            return Task.FromResult(result);
        }
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }
}
