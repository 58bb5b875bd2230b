/*
 * Sends one text message and asks for a broadcast, handled by SMSDeliveredReceiver, once the
 * system reports it sent. Init must run first to supply the context for the pending intent.
 */
using System;
using Android.Telephony;
using Android.Content;
using Android.App;
using Android.Provider;
using Xamarin.Essentials;

namespace GalvaTia.Droid
{
    public static class SMSService
    {
        static PendingIntent sentIntent;

        public static string ACTION_SENT_SMS = "ACTION_SENT_SMS";
        static Context Ctx;
        public static void Init(Context ctx)
        {
            Ctx = ctx;
        }

        public static void SendGroupSMS(string phoneNumber, string txt)
        {
            try
            {
                var intent = new Intent(ACTION_SENT_SMS);
                intent.PutExtra("phone", phoneNumber);
                // Using the number's hash as request code keeps one pending intent per number;
                // UpdateCurrent refreshes its extras when that number is sent to again. A null
                // number throws here and is reported.
                sentIntent = PendingIntent.GetBroadcast(Ctx, phoneNumber.GetHashCode(), intent, PendingIntentFlags.UpdateCurrent);
                SmsManager.Default.SendTextMessage(phoneNumber, null, txt, sentIntent, null);
            }
            catch (Exception ex)
            {
                App.TrackError(ex, "SendGroupSMS");
            }
        }
    }
}
