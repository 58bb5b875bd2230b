using System;
using System.IO;
using System.Linq;
using GalvaTia.PhoneHost;
using Xamarin.Forms;
using Xunit;

namespace GalvaTia.Tests
{
    /// <summary>
    /// The Android head's own classes, reached as the app reaches them: through DependencyService
    /// once MainActivity has started on the phone stand-in, in this process.
    /// </summary>
    [Collection("phone")]
    public class HeadTests : IDisposable
    {
        readonly PhoneDevice device = new PhoneDevice();

        void Start(string maker)
        {
            // A new GUID folder per test, so media files and settings from an earlier test cannot
            // show up here.
            Android.Phone.DataDir = Path.Combine(Path.GetTempPath(), "galvatia-head-" + Guid.NewGuid().ToString("N"));
            Android.Phone.Manufacturer = maker;
            // A maker never changes on a real phone: the app detects it once per process.
            App.MANUFACTORER = EN_MANUFACTORER.NULL;
            // Has to run after the maker and the data folder are set, since the head reads both
            // while it starts.
            device.Start();
        }

        [Theory]
        [InlineData("Zebra Technologies")]
        [InlineData("Alps")]
        [InlineData("Honeywell")]
        public void A_scan_of_the_makers_scanner_reaches_the_barcode_service(string maker)
        {
            Start(maker);
            var scanner = DependencyService.Get<IBarcodeScanService>();
            string received = null;
            scanner.ScanDataCollected += (s, e) => received = scanner.DataReceived;

            // The scan is raised on the phone's main thread. Settle then gives the head up to 5 s
            // to pass the scan on before `received` is checked.
            Assert.True(Android.Phone.MainThread.Invoke(() => Android.Phone.Scan("100200300401")));
            device.Settle(TimeSpan.FromSeconds(5));

            Assert.Equal("100200300401", received);
        }

        [Fact]
        public void The_file_manager_works_on_the_phones_media_folder()
        {
            Start("Zebra Technologies");
            var files = DependencyService.Get<IFileManager>();
            // The folder is expected under files/Pictures in the phone's data folder.
            var folder = Path.Combine(Android.Phone.DataDir, "files", "Pictures", App.MediaFolder);

            Assert.True(files.RecreateMediaFolder(App.MediaFolder));
            File.WriteAllText(Path.Combine(folder, "0004567_C001.jpg"), "x");
            File.WriteAllText(Path.Combine(folder, "note.txt"), "x");

            // Only the .jpg is found, which shows that files are filtered by extension.
            var found = files.GetMediaFiles(App.MediaFolder, new[] { ".jpg" });
            Assert.Equal(new[] { "0004567_C001.jpg" }, found.Select(Path.GetFileName).ToArray());
        }

        [Fact]
        public void The_location_service_answers_the_phones_position_once_started()
        {
            Start("Zebra Technologies");
            Android.Phone.MainThread.Invoke(() => Android.Phone.SetPosition(45.6983, 9.6773));
            device.Settle(TimeSpan.FromSeconds(2));

            var location = DependencyService.Get<ILocService>().GetLocation();

            // The precision of 4 compares the values rounded to four decimal places.
            Assert.Equal(45.6983, location.Latitude, 4);
            Assert.Equal(9.6773, location.Longitude, 4);
        }

        public void Dispose()
        {
            device.Dispose();
        }
    }
}
