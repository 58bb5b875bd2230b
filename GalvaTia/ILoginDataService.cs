using GalvaTia.Models;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalvaTia
{
    /// <summary>
    /// Server calls for logging in and checking the session token.
    /// </summary>
    public interface ILoginDataService
    {

        /// <summary>
        /// Esegue l'accesso dell'utente
        /// </summary>
        /// <param name="loginVm">dati di accesso compilati dall'utente</param>
		Task<Outcome<LoginModelResponse, LoginException>> DoLogin(LoginViewModel loginVm);

        /// <summary>
        /// Controlla se il token acceso per l'utente è ancora valido
        /// </summary>
        Task<Outcome<CheckTokenModelResponse, LoginException>> CheckToken();
    }
}
