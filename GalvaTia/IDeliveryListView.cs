/*
 * View contract for the delivery list page: exposes the page and can refresh or clear its data.
 */
namespace GalvaTia
{
    public interface IDeliveryListView
    {
        DeliveryListPage CurrentPage { get; }

        void Refresh();

        void ResetData();
    }
}
