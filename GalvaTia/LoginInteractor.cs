/*
 * Runs the login call for the presenter and reports each handled outcome through
 * ILoginOutputActionPresenter instead of returning a value. DoLogin first checks for network
 * access, then calls the remote login service. It turns an accepted response into a UserModel that
 * is saved to SessionManager. A missing element, a rejected login, a service error or an exception
 * is mapped to a LoginException. SaveSecureData stores the credentials in SecureStorage so that a
 * later biometric login can read them back.
 */
using System;
using System.Threading.Tasks;
using GalvaTia.Models;
using Xamarin.Essentials;

namespace GalvaTia
{
    public class LoginInteractor : ILoginInteractor
    {
        ILoginOutputActionPresenter _presenter;

        public LoginInteractor(ILoginOutputActionPresenter presenter)
        {
            _presenter = presenter;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and learn the result only from the
        /// presenter's Action callbacks.
        /// </summary>
        public async void DoLogin(LoginViewModel loginVM)
        {

            // With no network access at all it fails at once with nointernet and does not call the
            // service.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                _presenter.ActionLoginEndedWithError(new LoginException(LoginException.Types.nointernet));
                return;
            }
            try
            {
                var result = await RemoteDataManager.Instance.LoginDataService.DoLogin(loginVM);

                switch (result.Event)
                {
                    case OutcomeEvents.success:
                        // A success event that has no element is reported as an invalid user with
                        // an empty message.
                        if (result.Element == null)
                        {
                            _presenter.ActionLoginEndedWithError(new LoginException(LoginException.Types.invalidUser, ""));
                        }
                        else
                        {
                            if (result.Element.Success == true)
                            {
                                UserModel user = new UserModel(result.Element.Username, result.Element.Access_token)
                                {
                                    Email = result.Element.Email,
                                    ExpiresIn = result.Element.Expires_in,
                                    Fullname = result.Element.Fullname,
                                    TimeStamp = result.Element.Timestamp
                                };
                                SessionManager.Instance.SaveSession(user);
                                _presenter.ActionLoginEndedWithSuccess(user);

                            }
                            else
                            {
                                // When the server's errmsg is blank or whitespace, a fixed Italian
                                // message is shown in its place.
                                _presenter.ActionLoginEndedWithError(new LoginException(LoginException.Types.invalidUser, string.IsNullOrWhiteSpace(result.Element.Errmsg) ? "Utente non valido" : result.Element.Errmsg));
                            }
                        }
                        break;
                    case OutcomeEvents.error:
                        // An error event passes on the LoginException that the service has already
                        // built.
                        _presenter.ActionLoginEndedWithError(result.Error);
                        break;
                }
            }
            catch (Exception e)
            {
                // A thrown exception is logged through App.TrackError and reported as a generic
                // login error carrying the exception's message.
                App.TrackError(e, nameof(DoLogin));
                _presenter.ActionLoginEndedWithError(new LoginException(LoginException.Types.generic, e.Message));
            }
        }

        public async Task SaveSecureData(LoginViewModel viewModel)
        {
            // Each value is written only when it is not null, so a null field leaves the value
            // stored earlier under that key in place.
            if (viewModel.Password != null)
            {
                await SecureStorage.SetAsync("pswd", viewModel.Password);
            }
            if (viewModel.UserName != null)
            {
                await SecureStorage.SetAsync("usrn", viewModel.UserName);
            }
            if (viewModel.Pin != null)
            {
                await SecureStorage.SetAsync("pin", viewModel.Pin);
            }
        }
    }
}
