/*
 * Turns home-screen requests into popups, a logout, or pages pushed onto the view's current page.
 */
using System;
namespace GalvaTia
{
    public class HomeRouter : IHomeRouter
    {
        private IHomeView _view;

        public HomeRouter(IHomeView view)
        {
            this._view = view;
        }

        /// <summary>
        /// A null message falls back to a default text; ShowMessage uses the same error popup with
        /// no fallback.
        /// </summary>
        public async void ShowErrorMessage(string message = null)
        {
            await App.PopUpErrMsg(message ?? "Errore. Riprovare.");
        }

        public async void ShowMessage(String message)
        {
            await App.PopUpErrMsg(message);
        }

        public void GoToDeliveryListPage()
        {
            DeliveryListPage page = new DeliveryListPage(null);
            _view.CurrentPage.Navigation.PushAsync(page, App.ANIMATE_NAV);
        }

        public void GoToLoginPage()
        {
            App.Logout();
        }

        public void GoToSettingsPage()
        {
            SettingsPage page = new SettingsPage();
            _view.CurrentPage.Navigation.PushAsync(page, App.ANIMATE_NAV);
        }
    }
}
