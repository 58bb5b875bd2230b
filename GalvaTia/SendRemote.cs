/*
 * Sends delivery results to the server. SendPackingCon copies a PackingModel into a request object
 * whose values travel as URL path segments of a GET. SendMedia posts a photo as Base64 text, with
 * its file name as the path. For status 200 or 500 the body is parsed with Italian culture
 * settings into SendPackingConModelResponse. Other statuses, and every exception, become a
 * DataException through ReturnDataException.
 */
using Newtonsoft.Json;
using GalvaTia.Models;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalvaTia
{
    public class SendRemote : ISendDataService
    {
        static readonly string source = "Doc REMOTE";


        private Client _client;

        static readonly string SendConConResource = ClientConstants.SendData.Resource.ResourcePathSendCon;
        static readonly string SendConPhotoResource = ClientConstants.SendData.Resource.ResourcePathSendConPhoto;

        static readonly string SendAuthHeaderKey = ClientConstants.SendData.HeaderKey.Authorization;
        static readonly int SendSuccessCode = ClientConstants.SendData.Resource.StatusCode.Ok;
        static readonly int SendErrorCode = ClientConstants.SendData.Resource.StatusCode.Error;



        public SendRemote(Client client)
        {
            _client = client;
        }

        public async Task<Outcome<SendPackingConModelResponse, DataException>> SendPackingCon(PackingModel packing)
        {
            try
            {
                // A GET even though data is sent: every field below ends up in the URL, not in a
                // body.
                var method = HttpMethod.Get;
                var url = SendConConResource;
                var postData = new SendPackingConModelRequest
                {
                    CodiceCollo = packing.CodiceCollo,
                    CodiceConsegna = packing.CodiceConsegna,
                    CodiceVettore = packing.CodiceVettore,
                    DataOraConsegna = packing.DataOraConsegna,
                    DataOraSms = packing.DataOraSms,
                    Latitudine = packing.Latitudine.ToString().TrimMaxLength(10).Replace(",", "."),
                    Longitudine = packing.Longitudine.ToString().TrimMaxLength(10).Replace(",", "."),
                    NomeFoto = packing.NomeFoto,
                    NumeroRiga = packing.NumeroRiga,
                    NumTelSms = packing.NumTelSms,
                    TipoPicking = packing.TipoPicking,
                    CodiceAnomalia = packing.CodiceAnomalia,
                    TestoAnomalia = packing.TestoAnomalia,
                };

                // This overload also records the full URL in enpointTmp.
                _client.PrepareDeviceRequest(method, url, postData);
                var response = await _client.SendRequest();

                int statusCode = (int)response.StatusCode;
                // Statuses other than 200 and 500, successful or not, end in the RemoteException
                // below.
                if (response.IsSuccessStatusCode || statusCode == SendErrorCode)
                {
                    if (statusCode == SendSuccessCode || statusCode == SendErrorCode)
                    {
                        var body = await response.Content.ReadAsStringAsync();
                        // The body has already been read, so replacing the HttpClient now does not
                        // affect parsing.
                        _client.Dispose();

                        JsonSerializerSettings serSettings = new JsonSerializerSettings();
                        serSettings.Culture = new CultureInfo("it-IT");
                        // Unlike SendMedia, the raw body is parsed without a CleanSerialized pass.
                        var retData = JsonConvert.DeserializeObject<SendPackingConModelResponse>(body, serSettings);
                        return new Outcome<SendPackingConModelResponse, DataException>(retData);
                    }
                }
                throw new RemoteException(statusCode, response.ReasonPhrase);
            }
            catch (Exception ex)
            {
                return ex.ReturnDataException<SendPackingConModelResponse>();
            }
        }

        /// <summary>
        /// The overload with content is used, so the photo goes in the body and only the file name
        /// becomes a path segment.
        /// </summary>
        public async Task<Outcome<SendPackingConModelResponse, DataException>> SendMedia(string filename, byte[] bytes)
        {
            try
            {
                var method = HttpMethod.Post;
                var url = SendConPhotoResource;
                // Base64 grows data by a third, so 3,000,000 bytes become 4,000,000 characters. A
                // null array throws ArgumentNullException, which is reported as a generic error.
                string bodyMediaEnc = Convert.ToBase64String(bytes);
                var postData = new SendMediaModelRequest
                {
                    NomeFoto = filename,
                };

                _client.PrepareDeviceRequest(method, url, postData, bodyMediaEnc);

                // The same six-second limit covers the whole exchange, upload included.
                var response = await _client.SendRequest();

                int statusCode = (int)response.StatusCode;
                if (response.IsSuccessStatusCode || statusCode == SendErrorCode)
                {
                    if (statusCode == SendSuccessCode || statusCode == SendErrorCode)
                    {
                        string body = await response.Content.ReadAsStringAsync();
                        _client.Dispose();
                        // Cleaning happens after Dispose, on the string already read.
                        body = StringExtensions.CleanSerialized(body);

                        JsonSerializerSettings serSettings = new JsonSerializerSettings();
                        serSettings.Culture = new CultureInfo("it-IT");
                        var retData = JsonConvert.DeserializeObject<SendPackingConModelResponse>(body, serSettings);
                        return new Outcome<SendPackingConModelResponse, DataException>(retData);
                    }
                }
                throw new RemoteException(statusCode, response.ReasonPhrase);
            }
            catch (Exception ex)
            {
                return ex.ReturnDataException<SendPackingConModelResponse>();
            }
        }

    }
}
