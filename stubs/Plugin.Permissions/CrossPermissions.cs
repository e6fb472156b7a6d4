// Stand-in for the Plugin.Permissions package (not served here): the device's permission
// prompts. Every permission is Granted at first; a test's own SetStatus call changes one, and a
// request then answers that status, as a user who refuses would.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public class LocationWhenInUsePermission { }

    public class StoragePermission { }

    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();

        readonly Dictionary<Type, PermissionStatus> _statuses = new Dictionary<Type, PermissionStatus>();

        public void SetStatus<T>(PermissionStatus status) => _statuses[typeof(T)] = status;

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() =>
            Task.FromResult(_statuses.TryGetValue(typeof(T), out var status) ? status : PermissionStatus.Granted);

        public Task<PermissionStatus> RequestPermissionAsync<T>() => CheckPermissionStatusAsync<T>();
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }
}
