// Stand-in for Android.Manifest.Permission and Android.Provider.Settings: the names of the
// permissions the app asks for and of the system settings screen it opens.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Telecom
{
    // MainActivity imports Android.Telecom but calls nothing in it; C# only needs the namespace to
    // exist, which this internal marker gives without adding any surface.
    internal static class NamespaceMarker
    {
    }
}
