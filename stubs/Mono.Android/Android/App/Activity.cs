// Stand-in for android.app.Activity: a screen of the app. The phone (Android.Phone) creates it and
// drives its lifecycle through the Perform* calls, always on the UI thread; the app's overrides of
// OnCreate/OnStart/... run as on Android, which insists they call the base method.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }

    public class Activity : Context
    {
        bool superCalled;
        internal readonly List<Dialog> Dialogs = new List<Dialog>();

        public ActivityState State { get; private set; } = ActivityState.Initialized;
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed => State == ActivityState.Destroyed;

        /// <summary>The intent that started this activity.</summary>
        public Intent Intent { get; internal set; }

        /// <summary>The view of this activity's window that has the focus, if any.</summary>
        public View CurrentFocus => View.Focused != null && View.Focused.Context == this ? View.Focused : null;

        public void PerformCreate(Bundle savedInstanceState) =>
            Step(ActivityState.Created, "OnCreate", () => OnCreate(savedInstanceState), ActivityState.Initialized);

        public void PerformStart() =>
            Step(ActivityState.Started, "OnStart", OnStart, ActivityState.Created, ActivityState.Stopped);

        public void PerformResume() =>
            Step(ActivityState.Resumed, "OnResume", OnResume, ActivityState.Started, ActivityState.Paused);

        public void PerformPause() =>
            Step(ActivityState.Paused, "OnPause", OnPause, ActivityState.Resumed);

        public void PerformStop() =>
            Step(ActivityState.Stopped, "OnStop", OnStop, ActivityState.Started, ActivityState.Paused);

        /// <summary>OnRestart; the activity stays stopped until PerformStart.</summary>
        public void PerformRestart() =>
            Step(ActivityState.Stopped, "OnRestart", OnRestart, ActivityState.Stopped);

        public void PerformDestroy() =>
            Step(ActivityState.Destroyed, "OnDestroy", () =>
            {
                foreach (var dialog in Dialogs.ToArray())
                    dialog.Dismiss();
                OnDestroy();
            }, ActivityState.Created, ActivityState.Stopped);

        void Step(ActivityState to, string name, Action callback, params ActivityState[] from)
        {
            Phone.MainThread.Invoke(() =>
            {
                if (Array.IndexOf(from, State) < 0)
                    throw new InvalidOperationException(GetType().FullName + "." + name + " called while " + State);
                superCalled = false;
                callback();
                if (!superCalled)
                    throw new SuperNotCalledException("Activity " + GetType().FullName + " did not call through to super." + name + "()");
                State = to;
                Phone.Log("activity", GetType().FullName + " " + name);
            });
        }

        protected virtual void OnCreate(Bundle savedInstanceState) => superCalled = true;
        protected virtual void OnStart() => superCalled = true;
        protected virtual void OnResume() => superCalled = true;
        protected virtual void OnPause() => superCalled = true;
        protected virtual void OnStop() => superCalled = true;
        protected virtual void OnRestart() => superCalled = true;
        protected virtual void OnDestroy() => superCalled = true;

        /// <summary>The back key: Android finishes the activity.</summary>
        public virtual void OnBackPressed() => Finish();

        /// <summary>A key went down; the back key is tracked so that its release calls OnBackPressed.</summary>
        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => keyCode == Keycode.Back;

        /// <summary>Ends this activity: paused, stopped, destroyed and taken off the phone's activities.</summary>
        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Phone.MainThread.Invoke(() => Phone.FinishActivity(this));
        }

        /// <summary>
        /// Asks the user for the permissions not yet granted, one dialog each, then calls
        /// OnRequestPermissionsResult with every answer.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            Phone.RequestPermissions(this, permissions, requestCode);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) =>
            Phone.Log("permission", GetType().FullName + " got results for request " + requestCode + ": " + string.Join(", ", grantResults));
    }

    public sealed class SuperNotCalledException : Android.Util.AndroidRuntimeException
    {
        public SuperNotCalledException(string message) : base(message) { }
    }

    /// <summary>[Activity]: the Xamarin attribute the manifest's activity entries are written from.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    /// <summary>Activity result codes; a broadcast sent with a PendingIntent carries one.</summary>
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }
}
