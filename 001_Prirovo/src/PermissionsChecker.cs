using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Prirovo
{
    public static class PermissionsChecker
    {
        /// <summary>
        /// Asks for the permission when it is not granted yet, and returns its status.
        /// </summary>
        public static async Task<PermissionStatus> PermissionCheck(Permission permission, Page page)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                results.TryGetValue(permission, out status);
            }
            return status;
        }
    }
}
