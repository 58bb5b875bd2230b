/*
 * Launcher activity: OnCreate initializes Xamarin.Forms and the plugins, requests runtime
 * permissions, registers the SMS sent-result receiver and starts location, then loads the shared
 * App. Location start depends on permission: OnCreate starts it only if fine location is already
 * granted, otherwise OnRequestPermissionsResult starts it once the user grants it. The handler
 * attached to LocationServiceConnected wires the location events whenever the service connects,
 * whichever path started it. OnDestroy unregisters the receiver and stops the location service.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Android.Util;
using Android.Content.PM;
using GalvaTia.Droid.Services;
using AndroidX.Core.App;
using Xamarin;
using Android.Database;
using Android.Provider;
using Android.Telephony;
using Android.Graphics;
using Android.Telecom;

namespace GalvaTia.Droid
{
    /// <summary>
    /// The listed configuration changes, such as rotation, are delivered to the running activity
    /// instead of recreating it, so OnCreate does not run again for them.
    /// </summary>
    [Activity(Label = "GalvaTia", Icon = "@drawable/icon", RoundIcon = "@drawable/iconRound", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize, Theme = "@style/splashscreen")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Kept so OnDestroy can unregister the same instance registered in OnCreate.
        /// </summary>
        SMSDeliveredReceiver mReceiver;

        /// <summary>
        /// All are requested together in one dialog; the first entry, fine location, is the one
        /// OnRequestPermissionsResult checks.
        /// </summary>
        readonly string[] Permissions =
        {
            Android.Manifest.Permission.AccessFineLocation,
            Android.Manifest.Permission.AccessCoarseLocation,
            Android.Manifest.Permission.Camera,
            Android.Manifest.Permission.WriteExternalStorage,
        };

        static readonly string TAG = "MainActivity";
        /// <summary>
        /// Used as the request code for the whole Permissions batch, not only for location.
        /// </summary>
        static readonly int RC_REQUEST_LOCATION_PERMISSION = 1000;
        protected override void OnCreate(Bundle savedInstanceState)
        {

            // Layout resources must be set before base.OnCreate, which builds the tabbar and
            // toolbar from them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            
            Xamarin.FormsMaps.Init(this, savedInstanceState);

            // PlaySoundService and SMSService store this context for later calls, so they must be
            // initialized before any sound or SMS request.
            BarcodeScanService.Init(this.ApplicationContext);
            PlaySoundService.Init(this.ApplicationContext);

            Rg.Plugins.Popup.Popup.Init(this);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            
            // The request is asynchronous: the user's answer arrives later in
            // OnRequestPermissionsResult, so the check below sees the state from before the user
            // responds.
            CheckPermissions();
            
            SMSService.Init(this.ApplicationContext);
            mReceiver = new SMSDeliveredReceiver();
            // Receives the broadcast SMSService attaches to each message; the action string must
            // match SMSService.ACTION_SENT_SMS.
            RegisterReceiver(mReceiver, new IntentFilter(SMSDeliveredReceiver.ACTION_SENT_SMS));

            //I servizi di posizione devono essere partiti dopo che i permessi sono stati attivati
            try
            {
                // Subscribed before the service starts, so the location handlers are attached
                // whenever the connection event fires.
                MainLocation.Current.LocationServiceConnected += (object sender, ServiceConnectedEventArgs e) =>
                {
                    System.Console.WriteLine("ServiceConnected Event Raised");
                    MainLocation.Current.LocationService.LocationChanged += HandleLocationChanged;
                    MainLocation.Current.LocationService.ProviderDisabled += HandleProviderDisabled;
                    MainLocation.Current.LocationService.ProviderEnabled += HandleProviderEnabled;
                    MainLocation.Current.LocationService.StatusChanged += HandleStatusChanged;
                };

                if (CheckLocationPermission())
                {
                    Log.Debug(TAG, "User already has granted permission.");
                    MainLocation.StartLocationService();
                }
                else
                {
                    Log.Debug(TAG, "Have to request permission from the user. ");
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex, "OnCreate");

            }
            // Loaded last, after every platform service has been initialized.
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == RC_REQUEST_LOCATION_PERMISSION)
            {
                // grantResults follows the requested order, so index 0 is fine location; coarse
                // location, camera or storage grants alone do not start the service.
                if ((grantResults.Length > 0) && (grantResults[0] == Permission.Granted))
                {
                    Log.Debug(TAG, "User granted permission for location.");
                    MainLocation.StartLocationService();
                }
                else
                {
                    Log.Warn(TAG, "User did not grant permission for the location.");
                }
            }

            // Forwarded so Xamarin.Essentials permission requests waiting on this result can
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }


        bool CheckLocationPermission()
        {
            // Above API 23 the activity's own check is used; API 23 and below go through
            // ContextCompat.
            if (Build.VERSION.SdkInt > BuildVersionCodes.M)
            {
                if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != (Android.Content.PM.Permission.Granted))
                {
                    return false;
                }
            }
            else if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != (Android.Content.PM.Permission.Granted))
            {
                return false;
            }
            return true;
        }

        private void CheckPermissions()
        {
            try
            {
                // Turns false if any single permission is missing, and then the whole list is
                // requested again, including those already granted.
                var hasPermission = true;
                foreach (var prm in Permissions)
                {
                    if (Build.VERSION.SdkInt > BuildVersionCodes.M)
                    {
                        if (CheckSelfPermission(prm) != (Android.Content.PM.Permission.Granted))
                        {
                            hasPermission = false;
                        }
                    }
                    else if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, prm) != (Android.Content.PM.Permission.Granted))
                    {
                        hasPermission = false;
                    }
                }
                if (!hasPermission)
                {
                    RequestPermissions(Permissions, RC_REQUEST_LOCATION_PERMISSION);
                }
            }
            catch (Xamarin.Essentials.PermissionException ex)
            {

            }
            catch (Exception ex)
            {
                App.TrackError(ex, "CheckPermissions");
            }
        }


        public void HandleLocationChanged(object sender, LocationChangedEventArgs e)
        {
        }

        public void HandleProviderDisabled(object sender, ProviderDisabledEventArgs e)

        {
            System.Console.WriteLine("Location provider disabled event raised");
        }

        public void HandleProviderEnabled(object sender, ProviderEnabledEventArgs e)
        {
            System.Console.WriteLine("Location provider enabled event raised");
        }

        public void HandleStatusChanged(object sender, StatusChangedEventArgs e)
        {
            System.Console.WriteLine("Location status changed, event raised");
        }

        protected override void OnResume()
        {
            System.Console.WriteLine("OnResume: Location app is moving into foreground");

            base.OnResume();
        }

        protected override void OnPause()
        {
            System.Console.WriteLine("OnPause: Location app is moving to background");
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            System.Console.WriteLine("OnDestroy: Location app is becoming inactive");
            // Pairs with the RegisterReceiver call in OnCreate.
            UnregisterReceiver(mReceiver);
            base.OnDestroy();
            MainLocation.StopLocationService();
        }

    }
}
