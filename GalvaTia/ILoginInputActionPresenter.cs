/*
 * Login page actions: start a login, with a flag for biometric login, go back, or open settings.
 */
namespace GalvaTia
{
    public interface ILoginInputActionPresenter
    {
        void ActionLoginStarted(bool biometric);
        void ActionGoBack();
        void ActionGoToSettingsPage();
    }
}
