// Stand-in for Xamarin.Essentials' Permissions: each permission the app asks about is the set of
// Android permissions behind it, and it is granted when the phone's granted permissions hold them
// all. A request shows no dialog: the phone answers from the same settings at once.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unlike Xamarin.Essentials, whose PermissionStatus also has Unknown, Disabled and Restricted,
    /// this stub has only Denied and Granted, so callers never see the other states here.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Granted,
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            return Task.FromResult(new TPermission().Status());
        }

        /// <summary>
        /// Unlike Xamarin.Essentials, which throws when a request is not made on the main thread,
        /// this stub answers from any thread.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            var permission = new TPermission();
            var status = permission.Status();
            Android.Phone.Log("permission", "request " + string.Join(",", permission.AndroidNames) + ": " + status);
            return Task.FromResult(status);
        }

        public abstract class BasePermission
        {
            /// <summary>The android.permission.* names this permission needs.</summary>
            internal abstract IEnumerable<string> AndroidNames { get; }

            internal PermissionStatus Status()
            {
                var granted = Android.Phone.GrantedPermissions;
                lock (granted)
                {
                    foreach (var name in AndroidNames)
                    {
                        if (!granted.Contains(name))
                            return PermissionStatus.Denied;
                    }
                }
                return PermissionStatus.Granted;
            }
        }

        public class LocationWhenInUse : BasePermission
        {
            internal override IEnumerable<string> AndroidNames => new[]
            {
                "android.permission.ACCESS_COARSE_LOCATION",
                "android.permission.ACCESS_FINE_LOCATION",
            };
        }

        /// <summary>From Android 10 (API 29) on, "always" also needs background location.</summary>
        public class LocationAlways : BasePermission
        {
            internal override IEnumerable<string> AndroidNames
            {
                get
                {
                    var names = new List<string>
                    {
                        "android.permission.ACCESS_COARSE_LOCATION",
                        "android.permission.ACCESS_FINE_LOCATION",
                    };
                    if (Android.Phone.SdkInt >= 29)
                        names.Add("android.permission.ACCESS_BACKGROUND_LOCATION");
                    return names;
                }
            }
        }

        public class Camera : BasePermission
        {
            internal override IEnumerable<string> AndroidNames => new[] { "android.permission.CAMERA" };
        }

        public class StorageRead : BasePermission
        {
            internal override IEnumerable<string> AndroidNames => new[] { "android.permission.READ_EXTERNAL_STORAGE" };
        }

        public class StorageWrite : BasePermission
        {
            internal override IEnumerable<string> AndroidNames => new[] { "android.permission.WRITE_EXTERNAL_STORAGE" };
        }
    }
}
