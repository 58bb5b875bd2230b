// Stand-in for android.telephony.SmsManager: sends a text message from the phone. The message goes
// into the phone's outbox (sms-outbox.txt in its data folder, one line "number<TAB>text", as the
// Xamarin.Essentials stand-in writes it) and its log, then the sent PendingIntent is fired with
// ResultCode Ok, as the radio does.
using System.IO;
using Android.App;

namespace Android.Telephony
{
    public sealed class SmsManager : Java.Lang.Object
    {
        public const string OutboxFile = "sms-outbox.txt";
        static readonly object outboxLock = new object();

        SmsManager()
        {
        }

        public static SmsManager Default { get; } = new SmsManager();

        public void SendTextMessage(string destinationAddress, string scAddress, string text, PendingIntent sentIntent, PendingIntent deliveryIntent)
        {
            if (string.IsNullOrEmpty(destinationAddress))
                throw new Java.Lang.IllegalArgumentException("Invalid destinationAddress");
            if (string.IsNullOrEmpty(text))
                throw new Java.Lang.IllegalArgumentException("Invalid message body");
            if (!Phone.GrantedPermissions.Contains("android.permission.SEND_SMS"))
                throw new Java.Lang.SecurityException("Sending SMS message: uid does not have android.permission.SEND_SMS.");

            lock (outboxLock)
                File.AppendAllText(Path.Combine(Phone.DataDir, OutboxFile), destinationAddress + "\t" + text + "\n");
            Phone.Log("sms", destinationAddress + ": " + text);

            sentIntent?.Send(Result.Ok);
            deliveryIntent?.Send(Result.Ok);
        }
    }
}
