/*
 * Runs an Android service that reports location fixes and provider changes, and registers it with
 * the Xamarin.Forms DependencyService as the ILocService implementation. When the service is
 * started it posts an ongoing notification, and on Android O and later it makes itself a
 * foreground service; binding returns a LocationServiceBinder that wraps this instance.
 * StartLocationUpdates registers this object as the LocationManager listener, so each fix arrives
 * in OnLocationChanged, which raises LocationChanged and stores the fix in CurrentLocation, and
 * OnDestroy unregisters it. GetLocation converts the CurrentLocation of the service held by
 * MainLocation.Current, which can be a different instance from the one resolved through
 * DependencyService.
 */
using System;

using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(GalvaTia.Droid.Services.LocationService))]
namespace GalvaTia.Droid.Services
{
    [Service]
    public class LocationService : Service, ILocationListener, ILocService
    {
        /// <summary>
        /// Each event starts with an empty handler, so the listener callbacks can raise it without
        /// a null check even when nobody has subscribed.
        /// </summary>
        public event EventHandler<LocationChangedEventArgs> LocationChanged = delegate { };
        public event EventHandler<ProviderDisabledEventArgs> ProviderDisabled = delegate { };
        public event EventHandler<ProviderEnabledEventArgs> ProviderEnabled = delegate { };
        public event EventHandler<StatusChangedEventArgs> StatusChanged = delegate { };

        private readonly string logTag = "LocationService";

        IBinder binder;

        /// <summary>
        /// Holds the last non-null fix from OnLocationChanged and stays null until the first update
        /// arrives.
        /// </summary>
        public Android.Locations.Location CurrentLocation { get; private set; }

        /// <summary>
        /// Resolved from the application context when the instance is constructed, so it is usable
        /// before OnCreate runs.
        /// </summary>
        protected LocationManager LocMgr = (LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);

        const int SERVICE_RUNNING_NOTIFICATION_ID = 123;
        const string NOTIFICATION_CHANNEL_ID = "it.obteren.galvatia.channel";

        public void OnLocationChanged(Android.Locations.Location location)
        {
            if (location != null)
            {
                // Subscribers are notified before CurrentLocation is updated, so a handler that
                // reads CurrentLocation still sees the previous fix.
                LocationChanged(this, new LocationChangedEventArgs(location));

                Console.WriteLine("Location update: " + location?.Latitude + " " + location?.Longitude);
                this.CurrentLocation = location;
            }
        }

        public void OnProviderDisabled(string provider)
        {
            ProviderDisabled(this, new ProviderDisabledEventArgs(provider));
        }

        public void OnProviderEnabled(string provider)
        {
            ProviderEnabled(this, new ProviderEnabledEventArgs(provider));
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            StatusChanged(this, new StatusChangedEventArgs(provider, status, extras));
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Console.WriteLine("LOC SVC: OnCreate called in the Location Service");
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                Console.WriteLine("LOC SVC: LocationService started");

                // The notification is built first, and its channel is created afterwards but
                // before StartForeground, which is what Android O needs to post it on that
                // channel.
                Notification notification = new NotificationCompat.Builder(this, NOTIFICATION_CHANNEL_ID)
                    .SetContentTitle("GalvaTia")
                    .SetContentText("GPS")
                    .SetSmallIcon(Resource.Drawable.ic_delete_gray_18dp)
                    .SetOngoing(true)
                    .Build();

                // Below Android O no channel is created and StartForeground is not called, so the
                // service runs as an ordinary started service there.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    //create notification channel
                    NotificationManager manager = GetSystemService(NotificationService) as NotificationManager;

                    NotificationChannel channel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, "On-going Notification", NotificationImportance.Min);

                    manager.CreateNotificationChannel(channel);

                    StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
            // Sticky is returned even after an exception, asking the system to recreate the
            // service if it is killed.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            Console.WriteLine("LOC SVC: Client now bound to service");
            // A new binder is made on each bind, and clients reach this instance through
            // LocationServiceBinder.Service.
            binder = new LocationServiceBinder(this);
            return binder;
        }

        public void StartLocationUpdates()
        {
            try
            {
                Criteria locationCriteria = new Criteria();
                locationCriteria.Accuracy = Accuracy.Coarse;
                locationCriteria.PowerRequirement = Power.NoRequirement;

                // Only enabled providers are considered, and with coarse accuracy and no power
                // limit the chosen provider need not be GPS.
                string locationProvider = LocMgr.GetBestProvider(locationCriteria, true);
                Log.Debug(logTag, string.Format("You are about to get location updates via {0}", locationProvider));

                // The interval is stored in seconds but RequestLocationUpdates takes milliseconds,
                // so a stored 30 becomes 30000 ms; a minimum distance of 0 delivers fixes on time
                // alone, even without movement.
                int time = Preferences.Get("GpsInterval", App.DEFAULT_GPS_INTERVAL);

                LocMgr.RequestLocationUpdates(locationProvider, time * 1000, 0, this);
                Console.WriteLine("LOC SVC: Now sending location updates");
            }
            catch (Exception)
            {
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            Console.WriteLine("LOC SVC: Service has been terminated");
            // Unregisters this listener so no location callbacks arrive after the service is
            // destroyed.
            LocMgr.RemoveUpdates(this);
        }

        /// <summary>
        /// True only when the GPS provider is enabled in system settings; other providers are not
        /// considered.
        /// </summary>
        public bool IsGpsAvailable()
        {
            var result = false;
            if (!LocMgr.IsProviderEnabled(LocationManager.GpsProvider))
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        public void OpenSettings()
        {
            Intent callGPSSettingIntent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);

            // NewTask is needed because the settings screen is started from the application
            // context, not from an activity.
            callGPSSettingIntent.AddFlags(ActivityFlags.NewTask);

            Android.App.Application.Context.StartActivity(callGPSSettingIntent);
        }

        public Xamarin.Essentials.Location GetLocation()
        {
            try
            {
                // Reads the service held by MainLocation.Current, not this instance; the result is
                // null when no service is held there or when it has no fix yet.
                if (MainLocation.Current.LocationService != null)
                {
                    Android.Locations.Location location = MainLocation.Current.LocationService.CurrentLocation;
                    if (location != null)
                    {
                        // Location.Time is milliseconds since the Unix epoch in UTC, so a Time of
                        // 1500 becomes an offset 1.5 seconds after the epoch.
                        var dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(location.Time);
                        return new Xamarin.Essentials.Location(location.Latitude, location.Longitude, dateTimeOffset);
                    }
                }
                else
                {
                    return null;
                }

                return null;
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
                return null;
            }
        }
    }
}
