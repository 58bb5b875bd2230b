// The phone stand-in (the program that plays Android's part): the driver that starts the app's
// MainActivity, waits for the UI thread to settle, shows the screen and runs the commands a finger
// (or the phone's hardware) gives. The program and the tests use the same calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using AndroidPhone = Android.Phone;

namespace GalvaTia.PhoneHost
{
    public sealed class PhoneDevice : IDisposable
    {
        /// <summary>The xunit collection name for tests that use a phone: they must not run in parallel.</summary>
        public const string TestCollection = "Phone";

        public const string ManifestPath = "GalvaTia.Droid/Properties/AndroidManifest.xml";

        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(200);
        static readonly TimeSpan UiTimeout = TimeSpan.FromSeconds(30);

        readonly object printLock = new object();
        readonly SemaphoreSlim changed = new SemaphoreSlim(0);
        readonly HashSet<Android.Overlay> shownToasts = new HashSet<Android.Overlay>();
        Application app;
        Thread watcher;
        long changes;
        string lastPrinted;
        volatile bool finished;
        volatile bool commandRunning;
        volatile bool disposed;

        /// <summary>Where the screen is printed after each command and when the app changes it; null prints nothing.</summary>
        public TextWriter Output { get; set; }

        /// <summary>True once the app's last activity has finished (back on the root page, or quit).</summary>
        public bool Finished => finished;

        /// <summary>Starts the app as Android does: reads the manifest and launches MainActivity.</summary>
        public void Start(string manifestPath = null)
        {
            manifestPath = manifestPath ?? FindRepoFile(ManifestPath)
                ?? throw new FileNotFoundException("Cannot find " + ManifestPath + " above " + Directory.GetCurrentDirectory());
            HttpWatch.Listen();
            Reset();
            AndroidPhone.ScreenChanged += OnChanged;
            AndroidPhone.AllActivitiesFinished += OnFinished;
            AndroidPhone.MainThread.UnhandledException += OnCrash;
            AndroidPhone.LoadManifest(manifestPath);
            // The app's Android head: its activity, receivers and DependencyService classes.
            GC.KeepAlive(typeof(GalvaTia.Droid.MainActivity).Assembly);
            Ui(() =>
            {
                AndroidPhone.LaunchMainActivity();
                app = Application.Current;
                if (app != null)
                {
                    app.PropertyChanged += OnAppPropertyChanged;
                    app.DescendantAdded += OnDescendant;
                    app.DescendantRemoved += OnDescendant;
                }
            });
            Settle(TimeSpan.FromSeconds(15));
            Print(Screen(), force: true);
            watcher = new Thread(Watch) { IsBackground = true, Name = "phone screen" };
            watcher.Start();
        }

        /// <summary>Finds a file by its path relative to the repository, walking up from the current and the program's folder.</summary>
        public static string FindRepoFile(string relative)
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var path = Path.Combine(dir.FullName, relative);
                    if (File.Exists(path))
                        return path;
                }
            }
            return null;
        }

        /// <summary>The screen as text, drawn on the UI thread.</summary>
        public string Screen() => Draw().Text;

        ScreenText Draw()
        {
            var screen = Ui(ScreenText.Draw);
            lock (shownToasts)
                shownToasts.UnionWith(screen.Toasts);
            return screen;
        }

        /// <summary>
        /// Runs one command, waits until the app has settled (UI thread idle, no HTTP call under
        /// way; at least <paramref name="wait"/>) and returns the screen, or an error line.
        /// </summary>
        public string Command(string line, TimeSpan? wait = null)
        {
            var words = (line ?? "").Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return Screen();
            if (finished)
                return "error: the app is not running";
            commandRunning = true;
            ClearShownToasts();
            string error;
            try
            {
                error = Run(words);
            }
            catch (Exception e)
            {
                error = "error: " + (e is AggregateException a ? a.InnerException : e).Message;
            }
            if (error != null)
            {
                commandRunning = false;
                Output?.WriteLine(error);
                return error;
            }
            if (wait.HasValue)
                Thread.Sleep(wait.Value);
            Settle(TimeSpan.FromSeconds(15));
            try
            {
                if (finished)
                    return "";
                var screen = Screen();
                Print(screen, force: true);
                return screen;
            }
            finally
            {
                commandRunning = false;
            }
        }

        string Run(string[] w)
        {
            string arg = w.Length > 1 ? w[1] : null;
            string rest = w.Length > 2 ? w[2] : null;
            switch (w[0].ToLowerInvariant())
            {
                case "tap":
                    return OnTarget(arg, Tap);
                case "hold":
                    return OnTarget(arg, Hold);
                case "check":
                    return OnTarget(arg, t => t.Element is CheckBox cb ? Set(() => cb.IsChecked = !cb.IsChecked) : "error: not a check box");
                case "type":
                    return OnTarget(arg, t => Type(t, rest ?? ""));
                case "pick":
                    return OnTarget(arg, t => Pick(t, rest));
                case "draw":
                    return OnTarget(arg, t => Draw(t, rest));
                case "back":
                    return Ui(() => { AndroidPhone.Back(); return (string)null; });
                case "scan":
                    if (arg == null)
                        return "error: scan CODE";
                    return Ui(() => AndroidPhone.Scan(string.Join(" ", w.Skip(1))))
                        ? null
                        : "error: the scanner of this " + AndroidPhone.Manufacturer + " phone sent no broadcast (see phone.log)";
                case "gps":
                    return Gps(arg, rest);
                case "net":
                    return OnOff(arg, on => AndroidPhone.NetworkOn = on);
                case "sleep":
                    return Ui(() => { AndroidPhone.Sleep(); return (string)null; });
                case "resume":
                case "wake":
                    return Ui(() => { AndroidPhone.Wake(); return (string)null; });
                case "quit":
                    Quit();
                    return null;
                case "screen":
                    return null;
                default:
                    return "error: unknown command '" + w[0] + "' (tap N, type N text, pick N index, check N, hold N, draw N x,y ..., back, scan CODE, gps LAT LON|on|off, net on|off, sleep, resume, quit)";
            }
        }

        string OnTarget(string number, Func<Target, string> action)
        {
            if (!int.TryParse(number, out var n))
                return "error: give the element's number";
            return Ui(() =>
            {
                var targets = ScreenText.Draw().Targets;
                if (n < 1 || n > targets.Count)
                    return "error: no element " + n + " on the screen";
                var t = targets[n - 1];
                // A disabled element gives an error line here and nothing happens, whereas on an
                // Android phone a touch on a disabled control is silently ignored.
                if (t.Element is VisualElement ve && !ve.IsEnabled || t.Element is Cell c && !c.IsEnabled || t.Element is MenuItem mi && !mi.IsEnabled)
                    return "error: element " + n + " is disabled";
                return action(t);
            });
        }

        static string Set(Action action)
        {
            action();
            return null;
        }

        static string Tap(Target t)
        {
            if (t.Overlay != null)
                return Set(() => t.Overlay.Tap(t.Button));
            if (t.List != null)
                return Set(() => t.List.NotifyRowTapped(t.Group, t.Row, (Cell)t.Element));
            switch (t.Element)
            {
                case Button b:
                    return Set(b.SendClicked);
                case ImageButton ib:
                    return Set(ib.SendClicked);
                case CheckBox cb:
                    return Set(() => cb.IsChecked = !cb.IsChecked);
                case Switch sw:
                    return Set(() => sw.IsToggled = !sw.IsToggled);
                case MenuItem item:
                    return Set(((IMenuItemController)item).Activate);
                case View v when ScreenText.Tappable(v):
                    foreach (var tap in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(v);
                    return null;
                // Tapping an Entry or Editor here changes nothing and returns an error, whereas on
                // an Android phone the tap focuses the field, raises its Focused event and opens
                // the keyboard.
                case Entry _:
                case Editor _:
                    return "error: type into it: type N text";
                case Picker _:
                    return "error: choose with pick N index";
                default:
                    return "error: that element does not take taps" + (t.Element is View h && ScreenText.Holdable(h) ? " (hold N)" : "");
            }
        }

        static string Hold(Target t)
        {
            var v = t.Hold ?? t.Element as View;
            if (v == null || !ScreenText.Holdable(v))
                return "error: that element does not take a long press";
            var command = LongPressedEffect.GetCommand(v);
            var parameter = LongPressedEffect.GetCommandParameter(v);
            if (command.CanExecute(parameter))
                command.Execute(parameter);
            return null;
        }

        static string Type(Target t, string text)
        {
            switch (t.Element)
            {
                case Entry en:
                    ((IElementController)en).SetValueFromRenderer(Entry.TextProperty, text);
                    // Completed is raised after every type command, whereas on a phone an Entry
                    // raises Completed only when the user presses the keyboard's return key.
                    en.SendCompleted();
                    return null;
                case Editor ed:
                    ((IElementController)ed).SetValueFromRenderer(Editor.TextProperty, text);
                    return null;
                default:
                    return "error: that element takes no text";
            }
        }

        static string Pick(Target t, string index)
        {
            if (!(t.Element is Picker p))
                return "error: not a picker";
            if (!int.TryParse(index, out var i) || i < -1 || i >= p.Items.Count)
                return "error: pick N index (0.." + (p.Items.Count - 1) + ")";
            ((IElementController)p).SetValueFromRenderer(Picker.SelectedIndexProperty, i);
            return null;
        }

        static string Draw(Target t, string points)
        {
            if (!(t.Element is SignaturePadView pad))
                return "error: not a signature pad";
            var stroke = new List<Point>();
            foreach (var pair in (points ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var xy = pair.Split(',');
                if (xy.Length != 2 || !double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    || !double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                    return "error: draw N x,y x,y ...";
                stroke.Add(new Point(x, y));
            }
            if (stroke.Count == 0)
                return "error: draw N x,y x,y ...";
            pad.AddStroke(stroke);
            return null;
        }

        string Gps(string arg, string rest)
        {
            if (arg == "on" || arg == "off")
                return OnOff(arg, on => AndroidPhone.GpsOn = on);
            if (double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                return Ui(() => Set(() => AndroidPhone.SetPosition(lat, lon)));
            return "error: gps LAT LON | gps on | gps off";
        }

        string OnOff(string arg, Action<bool> set)
        {
            if (arg != "on" && arg != "off")
                return "error: say on or off";
            return Ui(() => Set(() => set(arg == "on")));
        }

        /// <summary>Finishes the app's activities (OnPause, OnStop, OnDestroy), as the last back does.</summary>
        public void Quit()
        {
            if (finished)
                return;
            Ui(() =>
            {
                foreach (var activity in AndroidPhone.Activities.AsEnumerable().Reverse().ToList())
                    activity.Finish();
                return 0;
            });
            AndroidPhone.MainThread.WaitIdle(TimeSpan.FromSeconds(10));
            finished = true;
            changed.Release();
        }

        /// <summary>Waits until the screen satisfies the predicate; true if it did within the timeout.</summary>
        public bool WaitFor(Func<string, bool> screen, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                AndroidPhone.MainThread.WaitIdle(TimeSpan.FromSeconds(1));
                if (screen(Screen()))
                    return true;
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(50);
            }
        }

        public bool WaitForText(string text, TimeSpan timeout) => WaitFor(s => s.Contains(text), timeout);

        /// <summary>
        /// Waits until the UI thread has been idle, with no HTTP call under way and no screen
        /// change, for a short quiet while; at most max.
        /// </summary>
        public void Settle(TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            var quietSince = DateTime.UtcNow;
            long seen = Interlocked.Read(ref changes);
            while (DateTime.UtcNow < end)
            {
                var busy = !AndroidPhone.MainThread.WaitIdle(TimeSpan.Zero) || HttpWatch.InFlight > 0;
                var now = Interlocked.Read(ref changes);
                if (busy || now != seen)
                {
                    seen = now;
                    quietSince = DateTime.UtcNow;
                    if (busy)
                        AndroidPhone.MainThread.WaitIdle(TimeSpan.FromMilliseconds(50));
                }
                else if (DateTime.UtcNow - quietSince >= Quiet)
                    return;
                Thread.Sleep(20);
            }
        }

        void OnChanged()
        {
            Interlocked.Increment(ref changes);
            changed.Release();
        }

        void OnAppPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                OnChanged();
        }

        void OnDescendant(object sender, ElementEventArgs e)
        {
            if (e.Element is Page)
                OnChanged();
        }

        void OnFinished()
        {
            finished = true;
            changed.Release();
        }

        void OnCrash(Exception e)
        {
            lock (printLock)
                Output?.WriteLine("!! the app threw: " + e.GetType().Name + ": " + e.Message);
        }

        /// <summary>Prints the screen when the app changes it by itself (after a settle; never the same screen twice in a row).</summary>
        void Watch()
        {
            while (!disposed)
            {
                changed.Wait();
                if (disposed || finished)
                    return;
                Settle(TimeSpan.FromSeconds(5));
                if (disposed || finished)
                    return;
                while (changed.CurrentCount > 0)
                    changed.Wait(0);
                if (commandRunning)
                    continue;
                try
                {
                    Print(Screen(), force: false);
                }
                catch (Exception e)
                {
                    Output?.WriteLine("!! " + e.Message);
                }
            }
        }

        void Print(string screen, bool force)
        {
            lock (printLock)
            {
                if (!force && screen == lastPrinted)
                    return;
                lastPrinted = screen;
                Output?.Write(screen);
                Output?.WriteLine();
                Output?.Flush();
            }
        }

        void ClearShownToasts()
        {
            Ui(() =>
            {
                lock (shownToasts)
                {
                    foreach (var toast in shownToasts.Where(AndroidPhone.Overlays.Contains).ToList())
                        AndroidPhone.Dismiss(toast);
                    shownToasts.Clear();
                }
                return 0;
            });
        }

        /// <summary>Clears what a phone that ran before in this process left: popups, overlays, app subscriptions.</summary>
        static void Reset()
        {
            Ui(() =>
            {
                foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse())
                    PopupNavigation.Instance.RemovePageAsync(popup, false);
                AndroidPhone.Overlays.Clear();
                typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
                return 0;
            });
        }

        /// <summary>Runs on the phone's UI thread and returns its result; throws if the UI thread does not answer.</summary>
        static T Ui<T>(Func<T> func)
        {
            if (AndroidPhone.MainThread.IsCurrent)
                return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                AndroidPhone.MainThread.Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(UiTimeout))
                    throw new TimeoutException("the phone's UI thread does not answer");
            }
            if (error != null)
                throw new AggregateException(error);
            return result;
        }

        static void Ui(Action action) => Ui(() => { action(); return 0; });

        public void Dispose()
        {
            if (disposed)
                return;
            try
            {
                if (app != null && !finished)
                    Quit();
            }
            finally
            {
                disposed = true;
                changed.Release();
                AndroidPhone.ScreenChanged -= OnChanged;
                AndroidPhone.AllActivitiesFinished -= OnFinished;
                AndroidPhone.MainThread.UnhandledException -= OnCrash;
                if (app != null)
                {
                    app.PropertyChanged -= OnAppPropertyChanged;
                    app.DescendantAdded -= OnDescendant;
                    app.DescendantRemoved -= OnDescendant;
                }
                Reset();
            }
        }
    }

    /// <summary>Counts the HTTP calls under way, so that a command waits for the server's answer.</summary>
    sealed class HttpWatch : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int inFlight;
        static IDisposable listening;

        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Listen()
        {
            if (listening == null)
                listening = System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(System.Diagnostics.DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, (name, a, b) => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key.EndsWith(".Start", StringComparison.Ordinal))
                Interlocked.Increment(ref inFlight);
            else if (e.Key.EndsWith(".Stop", StringComparison.Ordinal))
                Interlocked.Decrement(ref inFlight);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
