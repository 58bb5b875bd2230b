// Stand-in for android.media.MediaPlayer, RingtoneManager and Ringtone: the phone's speaker, which
// here plays into the phone's log (kind "sound"): a raw resource by its name, a ringtone by its URI.
using Android.Content;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        readonly string resource;
        bool released;

        MediaPlayer(string resource) => this.resource = resource;

        public bool IsPlaying { get; private set; }

        /// <summary>Raised when the sound has played to its end.</summary>
        public event System.EventHandler Completion;

        /// <summary>A player prepared with a raw resource of the app, or null if the app has no such resource.</summary>
        public static MediaPlayer Create(Context context, int resid)
        {
            var name = Phone.FindResourceName(resid);
            return name == null ? null : new MediaPlayer(name);
        }

        public void Start()
        {
            if (released)
                throw new Java.Lang.IllegalStateException("MediaPlayer released");
            IsPlaying = true;
            Phone.Log("sound", resource);
            IsPlaying = false;
            Completion?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>Frees the player; it cannot be started again.</summary>
        public void Release() => released = true;
    }

    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }

    public static class RingtoneManager
    {
        /// <summary>The settings URI of the phone's default sound of that type.</summary>
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            switch (type)
            {
                case RingtoneType.Ringtone:
                    return Android.Net.Uri.Parse("content://settings/system/ringtone");
                case RingtoneType.Notification:
                    return Android.Net.Uri.Parse("content://settings/system/notification_sound");
                case RingtoneType.Alarm:
                    return Android.Net.Uri.Parse("content://settings/system/alarm_alert");
                default:
                    return null;
            }
        }

        public static Ringtone GetRingtone(Context context, Android.Net.Uri ringtoneUri) =>
            ringtoneUri == null ? null : new Ringtone(ringtoneUri);
    }

    public class Ringtone : Java.Lang.Object
    {
        readonly Android.Net.Uri uri;

        internal Ringtone(Android.Net.Uri uri) => this.uri = uri;

        public void Play() => Phone.Log("sound", uri.ToString());
    }
}
