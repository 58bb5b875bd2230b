/*
 * Declares an empty view model class that each DeliveryPresenter creates once in its constructor.
 */
namespace GalvaTia
{
    public class DeliveryViewModel
    {
        public DeliveryViewModel()
        {
        }
    }
}
