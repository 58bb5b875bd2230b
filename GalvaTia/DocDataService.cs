/*
 * Forwards delivery-list requests to the IDocDataService given in the constructor. Calls need an
 * instance built with that constructor, since the parameterless one leaves the service unset.
 */
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Essentials;

namespace GalvaTia
{
    public class DocDataService
    {
        private IDocDataService _docService;

        public DocDataService()
        {

        }
        public DocDataService(IDocDataService docService)
        {
            this._docService = docService;
        }

        public Task<Outcome<Models.DeliveryListResponse, DataException>> GetDeliveryList()
        {
            return this._docService.GetDeliveryList();
        }


    }
}
