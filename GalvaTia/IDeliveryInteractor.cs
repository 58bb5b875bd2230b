/*
 * Contract for loading one delivery; GetDelivery is void and returns no result to the caller.
 */
using GalvaTia.ViewModels;

namespace GalvaTia
{
    public interface IDeliveryInteractor
    {
        void GetDelivery();
    }
}
