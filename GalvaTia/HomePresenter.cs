/*
 * Coordinates the home screen. View actions come in, work goes to a HomeInteractor that calls back
 * into this same object, and navigation and popups go through a HomeRouter. The download flow
 * marks the page busy before starting, clears the flag in both result callbacks and then refreshes
 * the view.
 */
using System;
using GalvaTia.Models;
using Xamarin.Forms;

namespace GalvaTia
{
    public class HomePresenter : IHomeDataPresenter, IHomeInputActionPresenter, IHomeOutputActionPresenter
    {
        private IHomeView _view;
        private IHomeRouter _router;
        private IHomeInteractor Interactor;

        HomeViewModel _viewModel;

        public HomePresenter(IHomeView view)
        {
            _view = view;
            _router = new HomeRouter(this._view);
            // The interactor receives this presenter as its output, which is why the class also
            // implements the output interface.
            Interactor = new HomeInteractor(this);
            _viewModel = new HomeViewModel();
        }

        //Main logic
        public async void Logout()
        {
            App.Logout();
        }

        public void ActionGoToLoginPage()
        {
            this._router.GoToLoginPage();
        }

        public void GoToSettingsPage()
        {
            _router.GoToSettingsPage();
        }

        public void ActionGoToDeliveryListPage()
        {
            _router.GoToDeliveryListPage();
        }

        public void ActionGetNActsToDoInfo()
        {
            this.Interactor.GetNActsToDoInfo();
        }

        public void ActionGetNActsToDoInfoEndedWithSuccess(InfoToDo info)
        {
            this._view.RefreshActsInfo(info);
        }

        public void ActionDownloadList()
        {
            _view.CurrentPage.IsBusy = true;
            this.Interactor.DownloadList();
        }

        public void ActionDownloadListEndedWithSuccess()
        {
            _view.CurrentPage.IsBusy = false;
            _view.Refresh();
        }

        /// <summary>
        /// A no-internet error gets a fixed message, a canceled one shows nothing, a null exception
        /// gets a default message, and any other type shows its own message. The view is refreshed
        /// in every case.
        /// </summary>
        public void ActionDownloadListEndedWithError(DeliveryException e)
        {
            this._view.CurrentPage.IsBusy = false;

            if (e != null)
            {
                if(e.Type == DeliveryException.Types.nointernet)
                {
                    this._router.ShowErrorMessage("Nessuna connessione");
                }
                else if(e.Type != DeliveryException.Types.canceled)
                    this._router.ShowErrorMessage(e.Message);
            }
            else
            {
                this._router.ShowErrorMessage("Errore caricamento consegne");
            }

            this._view.Refresh();
        }

        /// <summary>
        /// To-do info errors are only tracked, with no popup.
        /// </summary>
        public void ActionGetNActsToDoInfoEndedWithError(DataException e)
        {
            App.TrackError(e);
        }
    }
}
