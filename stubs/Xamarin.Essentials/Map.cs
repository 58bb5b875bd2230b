// Stand-in for Xamarin.Essentials' Map: opening a position in the phone's maps app, which on this
// phone is a line in the phone's log with the geo: address Android would be asked to open.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Map
    {
        public static Task OpenAsync(Location location)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            return OpenAsync(location.Latitude, location.Longitude);
        }

        public static Task OpenAsync(double latitude, double longitude)
        {
            var lat = latitude.ToString(CultureInfo.InvariantCulture);
            var lon = longitude.ToString(CultureInfo.InvariantCulture);
            Android.Phone.Log("map", "geo:" + lat + "," + lon + "?q=" + lat + "," + lon);
            return Task.CompletedTask;
        }
    }
}
