/*
 * Thin wrapper that forwards login and token checks to the ILoginDataService passed in. Both calls
 * need an instance built with that constructor, since the parameterless one leaves the service
 * unset.
 */
using GalvaTia.Models;
using System.Threading.Tasks;

namespace GalvaTia
{
    public class LoginDataService
    {
        private ILoginDataService _loginService;


        public LoginDataService()
        {

        }

        public LoginDataService(ILoginDataService loginService)
        {
            this._loginService = loginService;
        }

        /// <summary>
        /// The view model is passed through unchanged, and LoginRemote builds the request from it.
        /// </summary>
        public Task<Outcome<LoginModelResponse, LoginException>> DoLogin(LoginViewModel loginAuthModel)
        {
            return this._loginService.DoLogin(loginAuthModel);
        }
        public Task<Outcome<CheckTokenModelResponse, LoginException>> CheckToken()
        {
            return this._loginService.CheckToken();
        }

    }
}
