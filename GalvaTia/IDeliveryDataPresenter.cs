/*
 * Holds the client delivery view model that the delivery presenter exposes.
 */
using GalvaTia.ViewModels;

namespace GalvaTia
{
    public interface IDeliveryDataPresenter
    {
        DeliveryClientViewModel Delivery { get; set; }
    }
}
