/*
 * Broadcast receiver for SMS sent results: SMSService attaches a pending broadcast to each
 * message, and this class shows a toast matching the result code the system sets. The phone extra
 * is the number SMSService stored in that intent.
 */
using Android.Content;
using Android.Widget;
using Android.App;
using Android.Runtime;
using Android.OS;
using Xamarin.Essentials;
using Android.Telephony;

using static Android.Telephony.SmsManager;

namespace GalvaTia.Droid
{
    [BroadcastReceiver(Exported = true)]
    public class SMSDeliveredReceiver : BroadcastReceiver
    {
        public static string ACTION_SENT_SMS = "ACTION_SENT_SMS";
        public override void OnReceive(Context context, Intent intent)
        {
            var phone = intent.GetStringExtra("phone");
            // Ok means the message left the device and Canceled that it did not; any other code is
            // shown as its bare number.
            switch ((int)ResultCode)
            {
                case ((int)Android.App.Result.Ok):
                    Toast.MakeText(Android.App.Application.Context, "SMS inviato a " + phone + " success.", ToastLength.Short).Show();
                    break;
                case (int)Android.App.Result.Canceled:
                    Toast.MakeText(Android.App.Application.Context, "SMS non inviato ", ToastLength.Short).Show();
                    break;
                default:
                    Toast.MakeText(Android.App.Application.Context, ResultCode.ToString(), ToastLength.Short).Show();
                    break;
            }
        }
    }
}
