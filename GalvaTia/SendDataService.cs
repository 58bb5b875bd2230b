using GalvaTia.Models;
using System.Threading.Tasks;

namespace GalvaTia
{
    public class SendDataService
    {
        private ISendDataService _docService;


        public SendDataService()
        {

        }

        public SendDataService(ISendDataService docService)
        {
            this._docService = docService;
        }

        public Task<Outcome<SendPackingConModelResponse, DataException>> SendPackingCon(PackingModel packing)
        {
            return this._docService.SendPackingCon(packing);
        }
        public Task<Outcome<SendPackingConModelResponse, DataException>> SendMedia(string filename, byte[] bytes)
        {
            return this._docService.SendMedia(filename, bytes);
        }

    }
}
