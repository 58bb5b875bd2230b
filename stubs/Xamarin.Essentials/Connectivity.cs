// Stand-in for Xamarin.Essentials' Connectivity: whether the phone is online, read from the
// phone's network switch (Wi-Fi when on, nothing when off). A change of the switch reaches
// ConnectivityChanged on the phone's UI thread, where Android delivers its connectivity broadcast.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet,
    }

    public enum ConnectionProfile
    {
        WiFi,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        static readonly object listenLock = new object();
        static EventHandler<ConnectivityChangedEventArgs> changed;
        static bool lastOn;

        public static NetworkAccess NetworkAccess => AccessFor(Android.Phone.NetworkOn);

        /// <summary>The active connections: the phone's Wi-Fi while its network is on.</summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => ProfilesFor(Android.Phone.NetworkOn);

        /// <summary>Raised when the phone goes online or offline; the phone is listened to while anyone listens here.</summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (listenLock)
                {
                    if (changed == null)
                    {
                        lastOn = Android.Phone.NetworkOn;
                        Android.Phone.NetworkChanged += OnPhoneNetworkChanged;
                    }
                    changed += value;
                }
            }
            remove
            {
                lock (listenLock)
                {
                    changed -= value;
                    if (changed == null)
                        Android.Phone.NetworkChanged -= OnPhoneNetworkChanged;
                }
            }
        }

        static NetworkAccess AccessFor(bool networkOn)
        {
            return networkOn ? NetworkAccess.Internet : NetworkAccess.None;
        }

        static List<ConnectionProfile> ProfilesFor(bool networkOn)
        {
            var profiles = new List<ConnectionProfile>();
            if (networkOn)
                profiles.Add(ConnectionProfile.WiFi);
            return profiles;
        }

        /// <summary>Setting the switch to the state it already has is no change and raises nothing.</summary>
        static void OnPhoneNetworkChanged()
        {
            EventHandler<ConnectivityChangedEventArgs> handlers;
            bool on;
            lock (listenLock)
            {
                on = Android.Phone.NetworkOn;
                if (on == lastOn)
                    return;
                lastOn = on;
                handlers = changed;
            }
            if (handlers == null)
                return;
            var args = new ConnectivityChangedEventArgs(AccessFor(on), ProfilesFor(on));
            Android.Phone.MainThread.Post(() => handlers(null, args));
        }
    }
}
