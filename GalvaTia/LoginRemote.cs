/*
 * Performs login and token checks through Client. Each method prepares a GET whose path segments
 * come from a request object and sends it. For status 200 or 500 it deserializes the cleaned body
 * into the response model; other statuses become a RemoteException. A chain of catch clauses turns
 * exceptions into a LoginException inside the Outcome, so callers receive failures as results.
 * Both methods share one Client, so starting one cancels the other if it is still running.
 */
using Newtonsoft.Json;
using GalvaTia.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GalvaTia
{
    public class LoginRemote : ILoginDataService
    {
        private Client _client;

        static readonly string source = "LOGIN REMOTE";

        static readonly string loginResource = ClientConstants.Login.Resource.ResourcePath;
        static readonly string checkTokenResource = ClientConstants.Login.Resource.ResourcePathToken;
        static readonly string loginAuthHeaderKey = ClientConstants.Login.HeaderKey.Authorization;
        static readonly int loginSuccessCode = ClientConstants.Login.Resource.StatusCode.Ok;
        static readonly int loginErrorCode = ClientConstants.Login.Resource.StatusCode.InternalServerError;


        public LoginRemote(Client client)
        {
            _client = client;
        }



        public async Task<Outcome<LoginModelResponse, LoginException>> DoLogin(LoginViewModel loginVm)

        {
            try
            {
                var method = HttpMethod.Get;
                var url = loginResource;

               // When loginVm is null, postData is null and building the URL fails; the catch
               // clauses below map the resulting exception.
               var postData =  loginVm?.GenerateLoginRequest();
                _client.PrepareDeviceRequest(method, url, postData);

                var response = await _client.SendRequest();

                int statusCode = (int)response.StatusCode;
                // As in DocRemote, a 2xx response other than 200 passes this test, misses the next
                // one and ends in a RemoteException; 500 is parsed just like 200.
                if (response.IsSuccessStatusCode || statusCode == loginErrorCode)
                {
                    if (statusCode == loginSuccessCode || statusCode == loginErrorCode)
                    {
                        Outcome<LoginModelResponse, LoginException> result;
                        var body = await response.Content.ReadAsStringAsync();

                        body = StringExtensions.CleanSerialized(body);
                            result = new Outcome<LoginModelResponse, LoginException>(JsonConvert.DeserializeObject<LoginModelResponse>(body));
                        // Dispose runs only after deserialization succeeds, so a JsonException
                        // leaves the current HttpClient in place.
                        _client.Dispose();
                        return result;
                    }
                }
                throw new RemoteException(statusCode, response.ReasonPhrase);
            }
            catch (HttpRequestException)
            {
                InternetConnectionException err = new InternetConnectionException(GenericExceptionErrors.DeviceInternetConnectionErrorMessage);
                return new Outcome<LoginModelResponse, LoginException>(new LoginException(LoginException.Types.nointernet, GenericExceptionErrors.DeviceInternetConnectionErrorTitle + err.Message, err));
            }
            catch (RemoteException remoteException)
            {
                // enpointTmp holds the URL just built for this login request and is passed along
                // with the status.
                return new Outcome<LoginModelResponse, LoginException>(LoginException.FromRemoteException(remoteException, _client.enpointTmp));
            }
            catch (NullReferenceException ex)
            {
                // Raw exception messages are kept here, whereas ReturnDataException replaces them
                // with fixed Italian texts.
                return new Outcome<LoginModelResponse, LoginException>(new LoginException(LoginException.Types.invalidData, ex.Message));
            }
            catch (JsonException ex)
            {
                return new Outcome<LoginModelResponse, LoginException>(new LoginException(LoginException.Types.invalidData, ex.Message));
            }
            catch (TimeoutException ex)
            {
                return new Outcome<LoginModelResponse, LoginException>(new LoginException(LoginException.Types.timedOut, ex.Message));
            }
            catch (Exception ex)
            {
                return new Outcome<LoginModelResponse, LoginException>(new LoginException(LoginException.Types.generic, ex.Message));
            }
        }


        /// <summary>
        /// Sends a new CheckTokenModelRequest as the path data. Unlike DoLogin, it tests the status
        /// code directly, so only 200 or 500 are parsed and every other code, successful or not,
        /// throws RemoteException.
        /// </summary>
        public async Task<Outcome<CheckTokenModelResponse, LoginException>> CheckToken()
        {
            try
            {
                var method = HttpMethod.Get;
                var url = checkTokenResource;

                var postData = new CheckTokenModelRequest();

                _client.PrepareDeviceRequest(method, url, postData);

                var response = await _client.SendRequest();

                int statusCode = (int)response.StatusCode;
                if (statusCode == loginSuccessCode || statusCode == loginErrorCode)
                {
                    var body = await response.Content.ReadAsStringAsync();
                        body = StringExtensions.CleanSerialized(body);
                    var result = new Outcome<CheckTokenModelResponse, LoginException>(JsonConvert.DeserializeObject<CheckTokenModelResponse>(body));
                    // Here too, Dispose follows a successful deserialization.
                    _client.Dispose();
                    return result;
                }
                throw new RemoteException(statusCode, response.ReasonPhrase);
            }
            catch (HttpRequestException)
            {
                InternetConnectionException err = new InternetConnectionException(GenericExceptionErrors.DeviceInternetConnectionErrorMessage);
                return new Outcome<CheckTokenModelResponse, LoginException>(new LoginException(LoginException.Types.nointernet, GenericExceptionErrors.DeviceInternetConnectionErrorTitle + err.Message, err));
            }
            catch (RemoteException remoteException)
            {
                // Unlike the DoLogin clause, no endpoint is passed here.
                return new Outcome<CheckTokenModelResponse, LoginException>(LoginException.FromRemoteException(remoteException));
            }
            catch (NullReferenceException ex)
            {
                return new Outcome<CheckTokenModelResponse, LoginException>(new LoginException(LoginException.Types.invalidData, ex.Message));
            }
            catch (JsonException ex)
            {
                return new Outcome<CheckTokenModelResponse, LoginException>(new LoginException(LoginException.Types.invalidData, ex.Message));
            }
            catch (TimeoutException ex)
            {
                return new Outcome<CheckTokenModelResponse, LoginException>(new LoginException(LoginException.Types.timedOut, ex.Message));
            }
            catch (Exception ex)
            {
                // A cancellation, such as the one raised when NewCT supersedes the request, is not
                // a TimeoutException and lands here as a generic error.
                return new Outcome<CheckTokenModelResponse, LoginException>(new LoginException(LoginException.Types.generic, ex.Message));
            }
        }

    }
}
