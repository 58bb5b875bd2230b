// Stand-in for android.location: the phone's GPS. LocationManager hands the phone's fixes
// (Android.Phone.Latitude/Longitude while Phone.GpsOn) to the listeners that asked for updates, on
// the UI thread: one at once, then every minTime, and at once when the position changes; it tells
// them when the gps provider goes off or on, and says whether it is on.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.OS;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) => Provider = provider;

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>When the fix was taken, in milliseconds since 1970 (UTC).</summary>
        public long Time { get; set; }

        public override string ToString() => "Location[" + Provider + " " + Latitude + "," + Longitude + "]";
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public enum Accuracy
    {
        NoRequirement = 0,
        Fine = 1,
        Coarse = 2,
    }

    public enum Power
    {
        NoRequirement = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        sealed class Request
        {
            public ILocationListener Listener;
            public string Provider;
            public Timer Timer;
        }

        readonly List<Request> requests = new List<Request>();
        bool gpsWasOn;

        internal LocationManager()
        {
            gpsWasOn = Phone.GpsOn;
            Phone.GpsChanged += OnPhoneGpsChanged;
        }

        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Phone.GpsOn;

        /// <summary>The phone's one provider, gps, unless enabledOnly and it is off (then null).</summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) =>
            !enabledOnly || Phone.GpsOn ? GpsProvider : null;

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            if (provider == null)
                throw new Java.Lang.IllegalArgumentException("invalid provider: null");
            if (provider != GpsProvider)
                throw new Java.Lang.IllegalArgumentException("provider doesn't exist: " + provider);
            if (listener == null)
                throw new Java.Lang.IllegalArgumentException("invalid listener: null");
            if (!Phone.GrantedPermissions.Contains("android.permission.ACCESS_FINE_LOCATION"))
                throw new Java.Lang.SecurityException("\"gps\" location provider requires ACCESS_FINE_LOCATION permission.");

            RemoveUpdates(listener);
            var request = new Request { Listener = listener, Provider = provider };
            var period = Math.Max(minTimeMs, 1000);
            request.Timer = new Timer(_ => Deliver(request), null, 0, period);
            lock (requests)
                requests.Add(request);
            Phone.Log("gps", "updates every " + period + " ms for " + listener.GetType().FullName);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (requests)
            {
                foreach (var r in requests.FindAll(r => r.Listener == listener))
                {
                    r.Timer.Dispose();
                    requests.Remove(r);
                }
            }
        }

        void Deliver(Request request)
        {
            if (!Phone.GpsOn)
                return;
            var fix = new Location(request.Provider)
            {
                Latitude = Phone.Latitude,
                Longitude = Phone.Longitude,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
            Phone.MainThread.Post(() =>
            {
                if (IsRequested(request))
                    request.Listener.OnLocationChanged(fix);
            });
        }

        bool IsRequested(Request request)
        {
            lock (requests)
                return requests.Contains(request);
        }

        void OnPhoneGpsChanged()
        {
            Request[] current;
            lock (requests)
                current = requests.ToArray();
            var on = Phone.GpsOn;
            var switched = on != gpsWasOn;
            gpsWasOn = on;
            foreach (var request in current)
            {
                if (switched)
                {
                    Phone.MainThread.Post(() =>
                    {
                        if (!IsRequested(request))
                            return;
                        if (on)
                            request.Listener.OnProviderEnabled(request.Provider);
                        else
                            request.Listener.OnProviderDisabled(request.Provider);
                    });
                }
                Deliver(request);
            }
        }
    }

    public class LocationChangedEventArgs : EventArgs
    {
        public LocationChangedEventArgs(Location location) => Location = location;
        public Location Location { get; }
    }

    public class ProviderDisabledEventArgs : EventArgs
    {
        public ProviderDisabledEventArgs(string provider) => Provider = provider;
        public string Provider { get; }
    }

    public class ProviderEnabledEventArgs : EventArgs
    {
        public ProviderEnabledEventArgs(string provider) => Provider = provider;
        public string Provider { get; }
    }

    public class StatusChangedEventArgs : EventArgs
    {
        public StatusChangedEventArgs(string provider, Availability status, Bundle extras)
        {
            Provider = provider;
            Status = status;
            Extras = extras;
        }

        public string Provider { get; }
        public Availability Status { get; }
        public Bundle Extras { get; }
    }
}
