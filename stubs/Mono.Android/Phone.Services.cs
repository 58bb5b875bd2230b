// Stand-in for Android's service manager and system services: the app's declared services run
// their lifecycle (created once, OnStartCommand per start, OnBind once and the binder passed to
// every connection, destroyed when neither started nor bound), and GetSystemService gives the
// phone's location, notification, download and input-method services.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android
{
    public static partial class Phone
    {
        sealed class RunningService
        {
            public Service Instance;
            public ComponentName Name;
            public bool Started;
            public int LastStartId;
            public IBinder Binder;
            public Intent BindIntent;
            public readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
        }

        static readonly Dictionary<string, RunningService> runningServices = new Dictionary<string, RunningService>();
        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();

        internal static Java.Lang.Object GetSystemService(string name)
        {
            lock (systemServices)
            {
                if (systemServices.TryGetValue(name ?? "", out var known))
                    return known;
                Java.Lang.Object created;
                switch (name)
                {
                    case "location":
                        created = new Android.Locations.LocationManager();
                        break;
                    case Context.NotificationService:
                        created = new NotificationManager();
                        break;
                    case Context.DownloadService:
                        created = new DownloadManager();
                        break;
                    case Context.InputMethodService:
                        created = new Android.Views.InputMethods.InputMethodManager();
                        break;
                    default:
                        return null;
                }
                systemServices[name] = created;
                return created;
            }
        }

        /// <summary>The declared service an explicit intent names, with its .NET type; null if none.</summary>
        static (ComponentName, Type) ResolveService(Intent intent)
        {
            if (intent.Component == null)
                throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent);
            var name = intent.Component.ClassName;
            if (intent.Component.PackageName != Application.PackageNameValue || !DeclaredServices.Contains(name))
            {
                Log("service", "not declared: " + intent);
                return (null, null);
            }
            var type = ResolveType(name);
            return type == null || !typeof(Service).IsAssignableFrom(type) ? (null, null) : (intent.Component, type);
        }

        static RunningService EnsureRunning(ComponentName name, Type type)
        {
            if (runningServices.TryGetValue(name.ClassName, out var running))
                return running;
            running = new RunningService { Instance = (Service)Activator.CreateInstance(type), Name = name };
            runningServices[name.ClassName] = running;
            running.Instance.OnCreate();
            return running;
        }

        internal static ComponentName StartService(Intent intent)
        {
            var (name, type) = ResolveService(intent);
            if (name == null)
                return null;
            var copy = new Intent(intent);
            MainThread.Post(() =>
            {
                var running = EnsureRunning(name, type);
                running.Started = true;
                running.Instance.OnStartCommand(copy, StartCommandFlags.None, ++running.LastStartId);
            });
            return name;
        }

        internal static bool StopService(Intent intent)
        {
            var (name, _) = ResolveService(intent);
            if (name == null)
                return false;
            return MainThread.Invoke(() =>
            {
                if (!runningServices.TryGetValue(name.ClassName, out var running) || !running.Started)
                    return false;
                running.Started = false;
                DestroyIfUnused(running);
                return true;
            });
        }

        internal static bool BindService(Intent intent, IServiceConnection connection, Bind flags)
        {
            var (name, type) = ResolveService(intent);
            if (name == null)
                return false;
            var copy = new Intent(intent);
            MainThread.Post(() =>
            {
                RunningService running;
                if (!runningServices.TryGetValue(name.ClassName, out running))
                {
                    // Without AutoCreate the connection is dropped if the service is not running;
                    // Android keeps such a binding and connects it once a start creates the
                    // service.
                    if ((flags & Bind.AutoCreate) == 0)
                        return;
                    running = EnsureRunning(name, type);
                }
                if (!running.Connections.Contains(connection))
                    running.Connections.Add(connection);
                // OnBind runs once per service here and every later bind gets that binder; Android
                // calls OnBind again for a bind intent that does not match the earlier ones by
                // Intent.filterEquals.
                if (running.BindIntent == null)
                {
                    running.BindIntent = copy;
                    running.Binder = running.Instance.OnBind(copy);
                }
                if (running.Binder != null)
                    connection.OnServiceConnected(name, running.Binder);
            });
            return true;
        }

        internal static void UnbindService(IServiceConnection connection) => MainThread.Invoke(() =>
        {
            var running = runningServices.Values.FirstOrDefault(s => s.Connections.Contains(connection))
                ?? throw new Java.Lang.IllegalArgumentException("Service not registered: " + connection);
            // OnUnbind is never called when the last connection leaves; Android calls it then.
            running.Connections.Remove(connection);
            DestroyIfUnused(running);
        });

        static void DestroyIfUnused(RunningService running)
        {
            if (running.Started || running.Connections.Count > 0)
                return;
            runningServices.Remove(running.Name.ClassName);
            running.Instance.OnDestroy();
            (running.Binder as Java.Lang.Object)?.Dispose();
        }
    }
}
