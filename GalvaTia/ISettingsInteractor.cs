/*
 * Settings work: check a server by IP and optional port, delete data, and reset barcode with an
 * Outcome result.
 */
using System;
using System.Threading.Tasks;

namespace GalvaTia
{
    public interface ISettingsInteractor
    {
        void CheckServer(string serverIP, int? serverPort);

        void DeleteData();
        Task<Outcome<bool, Exception>> ResetBarcode();  
    }
}
