/*
 * Holds the observable collection of deliveries shown by the delivery list.
 */
using GalvaTia.Models;
using System.Collections.ObjectModel;

namespace GalvaTia
{
    public interface IDeliveryListDataPresenter
    {
        ObservableCollection<DeliveryModel> DeliveryList { get; set; }
    }
}
