/*
 * Wraps one HttpClient. It builds a URL from a resource name and an object's property values,
 * stores the prepared request, then sends it with a six-second limit. A PrepareDeviceRequest
 * overload must run before SendRequest, SendLargeContentRequest or PostRequest, because all of
 * them read the shared _request field. Each send takes a fresh cancellation token, which cancels
 * whatever request this instance still had running. Dispose swaps in a new HttpClient, so the
 * object stays usable afterwards.
 */
using GalvaTia.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GalvaTia
{
    public class Client : IClient
    {
        private readonly string baseUrl = ClientConstants.BaseEndpoint.BaseApi;
        private readonly long bufferSize = ClientConstants.Configuration.DefaultBufferSize;
        private readonly TimeSpan DefaultTimeOut = new TimeSpan(0, 0, 6);
        /// <summary>
        /// Reading this property cancels the current token source and replaces it, so of two
        /// overlapping sends on one Client only the later one stays alive.
        /// </summary>
        private CancellationToken NewCT
        {
            get
            {
                this.DismissRequest();
                this.cts = new CancellationTokenSource(DefaultTimeOut);
                return this.cts.Token;
            }
        }
        private HttpClient _client;
        private Uri _uri;
        private HttpRequestMessage _request;
        CancellationTokenSource cts;
        public string enpointTmp;

        public Client()
        {
            this.cts = new CancellationTokenSource(DefaultTimeOut);
            this._client = new HttpClient
            {
                MaxResponseContentBufferSize = this.bufferSize,
                Timeout = this.DefaultTimeOut,
            };
            try
            {
                // A blank or malformed base URL leaves _uri null, and built URLs then start with
                // the resource name alone.
                if (!string.IsNullOrWhiteSpace(this.baseUrl))
                {
                    this._uri = new Uri(this.baseUrl);
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }
        public const bool AS400 = true;

        public void DismissRequest()
        {
            try
            {
                if (cts != null)
                {
                    if (cts.Token.CanBeCanceled)
                    {
                        this.cts.Cancel();
                    }
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        public void PrepareDeviceRequest(HttpMethod method, string urlResource, object classToSend)
        {
            string url;
            var toSend = Newtonsoft.Json.Linq.JObject.FromObject(classToSend);
            // Each property value, in the order Json.NET lists them, is escaped and joined with
            // slashes. For example, values "a b" and 7 yield "a%20b/7", which is appended as path
            // segments after the resource.
            var str = string.Join("/", toSend.PropertyValues().Select(v => Uri.EscapeDataString(v.ToString())));
            url = this._uri?.ToString() + urlResource + "/" + str;
            enpointTmp = url;
            this._request = new HttpRequestMessage(method, url);
        }
        public void PrepareDeviceRequest(HttpMethod method, string urlResource, object classToSend, string content)
        {
            string url;
            var toSend = Newtonsoft.Json.Linq.JObject.FromObject(classToSend);
            var str = string.Join("/", toSend.PropertyValues().Select(v => Uri.EscapeDataString(v.ToString())));
            url = this._uri?.ToString() + urlResource + "/" + str;
            HttpRequestMessage request = new HttpRequestMessage(method, url);
            // SendMedia passes Base64 text here, which is pure ASCII, so the ASCII encoding loses
            // nothing.
            var httpContent = new StringContent(content, Encoding.ASCII);
            request.Content = httpContent;
            this._request = request;
        }
        public void _PrepareDeviceRequest(HttpMethod method, string urlResource, object classToSend)
        {
            var url = this._uri?.ToString() + urlResource;
            var request = new HttpRequestMessage(method, url);
            var httpContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(classToSend), Encoding.UTF8, "application/json");
            request.Content = httpContent;
            this._request = request;
        }

        public Task<HttpResponseMessage> SendRequest()
        {
            // ResponseContentRead buffers the whole body, capped by MaxResponseContentBufferSize,
            // before the task completes.
            return this._client.SendAsync(this._request, HttpCompletionOption.ResponseContentRead, NewCT);
        }

        public void Dispose()
        {
            _client?.Dispose();
            // The replacement keeps the same buffer limit and timeout, so callers can go on using
            // this Client after Dispose.
            this._client = new HttpClient
            {
                MaxResponseContentBufferSize = this.bufferSize,
                Timeout = this.DefaultTimeOut,
            };
        }

        public Task<HttpResponseMessage> PostRequest(Dictionary<string, string> postVars)
        {
            var postValues = new FormUrlEncodedContent(postVars);

            // Posts the form to the URI of the last prepared request, so a PrepareDeviceRequest
            // call must come first.
            return this._client.PostAsync(this._request.RequestUri, postValues, NewCT);
        }

        public Task<HttpResponseMessage> SendLargeContentRequest()
        {
            return this._client.SendAsync(this._request, HttpCompletionOption.ResponseHeadersRead, NewCT);
        }

        public Task<System.IO.Stream> GetStreamAsync()
        {
            return this._client.GetStreamAsync(this._uri); ;
        }
    }
}
