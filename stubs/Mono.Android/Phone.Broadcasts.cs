// Stand-in for Android's broadcast delivery: receivers registered with a filter, and broadcasts
// delivered (later, on the UI thread) to each receiver whose filter matches, with the intent's
// typed extras and the broadcast's result code.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android
{
    public static partial class Phone
    {
        sealed class Registration
        {
            public Context Context;
            public BroadcastReceiver Receiver;
            public IntentFilter Filter;
        }

        static readonly List<Registration> registrations = new List<Registration>();

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (registrations)
                registrations.Add(new Registration { Context = context, Receiver = receiver, Filter = filter });
            Log("broadcast", "registered " + receiver.GetType().FullName + " for " + filter);
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (registrations)
            {
                if (registrations.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
            Log("broadcast", "unregistered " + receiver.GetType().FullName);
        }

        /// <summary>
        /// Sends a broadcast: every registered receiver whose filter matches gets OnReceive on the
        /// UI thread, with ResultCode set to resultCode (Ok for an ordinary broadcast).
        /// </summary>
        public static void SendBroadcast(Intent intent, Result resultCode = Result.Ok)
        {
            DataWedgeObserve(intent);
            List<Registration> targets;
            lock (registrations)
                targets = registrations.Where(r => r.Filter.Matches(intent)).ToList();
            Log("broadcast", intent + (intent.Extras != null ? " " + intent.Extras : "") + " -> " + targets.Count + " receiver(s)");
            foreach (var target in targets)
            {
                var copy = new Intent(intent);
                MainThread.Post(() =>
                {
                    bool stillRegistered;
                    lock (registrations)
                        stillRegistered = registrations.Contains(target);
                    if (!stillRegistered)
                        return;
                    target.Receiver.ResultCode = resultCode;
                    target.Receiver.OnReceive(target.Context ?? Application.Context, copy);
                });
            }
        }
    }
}
