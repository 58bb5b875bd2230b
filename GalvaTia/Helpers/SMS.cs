/*
 * Opens the platform SMS composer prefilled with the text and one recipient. Any failure,
 * including an unsupported device, is passed to App.TrackError and swallowed, so callers never get
 * an exception.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalvaTia.Helpers
{
    public static class SMS
    {
        public static async Task SendSms(string messageText, string recipient)
        {
            try
            {
                var message = new SmsMessage(messageText, new[] { recipient });
                await Sms.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                App.TrackError(fbsEx);
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }
    }
}
