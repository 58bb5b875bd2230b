// Stand-in for android.app.Application: the app's process-wide context and the package facts the
// phone reads from the Droid manifest (package name, version name and code).
namespace Android.App
{
    public class Application : Android.Content.Context
    {
        /// <summary>The manifest's package name; the phone fills it from AndroidManifest.xml.</summary>
        public static string PackageNameValue { get; set; } = "it.obteren.galvatia";
        public static string VersionName { get; set; } = "1.0";
        public static long VersionCode { get; set; } = 1;

        public static Android.Content.Context Context { get; } = new Application();

        public override Android.Content.Context ApplicationContext => this;
    }
}
