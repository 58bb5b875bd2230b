// Stand-in for android.app.Notification, NotificationChannel and NotificationManager: the phone's
// status bar. Channels are created per app; a notification posted on Android 8+ needs its channel,
// and what is posted is kept (ActiveNotifications) and written to the phone's log.
using System.Collections.Generic;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        internal Notification(string channelId, string title, string text, int smallIcon, bool ongoing)
        {
            ChannelId = channelId;
            Title = title;
            Text = text;
            SmallIcon = smallIcon;
            Ongoing = ongoing;
        }

        public string ChannelId { get; }
        public string Title { get; }
        public string Text { get; }
        public int SmallIcon { get; }
        public bool Ongoing { get; }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<int, Notification> active = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A second create with the same id replaces the whole channel; Android keeps the first
            // importance.
            lock (channels)
                channels[channel.Id] = channel;
        }

        public IReadOnlyDictionary<int, Notification> ActiveNotifications
        {
            get
            {
                lock (channels)
                    return new Dictionary<int, Notification>(active);
            }
        }

        internal void Post(int id, Notification notification)
        {
            lock (channels)
            {
                if (Phone.SdkInt >= 26 && (notification.ChannelId == null || !channels.ContainsKey(notification.ChannelId)))
                    throw new Java.Lang.IllegalArgumentException("Bad notification: no channel " + notification.ChannelId);
                active[id] = notification;
            }
            Phone.Log("notification", notification.Title + ": " + notification.Text);
            Phone.NotifyScreenChanged();
        }
    }
}
