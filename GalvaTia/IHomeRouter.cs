/*
 * Home navigation and messages; ShowErrorMessage can be called without text because its message
 * defaults to null.
 */
namespace GalvaTia
{
    public interface IHomeRouter
    {
        void GoToLoginPage();
        void ShowErrorMessage(string message = null);
        void ShowMessage(string message);
        void GoToDeliveryListPage();
        void GoToSettingsPage();
    }
}
