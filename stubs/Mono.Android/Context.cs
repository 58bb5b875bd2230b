// Stand-in for Android's Context, Activity, Application and Bundle: the app's context on the
// phone, with the folders Android gives an app under the phone's data folder.
using System.IO;

namespace Android.Content
{
    public class Context
    {
        public virtual string PackageName => Android.App.Application.PackageNameValue;
        public virtual Context ApplicationContext => Android.App.Application.Context;

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(Android.Phone.DataDir, "files", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
    }

    public class Application : Android.Content.Context
    {
        /// <summary>The manifest's package name; the phone fills it from AndroidManifest.xml.</summary>
        public static string PackageNameValue { get; set; } = "it.obteren.galvatia";
        public static string VersionName { get; set; } = "1.0";
        public static long VersionCode { get; set; } = 1;

        public static Android.Content.Context Context { get; } = new Application();
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) => AbsolutePath = Path.GetFullPath(path);
        public string AbsolutePath { get; }
    }
}
