/*
 * Carries out settings operations for a presenter: it wipes session and stored data, produces a
 * barcode reset outcome, and checks that a configured server answers on a socket. CheckServer
 * returns nothing. It reports its result by calling back ActionCheckServerEndedWithSuccess or
 * ActionCheckServerEndedWithError on the presenter given to the constructor.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GalvaTia
{
public class SettingsInteractor : ISettingsInteractor
    {
    private ISettingsOutputActionPresenter _presenter;

    public SettingsInteractor(ISettingsOutputActionPresenter presenter)
        {
        this._presenter = presenter;
        }

    public void DeleteData()
        {
        SessionManager.Instance.CleanSessionData();
        DataManager.Instance.DeleteData();
        }


    public async Task<Outcome<bool, Exception>> ResetBarcode()
        {
        try
            {
            return new Outcome<bool, Exception>(true);
            }
        catch (Exception ex)
            {
            return new Outcome<bool, Exception>(ex);
            }

        }


    public async void CheckServer( string serverIP, int? serverPort )
        {
        try
            {
            IPAddress ip_add;
            // The TryParse result is ignored. A failed parse leaves ip_add null, and the next
            // check treats that the same as a missing port, so a host name is rejected rather than
            // resolved.
            IPAddress.TryParse(serverIP, out ip_add);
            if (ip_add == null || !serverPort.HasValue)
                {
                _presenter.ActionCheckServerEndedWithError(new Exception("Server non configurato!"));
                return;
                }

            int port = (int)serverPort;

            // Only NetworkAccess.None stops the check early. Every other access level goes on to
            // the socket probe.
            switch (Connectivity.NetworkAccess)
                {
                case NetworkAccess.None:
                    _presenter.ActionCheckServerEndedWithError(new Exception("Nessuna connessione disponibile!"));
                    return;

                default:
                    break;
                }

            Outcome<bool, Exception> _outcome;
            _outcome = await Networking.CheckSocketConnection(ip_add, port, 5000);
            // A success outcome whose Element is false still ends as an error, so the presenter
            // hears success only when the probe both ran and reported true.
            switch (_outcome.Event)
                {
                case OutcomeEvents.success:
                    if (_outcome.Element)
                        {
                        _presenter.ActionCheckServerEndedWithSuccess();
                        }
                    else
                        {
                        _presenter.ActionCheckServerEndedWithError(new Exception("Impossibile connettersi"));
                        }
                    break;

                case OutcomeEvents.error:
                    _presenter.ActionCheckServerEndedWithError(_outcome.Error);
                    break;
                }

            return;
            }
        catch (Exception ex)
            {
            // An unexpected exception is logged and replaced with a generic error, so the
            // presenter still receives an end callback.
            App.TrackError(ex);
            _presenter.ActionCheckServerEndedWithError(new Exception("Errore!"));
            return;
            }
        }
    }
}
