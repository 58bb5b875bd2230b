// Stand-in for the Android phone itself: the state that Android and its hardware keep (data
// folder, maker, model, GPS, network, granted permissions), the phone's log and its one UI
// thread. Every other stand-in reads and changes the phone through this class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Android
{
    public static partial class Phone
    {
        public const string DataDirVariable = "GALVATIA_PHONE_DIR";
        public const string MakerVariable = "GALVATIA_PHONE_MAKER";
        public const string ModelVariable = "GALVATIA_PHONE_MODEL";

        static readonly object logLock = new object();
        static string dataDir;

        /// <summary>The phone's data folder; GALVATIA_PHONE_DIR, else ~/.galvatia-phone.</summary>
        public static string DataDir
        {
            get
            {
                if (dataDir == null)
                    dataDir = Environment.GetEnvironmentVariable(DataDirVariable) is string d && d.Length > 0
                        ? d
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".galvatia-phone");
                Directory.CreateDirectory(dataDir);
                return dataDir;
            }
            set => dataDir = value;
        }

        public static string Manufacturer { get; set; } = Environment.GetEnvironmentVariable(MakerVariable) ?? "Zebra Technologies";
        public static string Model { get; set; } = Environment.GetEnvironmentVariable(ModelVariable) ?? "TC21";
        public static string OsVersion { get; set; } = "11";
        public static int SdkInt { get; set; } = 30;

        static bool gpsOn = true;
        public static bool GpsOn
        {
            get => gpsOn;
            set { gpsOn = value; GpsChanged?.Invoke(); }
        }
        public static double Latitude { get; private set; } = 45.4642035;
        public static double Longitude { get; private set; } = 9.189982;

        /// <summary>Raised when the position or the GPS switch changes.</summary>
        public static event Action GpsChanged;

        public static void SetPosition(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            GpsChanged?.Invoke();
        }

        static bool networkOn = true;
        public static bool NetworkOn
        {
            get => networkOn;
            set { networkOn = value; NetworkChanged?.Invoke(); }
        }
        public static event Action NetworkChanged;

        /// <summary>Permissions the user has granted (Android.Manifest.Permission names).</summary>
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>
        {
            "android.permission.ACCESS_FINE_LOCATION",
            "android.permission.ACCESS_COARSE_LOCATION",
            "android.permission.CAMERA",
            "android.permission.WRITE_EXTERNAL_STORAGE",
            "android.permission.READ_EXTERNAL_STORAGE",
            "android.permission.SEND_SMS",
            "android.permission.INTERNET",
            "android.permission.ACCESS_NETWORK_STATE",
        };

        /// <summary>Appends a line to the phone's log (phone.log in the data folder).</summary>
        public static void Log(string kind, string text)
        {
            lock (logLock)
                File.AppendAllText(Path.Combine(DataDir, "phone.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + kind + ": " + text + Environment.NewLine);
            Logged?.Invoke(kind, text);
        }

        public static event Action<string, string> Logged;

        /// <summary>Raised whenever something the screen shows may have changed.</summary>
        public static event Action ScreenChanged;
        public static void NotifyScreenChanged() => ScreenChanged?.Invoke();

        /// <summary>
        /// Dialogs and toasts on top of the app (Forms alerts, Android AlertDialogs, Toasts), in the
        /// order shown; the last one is on top. Change it on the UI thread, then NotifyScreenChanged.
        /// </summary>
        public static List<Overlay> Overlays { get; } = new List<Overlay>();

        public static void Show(Overlay overlay)
        {
            Overlays.Add(overlay);
            NotifyScreenChanged();
        }

        public static void Dismiss(Overlay overlay)
        {
            if (Overlays.Remove(overlay))
                NotifyScreenChanged();
        }

        /// <summary>The phone's one UI thread.</summary>
        public static UiThread MainThread { get; } = new UiThread();
    }

    /// <summary>
    /// The looper of the phone's UI thread: a thread that runs posted work in order and whose
    /// SynchronizationContext sends async continuations back to it.
    /// </summary>
    public class UiThread : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        Thread thread;
        int pending;

        public bool IsCurrent => Thread.CurrentThread == thread;

        void EnsureStarted()
        {
            lock (queue)
            {
                if (thread != null)
                    return;
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback cb, object state) item;
                lock (queue)
                {
                    while (queue.Count == 0)
                        Monitor.Wait(queue);
                    item = queue.Dequeue();
                }
                try
                {
                    item.cb(item.state);
                }
                catch (Exception e)
                {
                    Phone.Log("crash", e.ToString());
                    UnhandledException?.Invoke(e);
                }
                finally
                {
                    lock (queue)
                    {
                        pending--;
                        Monitor.PulseAll(queue);
                    }
                }
            }
        }

        /// <summary>Raised on the UI thread when posted work throws.</summary>
        public event Action<Exception> UnhandledException;

        public override void Post(SendOrPostCallback d, object state)
        {
            EnsureStarted();
            lock (queue)
            {
                pending++;
                queue.Enqueue((d, state));
                Monitor.PulseAll(queue);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(s =>
                {
                    try { d(s); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, state);
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action action) => Post(_ => action(), null);

        public void Invoke(Action action) => Send(_ => action(), null);

        public T Invoke<T>(Func<T> func)
        {
            T result = default;
            Send(_ => result = func(), null);
            return result;
        }

        /// <summary>Waits until the queue is empty and nothing runs, or the timeout passes.</summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            lock (queue)
            {
                while (pending > 0)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(queue, left);
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A dialog or toast on the phone's screen: a title, a message and the buttons a finger can
    /// tap; tapping one runs its action and closes the overlay.
    /// </summary>
    public class Overlay
    {
        public string Kind { get; set; } = "alert";
        public string Title { get; set; }
        public string Message { get; set; }
        public List<KeyValuePair<string, Action>> Buttons { get; } = new List<KeyValuePair<string, Action>>();

        public void Tap(int index)
        {
            var action = Buttons[index].Value;
            Phone.Dismiss(this);
            action?.Invoke();
        }

        /// <summary>Whether the back key closes it (dialogs yes, toasts take no keys).</summary>
        public bool Cancelable { get; set; } = true;

        /// <summary>Run when the back key closes it.</summary>
        public Action Cancelled { get; set; }

        /// <summary>The back key on the overlay: closes it and runs Cancelled, if it is cancelable.</summary>
        public void Cancel()
        {
            if (!Cancelable)
                return;
            Phone.Dismiss(this);
            Cancelled?.Invoke();
        }
    }
}
