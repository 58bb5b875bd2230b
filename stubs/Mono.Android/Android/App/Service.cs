// Stand-in for android.app.Service: an app component without a screen. The phone runs its
// lifecycle (OnCreate, OnStartCommand for each start, OnBind once for its clients, OnDestroy when
// it is neither started nor bound) on the UI thread, as Android does.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public abstract class Service : Context
    {
        public virtual void OnCreate() => Phone.Log("service", GetType().FullName + " created");

        /// <summary>Android's default: keep running (sticky) until stopped.</summary>
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy() => Phone.Log("service", GetType().FullName + " destroyed");

        /// <summary>Runs the service in the foreground, its notification shown on the phone.</summary>
        public void StartForeground(int id, Notification notification)
        {
            ((NotificationManager)Phone.GetSystemService(NotificationService)).Post(id, notification);
            Phone.Log("service", GetType().FullName + " in the foreground");
        }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
    }

    [System.Flags]
    public enum StartCommandFlags
    {
        None = 0,
        Redelivery = 1,
        Retry = 2,
    }
}
