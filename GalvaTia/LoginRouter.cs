/*
 * Turns login outcomes into popups and page navigation for the presenter. Error popups go through
 * App.PopUpErrMsg, while questions and confirmations use DisplayAlert on the view's current page.
 * Settings and back navigation use that page's navigation stack, and going home is left to
 * App.GoHome.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalvaTia
{
    public class LoginRouter : ILoginRouter
    {

        ILoginView _view;

        public LoginRouter(ILoginView view)
        {
            _view = view;
        }

        public async Task LoginErrorMessage(string message)
        {
            // Compares without regard to case by upper-casing the message; a null message skips
            // the replacement and is passed on as null.
            if (message?.ToUpper() == "SOCKET CLOSED")
            {
                message = "Impossibile connettersi";
            }
            await App.PopUpErrMsg(message);
        }

        /// <summary>
        /// Chooses a fixed title and text for each error type; any type without its own case, such
        /// as generic or serverError, gets the general-error message.
        /// </summary>
        public async Task LoginErrorMessage(LoginException error)
        {
            switch (error.Type)
            {
                case LoginException.Types.authFailed:
                    await App.PopUpErrMsg("Autenticazione fallita. Riprovare.");
                    break;
                case LoginException.Types.invalidUser:
                    await App.PopUpErrMsg("Credeziali errate", "Le credenziali inserite sono errate. Riprovare.");
                    break;
                case LoginException.Types.nointernet:
                    await App.PopUpErrMsg("Problema di connessione", "La connessione internet non sta funzionando correttamente. Riprovare");
                    break;
                case LoginException.Types.invalidEndPoint:
                    await App.PopUpErrMsg("Problema di connessione", "Server RAF non configurato!");
                    break;
                default:
                    await App.PopUpErrMsg("Errore generale", "Si è verificato un errore sconosciuto. Riprovare.");
                    break;
            }
        }

        public async Task UserKeyMessage(string message)
        {

            await _view.CurrentPage.DisplayAlert("Chiave utente", message, "Ok");
        }

        public async Task<bool> LoginErrorQuestion(string message)
        {
            // Returns true when the user taps the affirmative button and false when the user taps
            // the other one.
            return await _view.CurrentPage.DisplayAlert("Attenzione", message, "Si", "No");
        }

        public void GoToHomePage()
        {
            // Any exception from App.GoHome is caught and discarded here, so it never reaches the
            // presenter's catch block.
            try
            {
                App.GoHome();
            }
            catch (Exception)
            {
            }

        }

        public async void GoToSettingsPage()
        {
            // Each call creates a new SettingsPage and pushes it onto the current page's stack.
            var settingsPage = new SettingsPage();
            await _view.CurrentPage.Navigation.PushAsync(settingsPage);
        }

        public void LoginSuccessMessage()
        {
            // The alert is not awaited, so the method returns before the user closes it.
            _view.CurrentPage.DisplayAlert("Successo", "Login effettuato con successo", "Ok");
        }

        public async void GoBack()
        {

            await _view.CurrentPage.Navigation.PopAsync();
        }

    }
}
