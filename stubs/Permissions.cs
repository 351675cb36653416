// Replacement for the Plugin.Permissions plug-in (CrossPermissions), which no registry here serves.
// This is a stand-in written from the app's calls: every permission is granted unless a test sets
// another answer through CrossPermissions.Current.Status.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        static readonly Lazy<PermissionsImplementation> _current =
            new Lazy<PermissionsImplementation>(() => new PermissionsImplementation());

        public static PermissionsImplementation Current => _current.Value;
    }

    public class PermissionsImplementation
    {
        /// <summary>
        /// The status every permission has, and the answer the user gives to every request.
        /// </summary>
        public PermissionStatus Status { get; set; } = PermissionStatus.Granted;

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(Status);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                results[permission] = Status;
            }

            return Task.FromResult(results);
        }

        /// <summary>
        /// There is no settings screen to open; reports success like a phone that opened it.
        /// </summary>
        public bool OpenAppSettings()
        {
            return true;
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location,
        Camera,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}
