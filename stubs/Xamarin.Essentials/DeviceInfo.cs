// Stand-in for Xamarin.Essentials' DeviceInfo: the phone's maker, model and Android version, read
// from the phone's settings (Build.Manufacturer, Build.Model, Build.VERSION.Release).
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Manufacturer => Android.Phone.Manufacturer;

        public static string Model => Android.Phone.Model;

        public static Version Version => VersionText.Parse(Android.Phone.OsVersion);
    }
}
