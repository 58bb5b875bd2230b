// Stand-in for android.content.Context (Android.Content.Context): the app's handle on the phone.
// Its folders lie under the phone's data folder; broadcasts, activities, services, system services
// and permissions all go through the phone (Android.Phone), which does Android's part.
using System.IO;
using Android.Content.PM;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string DownloadService = "download";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";

        public virtual string PackageName => Android.App.Application.PackageNameValue;
        public virtual Context ApplicationContext => Android.App.Application.Context;

        /// <summary>The app's own external folder of the given type, created when missing.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(Android.Phone.DataDir, "files", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>The phone's system service of that name (location, notification, ...), or null.</summary>
        public virtual Java.Lang.Object GetSystemService(string name) => Android.Phone.GetSystemService(name);

        /// <summary>From now on every broadcast matching the filter reaches the receiver, on the UI thread.</summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Android.Phone.RegisterReceiver(this, receiver, filter);
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => Android.Phone.UnregisterReceiver(receiver);

        public void SendBroadcast(Intent intent) => Android.Phone.SendBroadcast(intent);

        /// <summary>Starts an activity the manifest declares; ActivityNotFoundException otherwise.</summary>
        public virtual void StartActivity(Intent intent) => Android.Phone.StartActivity(intent);

        public ComponentName StartService(Intent service) => Android.Phone.StartService(service);

        public bool StopService(Intent service) => Android.Phone.StopService(service);

        public bool BindService(Intent service, IServiceConnection conn, Bind flags) => Android.Phone.BindService(service, conn, flags);

        public void UnbindService(IServiceConnection conn) => Android.Phone.UnbindService(conn);

        public Permission CheckSelfPermission(string permission) =>
            Android.Phone.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }

    /// <summary>ServiceConnection: told when a bound service's binder is there.</summary>
    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, Android.OS.IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    [System.Flags]
    public enum Bind
    {
        None = 0,
        AutoCreate = 1,
    }

    /// <summary>An app component: the package and the class (here the .NET full type name).</summary>
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }
        public string ClassName { get; }

        public string FlattenToString() => PackageName + "/" + ClassName;
        public override string ToString() => "ComponentInfo{" + FlattenToString() + "}";
        public override bool Equals(object obj) => obj is ComponentName c && c.PackageName == PackageName && c.ClassName == ClassName;
        public override int GetHashCode() => (PackageName + "/" + ClassName).GetHashCode();
    }

    public class ActivityNotFoundException : Android.Util.AndroidRuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    /// <summary>The button of a dialog that was clicked (Positive -1, Negative -2, Neutral -3).</summary>
    public class DialogClickEventArgs : System.EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;
        public int Which { get; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : System.Attribute
    {
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
    }
}

namespace Android.Util
{
    public class AndroidRuntimeException : Java.Lang.RuntimeException
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }
}
