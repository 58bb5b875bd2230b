/*
 * Fetches the delivery list as an Outcome that holds either the response or a DataException.
 */
using System.Threading.Tasks;
using GalvaTia.Models;

namespace GalvaTia
{
    public interface IDocDataService
    {
        Task<Outcome<DeliveryListResponse, DataException>> GetDeliveryList();
    }
}
