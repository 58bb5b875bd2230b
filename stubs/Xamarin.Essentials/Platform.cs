// Stand-in for Xamarin.Essentials' Platform on Android: remembers the activity the app runs in,
// and takes the answers to the activity's permission requests into the phone's granted
// permissions.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        /// <summary>
        /// Requests from Permissions answer at once, so none is waiting here; the grants the user
        /// gave are recorded on the phone.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (permissions == null || grantResults == null)
                return;
            var granted = Android.Phone.GrantedPermissions;
            lock (granted)
            {
                for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
                {
                    if (grantResults[i] == Permission.Granted)
                        granted.Add(permissions[i]);
                }
            }
        }
    }
}
