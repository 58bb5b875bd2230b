// Stand-in for Xamarin.Essentials' PhoneDialer: opening the dialer with a number, which on this
// phone is a line in the phone's log.
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            Android.Phone.Log("dial", number.Trim());
        }
    }
}
