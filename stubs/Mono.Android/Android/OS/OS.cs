// Stand-in for android.os: Build (the phone's maker, model and Android version, from the phone's
// settings), the binder a bound service hands to its clients, and Environment's public folders,
// which lie under the phone's data folder.
using System.IO;

namespace Android.OS
{
    public static class Build
    {
        public static string Manufacturer => Android.Phone.Manufacturer;
        public static string Model => Android.Phone.Model;

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Android.Phone.SdkInt;
            public static string Release => Android.Phone.OsVersion;
        }
    }

    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        O = 26,
    }

    /// <summary>IBinder: what a bound service gives to its clients.</summary>
    public interface IBinder
    {
        bool IsBinderAlive { get; }
    }

    /// <summary>A local binder: alive while the service that made it has not been destroyed.</summary>
    public class Binder : Java.Lang.Object, IBinder
    {
        public bool IsBinderAlive => !IsDisposed;
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";

        /// <summary>The phone's shared folder of that type (Download, Pictures, ...), created when missing.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = Path.Combine(Android.Phone.DataDir, type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}
