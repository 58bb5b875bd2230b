/*
 * Navigation and messages for the delivery list: show an error or an info message, go home, to
 * settings or back, or open one delivery by its group and client keys.
 */
using GalvaTia.ViewModels;

namespace GalvaTia
{
    public interface IDeliveryListRouter
    {
        void ShowMessageError(string message);
        void ShowMessage(string message);
        void GoToHomePage();
        void GoToSettingsPage();
        void ActionGoToDeliveryPage(string deliveryGroupKey, string deliveryClientKey);
        void GoBack();
    }
}
