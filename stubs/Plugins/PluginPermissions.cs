// Stand-in for Plugin.Permissions (not served by any registry): the pre-6.0 API; this device has every permission granted, so checks and requests answer Granted.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        static readonly IPermissions _current = new PermissionsImplementation();

        public static IPermissions Current => _current;

        class PermissionsImplementation : IPermissions
        {
            /// <summary>
            /// Every check and request answers Granted without asking. The real plugin prompts the
            /// user and can also answer Denied, Restricted or Unknown, which this enum lacks.
            /// </summary>
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            {
                return Task.FromResult(PermissionStatus.Granted);
            }

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                return Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
            }
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }

    public enum Permission
    {
        Camera,
        Contacts,
        Location,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Granted
    }
}
