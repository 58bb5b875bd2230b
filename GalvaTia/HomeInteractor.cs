/*
 * Runs the home screen's background work and reports each outcome back to the presenter through
 * IHomeOutputActionPresenter callbacks. The to-do info check only tests connectivity and reports a
 * null result on success. The list download awaits DataManager.LoadRemoteData and maps its outcome
 * to a success callback, an error callback or a logout.
 */
using System;

namespace GalvaTia
{
    public class HomeInteractor : IHomeInteractor
    {
        System.Threading.CancellationTokenSource cts;
        private IHomeOutputActionPresenter _presenter;

        public HomeInteractor(IHomeOutputActionPresenter presenter)
        {
            this._presenter = presenter;
            cts = new System.Threading.CancellationTokenSource();
        }

        public void GetNActsToDoInfo()
        {
            // Without network access the error callback fires and the success callback is never
            // reached.
            if(Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
            {
                this._presenter.ActionGetNActsToDoInfoEndedWithError(new DataException(DataException.Types.nointernet));
                return;
            }

            try
            {
                this._presenter.ActionGetNActsToDoInfoEndedWithSuccess(null);
            }
            catch (Exception e)
            {
                this._presenter.ActionGetNActsToDoInfoEndedWithError(new DataException(DataException.Types.generic, e.Message));
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it; they learn of completion only through
        /// the presenter callbacks.
        /// </summary>
        public async void DownloadList()
        {
            try
            {
                var result = await DataManager.Instance.LoadRemoteData();

                switch (result.Event)
                {
                    case OutcomeEvents.success:
                        this._presenter.ActionDownloadListEndedWithSuccess();
                        break;

                    case OutcomeEvents.error:

                        // An invalid user or token logs out and returns before any presenter
                        // callback. Generic errors are tracked first, then reported like the other
                        // types.
                        switch (result.Error.Type)
                        {
                            case DeliveryException.Types.invalidUser:
                                App.Logout();
                                return;

                            case DeliveryException.Types.invalidToken:
                                App.Logout();
                                return;

                            case DeliveryException.Types.generic:
                                App.TrackError(result.Error);
                                break;
                        }

                        this._presenter.ActionDownloadListEndedWithError(result.Error);
                        break;
                    // Any other outcome event is reported as a generic error.
                    default:
                        this._presenter.ActionDownloadListEndedWithError(new DeliveryException(DeliveryException.Types.generic, "Errore caricamento"));
                        break;
                }
            }
            catch (Exception e)
            {
                this._presenter.ActionDownloadListEndedWithError(new DeliveryException(DeliveryException.Types.generic, e.Message));
                return;
            }
        }
    }
}
