/*
 * Delivery list page actions: load the list, go back, open settings, or open one delivery by its
 * group and client keys.
 */
namespace GalvaTia
{
    public interface IDeliveryListInputActionPresenter
    {
        void ActionGetDeliveryList();

        void ActionGoBack();

        void GoToSettingsPage();

        void ActionGoToDeliveryPage(string deliveryGroupKey, string deliveryClientKey);
    }
}
