/*
 * Implements IUtlDataService by storing a Client, with no requests defined on it.
 */
using System.Net.Http;
using GalvaTia.Helpers;
using GalvaTia.Models;
using Newtonsoft.Json;

namespace GalvaTia
{
    public class UtlRemote : IUtlDataService
    {
        private Client _client;

        public UtlRemote(Client client)
        {
            _client = client;
        }
    }
}
