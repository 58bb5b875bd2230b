// Stand-in for Xamarin.Essentials' AppInfo: the app's package name, version name and version code
// as the phone read them from the Droid project's AndroidManifest.xml.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string PackageName => Android.App.Application.PackageNameValue;

        /// <summary>The manifest's versionName.</summary>
        public static string VersionString => Android.App.Application.VersionName;

        public static Version Version => VersionText.Parse(VersionString);

        /// <summary>The manifest's versionCode.</summary>
        public static string BuildString => Android.App.Application.VersionCode.ToString(CultureInfo.InvariantCulture);
    }
}
