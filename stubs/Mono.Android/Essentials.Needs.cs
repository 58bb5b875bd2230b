// Stand-in for Android's Content.PM.Permission: the answer to a runtime permission request, which
// the Xamarin.Essentials stand-in's Platform.OnRequestPermissionsResult takes.
namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
