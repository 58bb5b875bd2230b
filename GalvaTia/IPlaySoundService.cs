/*
 * Plays one of three feedback sounds: success, alarm or notification.
 */
namespace GalvaTia
{
    public interface IPlaySoundService
    {
        void PlaySuccess();
        void PlayAlarm();
        void PlayNotification();
    }
}
