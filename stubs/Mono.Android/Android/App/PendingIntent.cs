// Stand-in for android.app.PendingIntent: a broadcast the app hands to the system (here the SMS
// manager) to be sent later on its behalf. As on Android, asking again with the same request code
// and an equal intent gives the same PendingIntent; UpdateCurrent replaces its extras.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public sealed class PendingIntent : Java.Lang.Object
    {
        static readonly List<PendingIntent> all = new List<PendingIntent>();

        readonly Intent intent;
        readonly int requestCode;

        PendingIntent(int requestCode, Intent intent)
        {
            this.requestCode = requestCode;
            this.intent = new Intent(intent);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (all)
            {
                var existing = all.Find(p => p.requestCode == requestCode && p.intent.FilterEquals(intent));
                if (existing != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
                {
                    all.Remove(existing);
                    existing = null;
                }
                if (existing != null)
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                        existing.intent.ReplaceExtras(intent);
                    return existing;
                }
                if ((flags & PendingIntentFlags.NoCreate) != 0)
                    return null;
                var created = new PendingIntent(requestCode, intent);
                all.Add(created);
                return created;
            }
        }

        /// <summary>Sends the broadcast with the given result code to the receivers whose filter matches.</summary>
        public void Send(Result code)
        {
            Intent copy;
            lock (all)
                copy = new Intent(intent);
            Phone.SendBroadcast(copy, code);
        }
    }

    [System.Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
    }
}
