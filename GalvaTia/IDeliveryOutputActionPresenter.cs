/*
 * Callbacks that report whether loading one delivery succeeded or failed with a DeliveryException.
 */
namespace GalvaTia
{
    public interface IDeliveryOutputActionPresenter
    {
        void ActionGetDeliveryEndedWithSuccess();
        void ActionGetDeliveryEndedWithError(DeliveryException e);
    }
}
