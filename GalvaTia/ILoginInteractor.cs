/*
 * Runs a login from the form view model and saves its secure data asynchronously.
 */
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace GalvaTia
{
    public interface ILoginInteractor
    {
        void DoLogin(LoginViewModel loginVM);
        Task SaveSecureData(LoginViewModel viewModel);
    }
}
