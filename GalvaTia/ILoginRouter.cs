/*
 * Login navigation and dialogs. The message methods return tasks that can be awaited, and
 * LoginErrorQuestion returns the user's answer as a bool.
 */
using System.Threading.Tasks;

namespace GalvaTia
{
    public interface ILoginRouter
    {
        Task LoginErrorMessage(LoginException error);
        Task LoginErrorMessage(string message);
        Task UserKeyMessage(string message);
        Task<bool> LoginErrorQuestion(string message);
        void LoginSuccessMessage();
        void GoToHomePage();
        void GoToSettingsPage();
        void GoBack();        
    }
}
