// Stand-in for Xamarin.Forms.Platform.Android's AndroidPlatformServices, Android DeviceInfo, ticker
// and ResourcesProvider: Forms' view of the phone. Main-thread work is posted to the phone's UI
// thread, timers post their callback there until it returns false, the assemblies are the loaded
// ones (the app's own included), named font sizes are Android's, the screen is the phone's.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Gives Forms its platform services on this phone: main-thread work, timer callbacks and
    /// ticker frames are posted to the phone's UI thread, storage lies under an isolated folder of
    /// the data folder, and downloads share one HttpClient.
    /// </summary>
    internal sealed class PhonePlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !global::Android.Phone.MainThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => global::Android.Phone.DarkTheme ? OSAppTheme.Dark : OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => global::Android.Phone.MainThread.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        /// <summary>The loaded assemblies, after loading those of the components the manifest declares.</summary>
        public Assembly[] GetAssemblies()
        {
            global::Android.Phone.LoadAppAssemblies();
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's sizes in sp: Default 14 (18 for text inputs), Micro 10, Small 14, Medium 17, Large 22, ...</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType)
                        || typeof(SearchBar).IsAssignableFrom(targetElementType) ? 18 : 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        /// <summary>Android names no platform colours this app asks for; an unknown name is Color.Default, as on Android.</summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                Log.Warning("HTTP Request", $"Could not retrieve {uri}, status code {response.StatusCode}");
                return null;
            }
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneIsolatedStorage();

        /// <summary>
        /// Unlike Xamarin.Forms on Android, which starts a view intent for the URI, this stub only
        /// writes the URI to the phone's log, and no activity opens.
        /// </summary>
        public void OpenUriAction(Uri uri) => global::Android.Phone.Log("uri", uri.ToString());

        /// <summary>Application.Quit: every activity of the app finishes.</summary>
        public void QuitApplication() => global::Android.Phone.MainThread.Post(() =>
        {
            foreach (var activity in global::Android.Phone.Activities.Reverse())
                activity.Finish();
        });

        /// <summary>Nothing is drawn here: a text element measures its text at its font size, other elements nothing.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14;
            switch (view)
            {
                case Label label:
                    text = label.Text;
                    fontSize = label.FontSize;
                    break;
                case Button button:
                    text = button.Text;
                    fontSize = button.FontSize;
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    fontSize = entry.FontSize;
                    break;
                case Editor editor:
                    text = editor.Text;
                    fontSize = editor.FontSize;
                    break;
            }
            var width = (text?.Length ?? 0) * fontSize * 0.55;
            var height = text == null ? 0 : fontSize * 1.35;
            if (!double.IsInfinity(widthConstraint) && width > widthConstraint && widthConstraint > 0)
            {
                height *= Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, height));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => global::Android.Phone.MainThread.Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>The phone's screen: pixels and density from the phone's settings, portrait.</summary>
    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo() => CurrentOrientation = global::Android.Phone.ScreenHeightPixels >= global::Android.Phone.ScreenWidthPixels
            ? DeviceOrientation.Portrait
            : DeviceOrientation.Landscape;

        public override Size PixelScreenSize => new Size(global::Android.Phone.ScreenWidthPixels, global::Android.Phone.ScreenHeightPixels);
        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);
        public override double ScalingFactor => global::Android.Phone.Density;
    }

    /// <summary>Animation frames: about 60 a second while animations run, each on the UI thread.</summary>
    internal sealed class PhoneTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            timer?.Dispose();
            timer = new Timer(_ => global::Android.Phone.MainThread.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>Forms' isolated storage: the "isolated" folder of the phone's data folder.</summary>
    internal sealed class PhoneIsolatedStorage : IIsolatedStorageFile
    {
        static string Root
        {
            get
            {
                var root = Path.Combine(global::Android.Phone.DataDir, "isolated");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.FromResult(true);
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>The Android device styles (Device.Styles keys) with Android's text appearance sizes.</summary>
    internal sealed class PhoneResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.BodyStyleKey] = new Style(typeof(Label));
            dictionary[Device.Styles.TitleStyleKey] = TextStyle(22);
            dictionary[Device.Styles.SubtitleStyleKey] = TextStyle(18);
            dictionary[Device.Styles.CaptionStyleKey] = TextStyle(14);
            dictionary[Device.Styles.ListItemTextStyleKey] = TextStyle(18);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14);
            return dictionary;
        }

        static Style TextStyle(double size) => new Style(typeof(Label))
        {
            Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } },
        };
    }
}
