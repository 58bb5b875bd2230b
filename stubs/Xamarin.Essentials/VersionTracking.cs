// Stand-in for Xamarin.Essentials' VersionTracking: the build of the app installed now, which is
// the manifest's versionCode.
namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static string CurrentBuild => AppInfo.BuildString;
    }
}
