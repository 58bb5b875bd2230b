// Stand-in for Xamarin.Essentials' Geolocation: a fix from the phone's GPS (its position setting)
// when the GPS is on and location is granted. As on Android, asking for a fix with the GPS off
// throws FeatureNotEnabledException, and the last known fix is the newest one the phone had,
// kept in last-location.txt in the phone's data folder so it outlives the process.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Medium,
        High,
        Best,
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        const string LastFixFile = "last-location.txt";

        static readonly object fixLock = new object();

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            CheckPermission();
            if (!Android.Phone.GpsOn)
                throw new FeatureNotEnabledException("Location services are not enabled on the device.");
            return Task.FromResult(TakeFix(MetresFor(request.DesiredAccuracy)));
        }

        /// <summary>The newest fix the phone has, or null when it never had one.</summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            CheckPermission();
            if (Android.Phone.GpsOn)
                return Task.FromResult(TakeFix(MetresFor(GeolocationAccuracy.High)));
            lock (fixLock)
                return Task.FromResult(ReadLastFix());
        }

        static void CheckPermission()
        {
            if (new Permissions.LocationWhenInUse().Status() != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted.");
        }

        /// <summary>How close a fix of the wanted accuracy is, in metres.</summary>
        static double MetresFor(GeolocationAccuracy accuracy)
        {
            switch (accuracy)
            {
                case GeolocationAccuracy.Best:
                    return 3;
                case GeolocationAccuracy.High:
                    return 10;
                default:
                    return 100;
            }
        }

        /// <summary>Reads the phone's position now and remembers it as the last known fix.</summary>
        static Location TakeFix(double accuracy)
        {
            var fix = new Location(Android.Phone.Latitude, Android.Phone.Longitude, DateTimeOffset.UtcNow)
            {
                Accuracy = accuracy,
            };
            lock (fixLock)
            {
                File.WriteAllText(Path.Combine(Android.Phone.DataDir, LastFixFile), string.Join(";",
                    fix.Latitude.ToString("R", CultureInfo.InvariantCulture),
                    fix.Longitude.ToString("R", CultureInfo.InvariantCulture),
                    fix.Timestamp.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture),
                    accuracy.ToString("R", CultureInfo.InvariantCulture)));
            }
            return fix;
        }

        static Location ReadLastFix()
        {
            var path = Path.Combine(Android.Phone.DataDir, LastFixFile);
            if (!File.Exists(path))
                return null;
            var parts = File.ReadAllText(path).Trim().Split(';');
            if (parts.Length != 4
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude)
                || !long.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var milliseconds)
                || !double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var accuracy))
                return null;
            return new Location(latitude, longitude, DateTimeOffset.FromUnixTimeMilliseconds(milliseconds))
            {
                Accuracy = accuracy,
            };
        }
    }
}
