/*
 * Presenter for a settings view. It builds its own SettingsRouter and a SettingsInteractor that
 * takes this object as its output. It forwards delete and back actions, and turns the interactor's
 * barcode outcome into a popup message.
 */
using System;

namespace GalvaTia
{
public class SettingsPresenter : ISettingsDataPresenter, ISettingsInputActionPresenter, ISettingsOutputActionPresenter
    {
    private ISettingsView _view;
    private ISettingsRouter _router;
    private ISettingsInteractor Interactor;

    public SettingsPresenter(ISettingsView view)
        {
        this._view = view;
        this._router = new SettingsRouter(this._view);
        this.Interactor = new SettingsInteractor(this);
        }

    // Output
    public void DeleteData()
        {
        Interactor.DeleteData();
        _view.Refresh();
        }

    public async void ResetBarcode()
        {
        Outcome < bool, Exception > _outcome = await Interactor.ResetBarcode();
        // Any event other than success shows the error popup, not only error. Error may be null in
        // that case, and the null-conditional keeps the message from throwing.
        switch (_outcome.Event)
            {
            default:
                await App.PopUpErrMsg("Errore: " + _outcome.Error?.ToString());
                break;
            case OutcomeEvents.success:
                await App.PopUpMsg("Barcode riavviato");
                break;
            }
        }

    // Input Action
    public void GoBack()
        {
        _router.GoBack();
        }

    // Output Interactor Action
    public void ActionCheckServerEndedWithSuccess()
        {
        }

    public void ActionCheckServerEndedWithError(Exception e)
        {
        }

    }
}
