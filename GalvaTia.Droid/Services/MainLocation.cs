/*
 * Keeps one process-wide connection to the Android LocationService. StartLocationService starts
 * the service and then binds to it. When Android calls OnServiceConnected, the connection stores
 * the service on the singleton, raises LocationServiceConnected and starts updates.
 * StopLocationService unbinds first, clears the stored service and only then stops the service.
 * The connection's Binding flag is the state shared between these calls: it tells
 * StopLocationService whether an unbind is due.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace GalvaTia.Droid.Services
{
    /// <summary>
    /// Owns the app's LocationService: starts and binds it, and once bound exposes it, raises
    /// LocationServiceConnected and starts its location updates (at the GpsInterval setting), so
    /// that LocationService.GetLocation answers with the phone's position.
    /// </summary>
    public class MainLocation
    {
        /// <summary>
        /// Lazy builds the single instance on the first read of Current, and its default mode lets
        /// only one thread run the factory.
        /// </summary>
        static readonly Lazy<MainLocation> current = new Lazy<MainLocation>(() => new MainLocation());

        readonly LocationServiceConnection connection;

        MainLocation()
        {
            connection = new LocationServiceConnection(this);
        }

        public static MainLocation Current => current.Value;

        /// <summary>
        /// Starts with an empty delegate, so OnServiceConnected can invoke it without a null check
        /// even when nobody has subscribed.
        /// </summary>
        public event EventHandler<ServiceConnectedEventArgs> LocationServiceConnected = delegate { };

        /// <summary>The bound service; null while unbound.</summary>
        public LocationService LocationService { get; private set; }

        /// <summary>
        /// Builds a new Intent on each read, so start, bind and stop each get their own Intent, all
        /// naming the same service class.
        /// </summary>
        static Intent ServiceIntent => new Intent(Application.Context, typeof(LocationService));

        public static void StartLocationService()
        {
            var context = Application.Context;
            context.StartService(ServiceIntent);
            // Binding records only whether BindService accepted the request. OnServiceConnected
            // arrives later, and LocationService stays null until it does.
            Current.connection.Binding = context.BindService(ServiceIntent, Current.connection, Bind.AutoCreate);
        }

        public static void StopLocationService()
        {
            var context = Application.Context;
            // Unbinds only after a successful bind, because Android throws when UnbindService gets
            // a connection that is not registered.
            if (Current.connection.Binding)
            {
                context.UnbindService(Current.connection);
                Current.connection.Binding = false;
                // Android does not call OnServiceDisconnected after an explicit unbind, so the
                // binder and the service reference are cleared here instead.
                Current.connection.Disconnected();
            }
            context.StopService(ServiceIntent);
        }

        class LocationServiceConnection : Java.Lang.Object, IServiceConnection
        {
            readonly MainLocation owner;
            LocationServiceBinder binder;

            public LocationServiceConnection(MainLocation owner) => this.owner = owner;

            /// <summary>True between a successful BindService and UnbindService.</summary>
            public bool Binding { get; set; }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // A binder of any other type, for example one from another process, leaves
                // everything unset and raises no event.
                binder = service as LocationServiceBinder;
                if (binder == null)
                    return;
                binder.IsBound = true;
                owner.LocationService = binder.Service;
                owner.LocationServiceConnected(owner, new ServiceConnectedEventArgs { Binder = service });
                // The event handlers run before StartLocationUpdates is called.
                binder.Service.StartLocationUpdates();
            }

            /// <summary>
            /// Android calls this when the service's process is lost. Binding stays true, so a
            /// later StopLocationService still unbinds.
            /// </summary>
            public void OnServiceDisconnected(ComponentName name) => Disconnected();

            public void Disconnected()
            {
                if (binder != null)
                    binder.IsBound = false;
                binder = null;
                owner.LocationService = null;
            }
        }
    }
}
