/*
 * Contract for fetching the delivery list; GetDeliveryList is void and returns nothing to the
 * caller.
 */
namespace GalvaTia
{
    public interface IDeliveryListInteractor
    {
        void GetDeliveryList();
    }
}
