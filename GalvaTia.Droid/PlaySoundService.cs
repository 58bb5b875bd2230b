/*
 * Plays short sounds for the shared code through the Forms DependencyService. PlaySuccess plays a
 * bundled raw sound with a MediaPlayer that releases itself when playback ends. The other methods
 * play the device's default ringtone, alarm or notification tone through the static context set by
 * Init, which MainActivity calls at startup.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Widget;

[assembly: Xamarin.Forms.Dependency(typeof(GalvaTia.Droid.PlaySoundService))]
namespace GalvaTia.Droid
{
    public class PlaySoundService : IPlaySoundService
    {
        /// <summary>
        /// Static, so every instance the DependencyService creates shares the context set once by
        /// Init.
        /// </summary>
        private static Context Ctx;
        public static void Init(Context ctx)
        {
            Ctx = ctx;
        }

        public void PlaySuccess()
        {
            try
            {

                var mp = MediaPlayer.Create(Android.App.Application.Context, Resource.Raw.BIP);
                if (mp != null)
                {
                    // Releasing on completion frees the native player, because no reference to it
                    // is kept after this method returns.
                    mp.Completion += (s, e) => mp.Release();
                    mp.Start();
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex, "PlaySuccess");
            }
        }
        public void PlaySuccess2()
        {
            var soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Ringtone);
            Ringtone ringtone = RingtoneManager.GetRingtone(Ctx, soundUri);
            ringtone.Play();
        }

        public void PlayAlarm()
        {
            var soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Alarm);
            var ringtone = RingtoneManager.GetRingtone(Ctx, soundUri);
            ringtone.Play();
        }

        public void PlayNotification()
        {
            var soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            var ringtone = RingtoneManager.GetRingtone(Ctx, soundUri);
            ringtone.Play();
        }
    }
}
