/*
 * Provides the binder that LocationService.OnBind returns, which gives a bound client direct
 * access to the service instance it wraps; ServiceConnectedEventArgs carries such a binder as
 * event data.
 */
using System;
using Android.OS;

namespace GalvaTia.Droid.Services
{
    public class LocationServiceBinder : Binder
    {
        protected LocationService service;

        public LocationServiceBinder(LocationService service)
        {
            this.service = service;
        }

        public LocationService Service
        {
            get
            {
                return this.service;
            }
        }

        public bool IsBound { get; set; }
    }

    public class ServiceConnectedEventArgs : EventArgs
    {
        public IBinder Binder { get; set; }
    }
}
