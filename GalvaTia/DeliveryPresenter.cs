/*
 * Handles the actions of a single delivery's page: reloading data, recording delivery and pack
 * states, and collecting signature, SMS, photos and anomaly codes. Most actions open a popup
 * through the DeliveryRouter, write the result to both the Delivery view model and
 * DataManager.Instance, then ask the view to refresh. Reloading is handed to a DeliveryInteractor,
 * which reports back through ActionGetDeliveryEndedWithSuccess or ActionGetDeliveryEndedWithError.
 * Delivery must be set before any action that reads it.
 */
namespace GalvaTia
{
    using Rg.Plugins.Popup.Services;
    using GalvaTia.Models;
    using GalvaTia.ViewModels;
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Xamarin.Forms;

        public class DeliveryPresenter : IDeliveryDataPresenter, IDeliveryInputActionPresenter, IDeliveryOutputActionPresenter
        {
                #region private vars
                private IDeliveryView _view;
                private IDeliveryRouter _router;
                private DeliveryViewModel _viewModel;
                /// <summary>
                /// Public, so callers may replace it. The null-conditional call in
                /// ActionGetDelivery skips the reload when it is null.
                /// </summary>
                public IDeliveryInteractor Interactor;
                #endregion

                #region Public
                public DeliveryClientViewModel Delivery { get; set; }
                #endregion

                #region Constructor
                /// <summary>
                /// The router and the interactor are both tied to this instance, so their callbacks
                /// return to the same view.
                /// </summary>
                public DeliveryPresenter(IDeliveryView view)
                {
                        _view = view;
                        _router = new DeliveryRouter(_view);
                        _viewModel = new DeliveryViewModel();
                        Interactor = new DeliveryInteractor(this);
                }
                #endregion

                /// <summary>
                /// Asks for confirmation first. Declining clears the busy flag and refreshes
                /// without loading. Confirming leaves the page busy until an interactor callback
                /// clears the flag.
                /// </summary>
                public async void ActionGetDelivery()
                {
                        if (await App.PopUpOkCancelMsg("Aggiornare la lista?", false))
                        {
                                _view.CurrentPage.IsBusy = true;
                                Interactor?.GetDelivery();
                        }
                        else
                        {
                                _view.CurrentPage.IsBusy = false;
                                _view.Refresh();
                        }
                }
                public void ActionGetDeliveryEndedWithSuccess()
                {
                        _view.CurrentPage.IsBusy = false;
                        _view.Refresh();
                }

                /// <summary>
                /// The busy flag is always cleared. A nointernet error shows a fixed message, a
                /// canceled one shows nothing, and any other type shows the exception's message. A
                /// null exception shows a generic loading error. The current Delivery is then
                /// dropped before the refresh.
                /// </summary>
                public void ActionGetDeliveryEndedWithError(DeliveryException exception)
                {
                        _view.CurrentPage.IsBusy = false;
                        if (exception != null)
                        {
                                if (exception.Type == DeliveryException.Types.nointernet) _router.ShowMessageError("Nessuna connessione");
                                else if (exception.Type != DeliveryException.Types.canceled)
                                        _router.ShowMessageError(exception.Message);
                        }
                        else _router.ShowMessageError("Errore caricamento consegne");

                        Delivery= null;
                        _view.Refresh();
                }
               
               

                public void ActionGoToDeliveryPage(long idDelivery)
                {
                }

                public void ActionGoBack()
                {
                        _router.GoBack();
                }
                public void GoToSettingsPage()
                {
                        _router.GoToSettingsPage();
                }

                /// <summary>
                /// Awaits the signature popup, then stores whatever it returned on the delivery and
                /// in DataManager under the delivery's client key.
                /// </summary>
                public async void ActionOpenSignaturePage()
                {
                        var sign = await _router.OpenSignaturePage(Delivery.Signature, Delivery.IsEnabled);
                        Delivery.Signature = sign;
                        DataManager.Instance.SetSignature(Delivery.DeliveryClientKey, sign);
                        _view.Refresh();
                }

                public async void ActionOpenSMSPage(string deliveryCodeInfo)
                {
                        SMSModel last=null;

                        // A previous SMS is passed to the popup only when a number is already
                        // stored.
                        if (!string.IsNullOrWhiteSpace(Delivery.SMSNumber))
                        {
                               last= new SMSModel() { DateTimeSent = Delivery.SMSDateTime, Telephone = Delivery.SMSNumber};
                        }

                        // The date and time in the text are taken when the popup opens.
                        var defText = "TalneRio. Gentile Cliente, le confermiamo che la consegna " + deliveryCodeInfo + " è stata effettuata il " +
                                        DateTime.Today.ToString("dd/MM/yy") + " alle " + DateTime.Now.ToString("HH:mm") + ". Grazie e cordiali saluti";

                        var sms = await _router.OpenSMSPage(defText, Delivery.Client.NumCellulare, last);
                        // A null result leaves the stored number and time unchanged.
                        if (sms != null)
                        {
                                Delivery.SMSNumber = sms.Telephone;
                                // The recorded time comes from DateTimeExtensions.Now() at this
                                // point, not from the time embedded in the text. It is read
                                // separately for the view model and for DataManager.
                                Delivery.SMSDateTime = DateTimeExtensions.Now();
                                DataManager.Instance.SetSMS(Delivery.DeliveryClientKey, sms.Telephone, DateTimeExtensions.Now());
                                _view.Refresh();
                        }
                }

                public void ActionOpenNotePage()
                {
                        _router.OpenNotePage(Delivery.Note);
                }

                public void ActionOpenMapPage(double lat, double lon, string txt)
                {
                        _router.OpenMapPage(lat, lon, txt);
                }

                public void ActionOpenMapPage(ClientModel client, string txt)
                {
                        _router.OpenMapPage(client, txt);
                }

                /// <summary>
                /// Confirmation is asked only when App.ASK_PACK_CONFIRM is set; otherwise the pack
                /// is marked delivered at once. The pick mode is passed through to DataManager.
                /// </summary>
                public async void ActionSetDeliveredStateCommand(string codCollo, EN_PICK_MODE pMode)
                {
                        var ok = false;
                        if (App.ASK_PACK_CONFIRM) ok = await App.PopUpOkCancelMsg("Confermare il collo?", false);
                        else ok = true;
                        if (ok)
                        {
                                DataManager.Instance.SetPackState(codCollo, EN_PACK_STATE.DELIVERED, pMode);
                                App.PlaySuccess();
                                _view.Refresh(true);
                        }
                }

                /// <summary>
                /// Undoing a delivered pack always asks first and records pick mode X.
                /// </summary>
                public async void ActionSetToDeliverStateCommand(string codCollo)
                {
                        if (await App.PopUpOkCancelMsg("Cancellare lo stato di consegnata?", false))
                        {
                                DataManager.Instance.SetPackState(codCollo, EN_PACK_STATE.TODELIVER, EN_PICK_MODE.X);
                                _view.Refresh();
                        }
                }
                
                /// <summary>
                /// DataManager takes and stores the photo; these two methods only forward the call.
                /// </summary>
                public async Task<Stream> ActionGetPhoto(PackingViewModel pm, string codConsegna, string codCliente)
                {
                        return await DataManager.Instance.TakePhoto(pm, codConsegna, codCliente);
                }
                public async Task<Stream> ActionGetDeliveryPhoto(string codConsegna, DeliveryClientViewModel delivery)
                {
                        return await DataManager.Instance.TakeDeliveryPhoto(codConsegna, delivery);
                }
                /// <summary>
                /// notStarted takes precedence: it gives NOTDELIVERED, and every other call gives
                /// DELIVERED. After saving, the page is popped.
                /// </summary>
                public void ActionSetDelivered(string deliveryClientKey, bool notFinished, bool notStarted)
                {
                        EN_DELIVER_STATE stato;
                        if (notStarted) stato = EN_DELIVER_STATE.NOTDELIVERED;
                        else stato = EN_DELIVER_STATE.DELIVERED;

                        DataManager.Instance.SetDeliveryState(deliveryClientKey, stato);
                        _router.GoBack();
                }

                public async void ActionSetNotDelivered(string deliveryClientKey)
                {

                }

                /// <summary>
                /// Opens the anomaly popup with the current code and text. A null result changes
                /// nothing. NONE clears both fields, AL keeps the popup's note as the text, and
                /// other codes store an empty text. Changes are saved with SaveBk before the
                /// refresh.
                /// </summary>
                public async void ActionSetWarning(string deliveryClientKey)
                {
                        var ret = await _router.OpenAnnPage(Delivery.CodiceAnomalia, Delivery.TestoAnomalia, Delivery.IsEnabled);
                        if (ret != null)
                        {
                                if (ret.Causale != App.EN_DEL_WARCODE.NONE)
                                {
                                        Delivery.CodiceAnomalia = ret.Causale.ToString();
                                        Delivery.TestoAnomalia = (ret.Causale == App.EN_DEL_WARCODE.AL) ? ret.Note : "";
                                }
                                else
                                {
                                        Delivery.CodiceAnomalia = null;
                                        Delivery.TestoAnomalia = null;
                                }
                                DataManager.Instance.SaveBk();
                                _view.Refresh();
                        }
                }
        }


}
