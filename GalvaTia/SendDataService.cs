/*
 * Forwards parcel confirmations and photo uploads to the ISendDataService given in the
 * constructor. Both calls need an instance built with that constructor, since the parameterless
 * one leaves the service unset.
 */
using GalvaTia.Models;
using System.Threading.Tasks;

namespace GalvaTia
{
    public class SendDataService
    {
        private ISendDataService _sendService;


        public SendDataService()
        {

        }

        public SendDataService(ISendDataService sendService)
        {
            this._sendService = sendService;
        }

        public Task<Outcome<SendPackingConModelResponse, DataException>> SendPackingCon(PackingModel packing)
        {
            return this._sendService.SendPackingCon(packing);
        }
        /// <summary>
        /// The bytes are passed through as they are; SendRemote does the Base64 encoding.
        /// </summary>
        public Task<Outcome<SendPackingConModelResponse, DataException>> SendMedia(string filename, byte[] bytes)
        {
            return this._sendService.SendMedia(filename, bytes);
        }

    }
}
