/*
 * Binds a delivery screen to one client's delivery within a delivery group. It loads the group
 * from DataManager, picks the client's delivery, sorts its parcels by state and exposes them for
 * data binding, along with a delivered/total counter. User actions arrive as ICommand properties
 * and are mostly forwarded to a DeliveryPresenter that the constructor builds around this object.
 * That presenter both handles the actions and holds the current Delivery. It calls back through
 * IDeliveryView methods such as Refresh, which reloads with the keys stored by the last
 * SetDelivery and then raises change notifications for the computed properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using GalvaTia.Models;
using GalvaTia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalvaTia
{
    public class DeliveryPageViewBinder : BaseViewModel, IDeliveryView
    {
        #region Fields

        /// <summary>
        /// Page passed to the constructor; ExecuteOpenInfo pushes its popup onto this page's
        /// navigation stack.
        /// </summary>
        DeliveryPage _currentPage;

        /// <summary>
        /// Both presenter fields point at the same DeliveryPresenter, seen through two interfaces:
        /// one stores the Delivery, the other receives user actions.
        /// </summary>
        IDeliveryDataPresenter _dataPresenter;
        IDeliveryInputActionPresenter _presenter;

        /// <summary>
        /// Keys of the last group and client resolved by SetDelivery. SetDelivery falls back to
        /// them when called with null arguments, and Refresh reloads with them.
        /// </summary>
        String DeliveryClientKey;
        String DeliveryGroupKey;

        /// <summary>
        /// Sorted copy of the delivery's parcels, or null when nothing is loaded. The confirm and
        /// cancel handlers read this field directly and return at once while it is null.
        /// </summary>
        ObservableCollection<PackingViewModel> _PackingListToShow;

        String _DeliveryGroupCode;

        /// <summary>
        /// Bound to the list's refresh indicator; Refresh sets it back to false when a reload
        /// finishes.
        /// </summary>
        bool _MovsAreRefreshing;

        /// <summary>
        /// Parcel selected in the list; null means no selection.
        /// </summary>
        PackingViewModel _CurrentPack;

        /// <summary>
        /// Counter text in the form delivered/total, for example "2/5".
        /// </summary>
        String _PackingConTot = "0/0";

        #endregion
        #region View Commands

        private ICommand _settingsCommand;
        public ICommand SettingsCommand
        {
            get
            {
                return _settingsCommand;
            }
            private set
            {
                _settingsCommand = value;
            }
        }

        private ICommand _changeViewCommand;
        public ICommand ChangeViewCommand
        {
            get
            {
                return _changeViewCommand;
            }
            private set
            {
                _changeViewCommand = value;
            }
        }

        private ICommand _toDoCommand;
        public ICommand ToDoCommand
        {
            get
            {
                return _toDoCommand;
            }
            private set
            {
                _toDoCommand = value;
            }
        }

        private ICommand _DoneCommand;
        public ICommand DoneCommand
        {
            get
            {
                return _DoneCommand;
            }
            private set
            {
                _DoneCommand = value;
            }
        }

        private ICommand _dateCommand;
        public ICommand DateCommand
        {
            get
            {
                return _dateCommand;
            }
            private set
            {
                _dateCommand = value;
            }
        }

        /// <summary>
        /// Built anew on every read, unlike the commands with backing fields, which are assigned
        /// once.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new Command(
                    () => this.GoBack()
                );
            }
        }

        private ICommand _reloadCommand;
        public ICommand ReloadCommand
        {
            get
            {
                return _reloadCommand;
            }
            private set
            {
                _reloadCommand = value;
            }
        }

        private ICommand _setPackStateDeliveredCommand;
        public ICommand SetPackStateDeliveredCommand
        {
            get
            {
                return _setPackStateDeliveredCommand;
            }
            private set
            {
                _setPackStateDeliveredCommand = value;
            }
        }

        private ICommand _setPackStateToDeliverCommand;
        public ICommand SetPackStateToDeliverCommand
        {
            get
            {
                return _setPackStateToDeliverCommand;
            }
            private set
            {
                _setPackStateToDeliverCommand = value;
            }
        }

        public ICommand OpenSignatureCommand
        {
            get
            {
                return new Command(
                    () => this.OpenSignaturePage()
                );
            }
        }
        public ICommand OpenSmsCommand
        {
            get
            {
                return new Command(
                    () => this.OpenSMSPage()
                );
            }
        }
        private ICommand _openPhotoCommand;
        public ICommand OpenPhotoCommand
        {
            get
            {
                return _openPhotoCommand;
            }
            private set
            {
                _openPhotoCommand = value;
            }
        }
        public ICommand OpenNoteCommand
        {
            get
            {
                return new Command(
                    () => this.OpenNotePage()
                );
            }
        }
        public ICommand OpenMapCommand
        {
            get
            {
                return new Command(
                    () => this.OpenMapPage()
                );
            }
        }
        public ICommand OpenWarningCommand
        {
            get
            {
                return new Command(
                    () => this.ExecuteSetWarning()
                );
            }
        }
        public ICommand OpenInfoCommand
        {
            get
            {
                return new Command(
                    () => this.ExecuteOpenInfo()
                );
            }
        }

        /// <summary>
        /// A long press only acts on a delivered parcel, sending it back to the to-deliver state.
        /// Parcels in any other state are ignored.
        /// </summary>
        public ICommand LongPressedCommand
        {
            get
            {
                return new Command(
                    async delegate (object par) 
                    {
                        PackingViewModel pk = par as PackingViewModel;
                        if (pk.STATE == EN_PACK_STATE.DELIVERED)
                        {
                            this.ExecuteSetToDeliverConCommand(pk);
                        }
                    }
                );
            }
        }

        public ICommand GetPhotoCommand
        {
            get
            {
                return
                    new Command(p => ExecuteGetPhoto(p));
            }
        }

        public ICommand GetDocPhotoCommand
        {
            get
            {
                return new Command(ExecuteGetDocPhoto);
            }
        }

        /// <summary>
        /// Shows the parcel image popup and reloads the delivery only when the popup returns true.
        /// Failures go to App.TrackError instead of reaching the user.
        /// </summary>
        public ICommand PopUpImageCommand
        {
            get
            {
                return new Command(async s =>
                {
                    try
                    {
                        if (await App.PopUpImage(s as PackingViewModel, null))
                            Refresh();
                    }
                    catch (Exception ex)
                    {
                        App.TrackError(ex);
                    }

                });
            }
        }

        public ICommand DeliveredCommand
        {
            get
            {
                return new Command(this.ExecuteSetDelivered);
            }
        }
        public ICommand NotDeliveredCommand
        {
            get
            {
                return new Command(this.ExecuteSetNotDelivered);
            }
        }
        /// <summary>
        /// Clearing the selection also hides the row bound to RowOpeVisible, through the
        /// CurrentPack setter.
        /// </summary>
        public ICommand UnselectCommand
        {
            get
            {
                return new Command(
                    () => this.CurrentPack = null
                    );
            }
        }

        #endregion
        #region ViewModel

        /// <summary>
        /// The presenter fields must be assigned before SetDelivery runs, because the Delivery
        /// property reads and writes through _dataPresenter.
        /// </summary>
        public DeliveryPageViewBinder(DeliveryPage currentPage, String deliveryGroupKey, string deliveryClientKey)
        {
            _currentPage = currentPage;

            // The presenter receives this binder as its view, so it can call Refresh and other
            // IDeliveryView members after its actions.
            DeliveryPresenter pres = new DeliveryPresenter(this);

            _presenter = pres;
            _dataPresenter = pres;

            this.SettingsCommand = new Command(this.GoToSettingsPage);


            this.ReloadCommand = new Command(this.ExecuteLoadDelivery);

            // A tap marks a parcel delivered with the fixed pick mode M. ConfirmPack is the route
            // that lets the caller choose the mode.
            this.SetPackStateDeliveredCommand = new Command(
                (par) => this.ExecuteSetDeliveredConCommand(par)
                );
            this.SetPackStateToDeliverCommand = new Command(
                (par) => this.ExecuteSetToDeliverConCommand(par)
                );
            this.SetDelivery(deliveryGroupKey, deliveryClientKey);
        }

        public DeliveryPage CurrentPage
        {
            get
            {
                return _currentPage;
            }
        }
        public ObservableCollection<PackingViewModel> PackingListToShow
        {
            get
            {
                return _PackingListToShow;
            }
            set
            {
                _PackingListToShow = value;
                OnPropertyChanged("PackingListToShow");
            }
        }

        public DeliveryGroupViewModel DeliveryGroup { get; private set; }

        /// <summary>
        /// The storage lives in the presenter, so this binder and the presenter always work on the
        /// same delivery object.
        /// </summary>
        public DeliveryClientViewModel Delivery
        {
            get
            {
                return _dataPresenter.Delivery;
            }
            set
            {
                _dataPresenter.Delivery = value;
                OnPropertyChanged("Delivery");
            }
        }

        /// <summary>
        /// Reads the first parcel of the delivery's own PackingList, not the sorted
        /// PackingListToShow. It requires a loaded Delivery with at least one parcel.
        /// </summary>
        public ImageSource MainPhoto
        {
            get
            {
                return Delivery.PackingList[0].Photo;
            }
        }

        public string DeliveryGroupCode
        {
            get
            {
                return _DeliveryGroupCode;
            }
            set
            {
                _DeliveryGroupCode = value;
                OnPropertyChanged("DeliveryGroupCode");
            }
        }

        public string UserDescription
        {
            get
            {
                return SessionManager.Instance.Username;
            }
        }

        public bool IsGpsDisabled
        {
            get
            {
                return !App.IsGpsEnabled();
            }
        }

        /// <summary>
        /// The asterisk shows that an SMS was already sent; a null Delivery counts as not sent.
        /// RefreshView re-raises this property after each reload.
        /// </summary>
        public string SMSButtonText
        {
            get
            {
                if (Delivery == null || Delivery.SMSSent == false)
                    return "SMS";
                return "SMS *";
            }
        }

        /// <summary>
        /// The asterisk shows that a signature is present; a null Delivery counts as unsigned.
        /// </summary>
        public string SignButtonText
        {
            get
            {
                if (Delivery == null || Delivery.Signature == null)
                    return "FIRMA";
                return "FIRMA *";
            }
        }

        public string PackingConTot
        {
            get
            {
                return _PackingConTot;
            }
            set
            {
                _PackingConTot = value;
                OnPropertyChanged("PackingConTot");
            }
        }

        public bool MovsAreRefreshing
        {
            get
            {
                return _MovsAreRefreshing;
            }
            set
            {
                _MovsAreRefreshing = value;
                OnPropertyChanged("MovsAreRefreshing");
            }
        }

        /// <summary>
        /// This property and IsNoteNotNull read Delivery without a null check, so they assume a
        /// delivery is loaded.
        /// </summary>
        public bool IsAgentNotNull
        {
            get
            {
                return Delivery.FirstAgentInfo != null;
            }
        }

        public bool IsNoteNotNull
        {
            get
            {
                return !String.IsNullOrWhiteSpace(Delivery.Note);
            }
        }

        /// <summary>
        /// The setter also notifies RowOpeVisible, because that value is derived from the
        /// selection.
        /// </summary>
        public PackingViewModel CurrentPack
        {
            get
            {
                return _CurrentPack;
            }
            set
            {
                _CurrentPack = value;
                OnPropertyChanged("CurrentPack");
                OnPropertyChanged("RowOpeVisible");
            }
        }

        /// <summary>
        /// True only when a parcel is selected and that parcel is delivered.
        /// </summary>
        public bool RowOpeVisible
        {
            get
            {
                return CurrentPack != null && CurrentPack.IsDelivered;
            }
        }
        #endregion
        #region IView implementation

        /// <summary>
        /// Resolves which delivery to show. Null arguments fall back to the stored keys, and a
        /// blank group key falls back to the first group in DataManager's list. If no group key
        /// results, the group, the list and the code are cleared and the counter goes back to
        /// "0/0".
        /// </summary>
        public void SetDelivery(String deliveryGroupKey = null, string deliveryClientKey = null)
        {
            try
            {
                if (deliveryGroupKey == null)
                    deliveryGroupKey = DeliveryGroupKey;
                if (deliveryClientKey == null)
                    deliveryClientKey = DeliveryClientKey;

                // Example: with no keys and a non-empty list, DeliveryVectorList[0].Key is used.
                // With an empty list the key stays null and the else branch runs.
                if (String.IsNullOrWhiteSpace(deliveryGroupKey))
                    deliveryGroupKey = !DataManager.Instance.DeliveryListEmpty ? DataManager.Instance.DeliveryVectorList?[0].Key : null;

                if (deliveryGroupKey != null)
                {
                    // The keys are stored before loading, so a later Refresh retries the same
                    // delivery even if this load throws.
                    this.DeliveryGroupKey = deliveryGroupKey;
                    this.DeliveryClientKey = deliveryClientKey;

                    var deliveryGroup = DataManager.Instance.GetDeliveryGroup(deliveryGroupKey, true);

                    // An unknown client key gives a null delivery. Delivery and PackingListToShow
                    // then become null, while the group code is still shown.
                    var delivery = deliveryGroup.Deliveries.FirstOrDefault(d => d.DeliveryClientKey == deliveryClientKey);

                    var packingList = delivery?.PackingList;

                    if (packingList != null)
                    {
                        // OrderBy sorts by the enum's underlying value and keeps the existing
                        // order among parcels that share a state.
                        packingList = new ObservableCollection<PackingViewModel>(
                            packingList.OrderBy(p => p.STATE));
                    }

                    this.DeliveryGroup = deliveryGroup;
                    this.Delivery = delivery;
                    this.PackingListToShow = packingList != null ? new ObservableCollection<PackingViewModel>(packingList) : null;
                    this.DeliveryGroupCode = deliveryGroup.DeliveryCode;

                    // A delivery that is not found, or has no parcels, counts as "0/0".
                    var nDelivered = packingList?.Where(p => p.STATE == EN_PACK_STATE.DELIVERED)?.Count() ?? 0;
                    // Example: 5 parcels, 2 of them delivered, gives "2/5".
                    PackingConTot = nDelivered + "/" + (packingList?.Count ?? 0);
                }
                else
                {
                    this.DeliveryGroup = null;
                    this.PackingListToShow = null;
                    this.DeliveryGroupCode = null;

                    PackingConTot = "0/0";
                }
            }
            catch (Exception ex)
            {
                // The error is logged with both keys. Properties assigned before the exception
                // keep their new values.
                App.TrackError(ex, new Dictionary<string, string>() { { "deliveryGroupKey", deliveryGroupKey }, { "deliveryClientKey", deliveryClientKey } });
            }
        }

        /// <summary>
        /// Entry point for a scanned parcel code; unlike the tap command, it forwards the caller's
        /// pick mode.
        /// </summary>
        public void ConfirmPack(string codCollo, EN_PICK_MODE pMode)
        {
            _presenter.ActionSetDeliveredStateCommand(codCollo, pMode);
        }

        /// <summary>
        /// Called after presenter actions. It reloads with the stored keys, stops the refresh
        /// indicator, then re-raises notifications for the computed properties. Pass reset as true
        /// to clear the selected parcel first.
        /// </summary>
        public void Refresh(bool reset = false)
        {
            if (reset)
                CurrentPack = null;

            SetDelivery(DeliveryGroupKey, DeliveryClientKey);

            MovsAreRefreshing = false;

            RefreshView();
        }

        /// <summary>
        /// These properties compute their values in getters, so the screen updates them only when
        /// they are notified here.
        /// </summary>
        public void RefreshView()
        {
            OnPropertyChanged("PackingListToShow");
            OnPropertyChanged("DeliveryVector");
            OnPropertyChanged("SMSButtonText");
            OnPropertyChanged("SignButtonText");
            OnPropertyChanged("IsGpsDisabled");
        }
        #endregion
        #region ViewActions

        public void GoBack()
        {
            _presenter.ActionGoBack();
        }

        public void GoToSettingsPage()
        {
            _presenter.GoToSettingsPage();
        }

        public void ExecuteLoadDelivery()
        {
            _presenter.ActionGetDelivery();
        }

        /// <summary>
        /// A null argument, an object that isn't a parcel, or a blank parcel code is ignored.
        /// </summary>
        public void ExecuteSetDeliveredConCommand(object par)
        {
            string codCollo = (par as PackingViewModel)?.CodiceCollo;
            if (!String.IsNullOrWhiteSpace(codCollo))
            {
                _presenter.ActionSetDeliveredStateCommand(codCollo, EN_PICK_MODE.M);
            }
        }

        public void ExecuteSetToDeliverConCommand(object par)
        {
            string codCollo = (par as PackingViewModel)?.CodiceCollo;
            if (!String.IsNullOrWhiteSpace(codCollo))
            {
                _presenter.ActionSetToDeliverStateCommand(codCollo);
            }
        }

        public void OpenSignaturePage()
        {
            _presenter.ActionOpenSignaturePage();
        }

        public void OpenNotePage()
        {
            _presenter.ActionOpenNotePage();
        }

        /// <summary>
        /// Does nothing when no delivery or client is loaded.
        /// </summary>
        public void OpenMapPage()
        {
            if (Delivery != null && Delivery.Client != null)
            {
                _presenter.ActionOpenMapPage(Delivery.Client, null);
            }
        }

        public void OpenSMSPage()
        {
            _presenter.ActionOpenSMSPage(DeliveryGroupCode);
        }

        /// <summary>
        /// Sends the parcel to the presenter with the group's delivery code and the client code.
        /// Any exception, including from the cast, goes to App.TrackError.
        /// </summary>
        public async void ExecuteGetPhoto(object pk)
        {
            try
            {
                PackingViewModel pack = (PackingViewModel)pk;
                await _presenter.ActionGetPhoto(pack, DeliveryGroup.DeliveryVector.CodiceConsegna, Delivery.Client.CodiceCliente);
            }
            catch(Exception ex)
            {
                App.TrackError(ex);
            }
        }

        /// <summary>
        /// Reloads after the document photo action completes, so the screen reflects its result.
        /// </summary>
        public async void ExecuteGetDocPhoto()
        {
            try
            {
                await _presenter.ActionGetDeliveryPhoto(DeliveryGroup.DeliveryVector.CodiceConsegna, Delivery);
                Refresh();
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        public void ExecuteGoToDeliveryPage(long idDelivery)
        {
            _presenter.ActionGoToDeliveryPage(idDelivery);
        }

        /// <summary>
        /// Closes the delivery. If any parcel is still to deliver, an anomaly must already be
        /// recorded and the user must confirm in a popup; otherwise a plain confirmation is asked.
        /// Both flags are passed on to the presenter.
        /// </summary>
        public async void ExecuteSetDelivered()
        {
            if (_PackingListToShow == null) return;
            // Example: 3 parcels with 1 delivered give notStarted false and notFinished true. An
            // empty list gives notStarted true and notFinished false, because All is true and Any
            // is false on no elements, so it takes the plain confirmation path.
            var notStarted = _PackingListToShow.All(p => p.STATE == EN_PACK_STATE.TODELIVER);
            var notFinished = _PackingListToShow.Any(p => p.STATE == EN_PACK_STATE.TODELIVER);

            if (notFinished)
            {
                if (!Delivery.WarningSet)
                {
                    await App.PopUpErrMsg("E' necessario inserire un'anomalia nella consegna!");
                    return;
                }

                var nav = Application.Current.MainPage.Navigation;
                // The popup receives notStarted. Its Result task completes with the user's choice,
                // and false aborts the close.
                var popPage = new PopUpDeliveryScanNotEnded(notStarted);
                await nav.PushPopupAsync(popPage, App.ANIMATE_NAV);
                if (!(await popPage.Result))
                    return;
            }
            else if (!await App.PopUpOkCancelMsg("Attenzione. Confermare la consegna?", false))
            {
                return;
            }

            _presenter.ActionSetDelivered(Delivery.DeliveryClientKey, notFinished, notStarted);
        }

        /// <summary>
        /// Cancelling is refused once any parcel has been scanned as delivered; otherwise it needs
        /// an explicit confirmation.
        /// </summary>
        public async void ExecuteSetNotDelivered()
        {
            if (_PackingListToShow == null) return;
            if (_PackingListToShow.Any(p => p.STATE == EN_PACK_STATE.DELIVERED))
            {
                await App.PopUpMsg("Non è possibile annullare la consegna perchè è stato scansionato almeno un collo.");
                return;
            }

            if (!await App.PopUpOkCancelMsg("Attenzione. Annullare la consegna?", true))
            {
                return;
            }

            _presenter.ActionSetNotDelivered(Delivery.DeliveryClientKey);
        }

        /// <summary>
        /// Shows the agent contact popup only when agent info exists. Exceptions are caught here
        /// and not reported.
        /// </summary>
        public async void ExecuteOpenInfo()
        {
            try
            {
                var nav = CurrentPage.Navigation;
                if (Delivery.FirstAgentInfo != null)
                {
                    PopUpInfo popPage = new PopUpInfo("Contatto Agente", Delivery.FirstAgentInfo.Description, Delivery.FirstAgentInfo.Telephone);
                    await nav.PushPopupAsync(popPage, App.ANIMATE_NAV);
                }
            }
            catch(Exception)
            { }
        }

        /// <summary>
        /// Forwards the client key to the presenter's warning action. ExecuteSetDelivered closes an
        /// incomplete delivery only when Delivery.WarningSet is true.
        /// </summary>
        public void ExecuteSetWarning()
        {
            _presenter.ActionSetWarning(Delivery.DeliveryClientKey);
        }

        #endregion
    }
}
