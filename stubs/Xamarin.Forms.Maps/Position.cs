// Stand-in for Xamarin.Forms.Maps' Position, Distance and MapSpan: a point on the earth, a length,
// and the rectangle of the earth a map shows (its centre and its height and width in degrees).
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        /// <summary>Latitude is clamped to [-90, 90]; longitude is wrapped into [-180, 180].</summary>
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90d), 90d);
            var lon = longitude % 360d;
            if (lon > 180d)
                lon -= 360d;
            else if (lon < -180d)
                lon += 360d;
            Longitude = lon;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * MetersPerMile);
        }
    }

    public sealed class MapSpan
    {
        const double EarthRadiusMeters = 6371008.8;

        /// <summary>The spans are clamped to at most 90 degrees of latitude and 180 of longitude.</summary>
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Abs(latitudeDegrees), 90d);
            LongitudeDegrees = Math.Min(Math.Abs(longitudeDegrees), 180d);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>The span whose inscribed circle around center has the given radius.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2d * radius.Meters / EarthRadiusMeters * 180d / Math.PI;
            var cosLatitude = Math.Cos(center.Latitude * Math.PI / 180d);
            var longitudeDegrees = cosLatitude > 1e-9 ? latitudeDegrees / cosLatitude : 180d;
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }

        /// <summary>The same centre seen zoomFactor times closer (spans divided by zoomFactor).</summary>
        public MapSpan WithZoom(double zoomFactor)
        {
            if (zoomFactor <= 0d)
                throw new ArgumentOutOfRangeException(nameof(zoomFactor), "The zoom factor must be positive.");
            return new MapSpan(Center, LatitudeDegrees / zoomFactor, LongitudeDegrees / zoomFactor);
        }
    }
}
