// Stand-in for Android's activity manager and the phone's keys: the app's activities (top last),
// starting the launcher activity and the declared ones, finishing them, sleep/wake and the back key,
// and the permission dialogs. Everything runs on the phone's UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;

namespace Android
{
    public static partial class Phone
    {
        static readonly List<Activity> activityStack = new List<Activity>();

        /// <summary>The app's running activities, the one on top last.</summary>
        public static IReadOnlyList<Activity> Activities => MainThread.Invoke(() => activityStack.ToList());

        /// <summary>Raised (on the UI thread) when the last activity has finished.</summary>
        public static event Action AllActivitiesFinished;

        /// <summary>
        /// Handlers the back key tries first, last registered first (the popup stand-in registers
        /// one that pops its top popup); one returning true has used the key.
        /// </summary>
        public static List<Func<bool>> BackHandlers { get; } = new List<Func<bool>>();

        /// <summary>
        /// The activities of the phone's own apps, which take implicit intents: each returns true
        /// when it handled the intent. By default the Settings app (location settings) and the
        /// package installer (an APK to install), which note what they were asked in the log.
        /// </summary>
        public static List<Func<Intent, bool>> SystemActivities { get; } = new List<Func<Intent, bool>> { SettingsApp, PackageInstaller };

        static bool SettingsApp(Intent intent)
        {
            if (intent.Action != Android.Provider.Settings.ActionLocationSourceSettings)
                return false;
            Log("settings", intent.Action);
            return true;
        }

        static bool PackageInstaller(Intent intent)
        {
            var apk = intent.Action == Intent.ActionInstallPackage
                || (intent.Action == Intent.ActionView && intent.Type == "application/vnd.android.package-archive");
            if (!apk || intent.Data == null)
                return false;
            Log("install", intent.DataString);
            return true;
        }

        /// <summary>Starts the manifest's launcher activity: created, started and resumed on the UI thread.</summary>
        public static Activity LaunchMainActivity()
        {
            var name = LauncherActivity
                ?? throw new InvalidOperationException("The manifest declares no MAIN/LAUNCHER activity (LoadManifest first)");
            var type = ResolveType(name)
                ?? throw new ActivityNotFoundException("Unable to find the launcher activity class " + name + " in the loaded assemblies");
            var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher)
                .SetComponent(new ComponentName(Application.PackageNameValue, name)).AddFlags(ActivityFlags.NewTask);
            return MainThread.Invoke(() => Launch(type, intent));
        }

        /// <summary>Context.StartActivity: an activity the manifest declares is started (later, on the UI thread).</summary>
        internal static void StartActivity(Intent intent)
        {
            string name;
            if (intent.Component != null)
            {
                name = intent.Component.ClassName;
                if (intent.Component.PackageName != Application.PackageNameValue || !DeclaredActivities.Contains(name))
                {
                    Log("activity", "not declared: " + intent);
                    throw new ActivityNotFoundException("Unable to find explicit activity class {" + intent.Component.FlattenToString()
                        + "}; have you declared this activity in your AndroidManifest.xml?");
                }
            }
            else
            {
                // Implicit intents resolve to activities of other apps: only the phone's own system
                // apps are installed, and each says whether it handles the intent.
                foreach (var systemApp in SystemActivities.ToArray())
                {
                    if (systemApp(intent))
                        return;
                }
                Log("activity", "no activity for " + intent);
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            var type = ResolveType(name) ?? throw new ActivityNotFoundException("Unable to instantiate activity " + name + ": class not found");
            var copy = new Intent(intent);
            MainThread.Post(() => Launch(type, copy));
        }

        static Activity Launch(Type type, Intent intent)
        {
            var below = activityStack.LastOrDefault();
            if (below != null && below.State == ActivityState.Resumed)
                below.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activityStack.Add(activity);
            Log("activity", "start " + intent);
            activity.PerformCreate(null);
            if (activity.IsFinishing && activity.State == ActivityState.Created)
                activity.PerformDestroy();
            if (!activity.IsFinishing)
                activity.PerformStart();
            if (!activity.IsFinishing)
                activity.PerformResume();
            if (below != null && !below.IsFinishing && below.State == ActivityState.Paused)
                below.PerformStop();
            NotifyScreenChanged();
            return activity;
        }

        /// <summary>Activity.Finish: pause, (the one below comes back,) stop, destroy, removed.</summary>
        internal static void FinishActivity(Activity activity)
        {
            var index = activityStack.IndexOf(activity);
            if (index < 0)
                return;
            var onTop = index == activityStack.Count - 1;
            if (activity.State == ActivityState.Resumed)
                activity.PerformPause();
            if (onTop && index > 0)
            {
                var below = activityStack[index - 1];
                if (below.State == ActivityState.Stopped)
                {
                    below.PerformRestart();
                    below.PerformStart();
                }
                if (below.State == ActivityState.Started || below.State == ActivityState.Paused)
                    below.PerformResume();
            }
            if (activity.State == ActivityState.Started || activity.State == ActivityState.Paused)
                activity.PerformStop();
            activityStack.Remove(activity);
            if (activity.State != ActivityState.Destroyed && activity.State != ActivityState.Initialized)
                activity.PerformDestroy();
            NotifyScreenChanged();
            if (activityStack.Count == 0)
                AllActivitiesFinished?.Invoke();
        }

        /// <summary>The screen goes off: the top activity is paused and stopped.</summary>
        public static void Sleep() => MainThread.Invoke(() =>
        {
            var top = activityStack.LastOrDefault();
            if (top == null)
                return;
            if (top.State == ActivityState.Resumed)
                top.PerformPause();
            if (top.State == ActivityState.Paused)
                top.PerformStop();
        });

        /// <summary>The screen comes back: the top activity is restarted, started and resumed.</summary>
        public static void Wake() => MainThread.Invoke(() =>
        {
            var top = activityStack.LastOrDefault();
            if (top == null || top.State != ActivityState.Stopped)
                return;
            top.PerformRestart();
            top.PerformStart();
            top.PerformResume();
        });

        /// <summary>
        /// The back key: it closes the dialog on top if there is one; otherwise the top activity
        /// gets OnKeyDown(Back) and, if that tracks the key, OnBackPressed.
        /// </summary>
        public static void Back() => MainThread.Invoke(() =>
        {
            var dialog = Overlays.LastOrDefault(o => o.Kind != "toast");
            if (dialog != null)
            {
                dialog.Cancel();
                return;
            }
            var top = activityStack.LastOrDefault();
            if (top == null)
                return;
            if (top.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back)))
                top.OnBackPressed();
        });

        /// <summary>Asks, one dialog each, for the permissions not granted yet, then gives every answer to the activity.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = new Permission[permissions.Length];
            void Ask(int i)
            {
                while (i < permissions.Length && GrantedPermissions.Contains(permissions[i]))
                {
                    results[i] = Permission.Granted;
                    i++;
                }
                if (i == permissions.Length)
                {
                    activity.OnRequestPermissionsResult(requestCode, permissions, results);
                    return;
                }
                var overlay = new Overlay
                {
                    Kind = "permission",
                    Message = "Allow " + Application.PackageNameValue + " to use " + permissions[i].Substring(permissions[i].LastIndexOf('.') + 1) + "?",
                };
                var index = i;
                void Answer(bool allow)
                {
                    results[index] = allow ? Permission.Granted : Permission.Denied;
                    if (allow)
                        GrantedPermissions.Add(permissions[index]);
                    Log("permission", permissions[index] + (allow ? " granted" : " denied"));
                    Ask(index + 1);
                }
                overlay.Buttons.Add(new KeyValuePair<string, Action>("Allow", () => Answer(true)));
                overlay.Buttons.Add(new KeyValuePair<string, Action>("Deny", () => Answer(false)));
                overlay.Cancelled = () => Answer(false);
                Show(overlay);
            }
            MainThread.Post(() => Ask(0));
        }
    }
}
