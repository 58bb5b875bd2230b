/*
 * View contract for the delivery page; Refresh takes a reset flag that defaults to false.
 */
namespace GalvaTia
{
    public interface IDeliveryView
    {
        DeliveryPage CurrentPage { get; }
        void Refresh(bool reset = false);
    }
}
