/*
 * Callbacks that report whether loading the delivery list succeeded or failed with a
 * DeliveryException.
 */
namespace GalvaTia
{
    public interface IDeliveryListOutputActionPresenter
    {
        void ActionGetDeliveryListEndedWithSuccess();
        void ActionGetDeliveryListEndedWithError(DeliveryException e);
    }
}
