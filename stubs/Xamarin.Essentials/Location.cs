// Stand-in for Xamarin.Essentials' Location: one position fix (latitude, longitude, when it was
// taken and how accurate it is, in metres).
using System;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
            : this(latitude, longitude, DateTimeOffset.UtcNow)
        {
        }

        public Location(double latitude, double longitude, DateTimeOffset timestamp)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = timestamp;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public double? Accuracy { get; set; }
    }
}
