/*
 * Fetches the delivery list. It builds a request from a new DeliveryListRequest, sends it, parses
 * the JSON body with Italian culture settings into DeliveryListResponse, and stamps the result
 * with the download date and time. Failures, including unexpected status codes, come back as a
 * DataException inside the Outcome rather than as thrown exceptions.
 */
using Newtonsoft.Json;
using GalvaTia.Models;
using System;
using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GalvaTia
{
    public class DocRemote : IDocDataService
    {
        static readonly string source = "Doc REMOTE";


        private Client _client;

        static readonly string DeliveryListResource = ClientConstants.Doc.Resource.ResourcePathDeliveryList;
        static readonly string DocAuthHeaderKey = ClientConstants.Doc.HeaderKey.Authorization;
        static readonly int DocSuccessCode = ClientConstants.Doc.Resource.StatusCode.Ok;
        static readonly int DocErrorCode = ClientConstants.Doc.Resource.StatusCode.Error;


        public DocRemote(Client client)
        {
            _client = client;
        }

        public async Task<Outcome<DeliveryListResponse, DataException>> GetDeliveryList()
        {
            try
            {
                var method = HttpMethod.Get;
                var url = DeliveryListResource;
                var postData = new DeliveryListRequest();
                _client.PrepareDeviceRequest(method, url, postData);

                var response = await _client.SendRequest();


                int statusCode = (int)response.StatusCode;
                // Only 200 and 500 reach parsing. A 204 passes this outer test but fails the inner
                // one and falls through to the RemoteException below, and so does a 404.
                if (response.IsSuccessStatusCode || statusCode == DocErrorCode)
                {
                    if (statusCode == DocSuccessCode || statusCode == DocErrorCode)
                    {
                        var body = await response.Content.ReadAsStringAsync();
                        _client.Dispose();

                        JsonSerializerSettings serSettings = new JsonSerializerSettings();
                        // Italian culture applies to culture-sensitive conversions while the
                        // response is read.
                        serSettings.Culture = new CultureInfo("it-IT");
                        string pattern = @"\s+";
                        string replacement = "";
                        Regex.Replace(StringExtensions.CleanSerialized(body), pattern, replacement);
                        var retData = JsonConvert.DeserializeObject<DeliveryListResponse>(body, serSettings);
                        // A JSON body of null yields null, which is passed on inside the Outcome
                        // without the timestamps.
                        if (retData != null)
                        {
                            retData.DataDownload = DateTime.Today.ToDateInt();
                            retData.OraDownload = DateTime.Now.ToTimeInt();
                        }
                        return new Outcome<DeliveryListResponse, DataException>(retData);
                    }
                }
                throw new RemoteException(statusCode, response.ReasonPhrase);
            }
            catch (Exception ex)
            {
                // ReturnDataException chooses the DataException kind from the exception's runtime
                // type.
                return ex.ReturnDataException<DeliveryListResponse>();
            }
        }

    }
}
