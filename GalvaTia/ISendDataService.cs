/*
 * Uploads a parcel's delivery record, or a media file given as name and bytes. Both return an
 * Outcome that holds a SendPackingConModelResponse or a DataException.
 */
using GalvaTia.Models;
using System.Threading.Tasks;

namespace GalvaTia
{
    public interface ISendDataService
    {
        Task<Outcome<SendPackingConModelResponse, DataException>> SendPackingCon(PackingModel packing);

        Task<Outcome<SendPackingConModelResponse, DataException>> SendMedia(string filename, byte[] bytes);
    }
}
