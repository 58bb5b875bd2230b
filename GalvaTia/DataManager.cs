/*
 * Holds the app's delivery data as a lazily created singleton: a list of delivery groups, each
 * with client deliveries and their parcels, plus the currently selected group. The constructor
 * restores the list from Preferences, and SaveBk writes it back as JSON after every change. The
 * selected group's key is stored separately, so the selection survives a restart. Downloaded data
 * is merged into the list, trimmed to recent and pending groups, and counted by RefreshTot. State
 * changes on parcels and deliveries record a position and queue deliveries for sending through
 * StartSending.
 */
using Newtonsoft.Json;
using GalvaTia.Models;
using GalvaTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GalvaTia
{
    public partial class DataManager
    {

        private static DataManager instance;

        /// <summary>
        /// The first access builds the instance, whose constructor loads the saved list and
        /// selection.
        /// </summary>
        public static DataManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Replaces the singleton with a fresh instance that reloads the saved data. References
        /// taken from the old Instance keep pointing at the old object.
        /// </summary>
        public static void NewIstance()
        {
            instance = new DataManager();
        }

        /// <summary>
        /// Admits one Send run at a time, whether the run comes from the timer or from a direct
        /// call.
        /// </summary>
        SemaphoreSlim semaphoreSlimData = new SemaphoreSlim(1, 1);
        SemaphoreSlim semaphoreSlimGps = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Groups whose DownloadDate is more than this many days from today, as measured by
        /// DateDiffFromToday, are dropped on load and on merge.
        /// </summary>
        private readonly static int MAXDAYSTOKEEP = 7;
        private readonly static bool SENDCONFIRM_ON_ROWDELIVERED = false;
        List<string> Log = new List<string>();

        /// <summary>
        /// Restoring from the backup during construction makes the list and the selected group
        /// available as soon as Instance is first read.
        /// </summary>
        public DataManager()
        {
            LoadBkData();
        }

        /// <summary>
        /// Chiamata quando una consegna è stata inviata e la lista delle consegne in coda diventa minore...
        /// </summary>
        public event DlgQueueChanged QueueChanged;
        /// <summary>
        /// Receives the number of deliveries still queued for sending.
        /// </summary>
        public delegate void DlgQueueChanged(int counter);

        #region Handling delivery data

        //elenco consegne per la scadenza corrente
        private void UpdateDeliveryGroupList(DeliveryListResponse deliveryData)
        {
            try
            {
                // A null or empty download leaves the current list untouched.
                if (deliveryData == null || deliveryData.IsEmpty) return;

                // Each server entry becomes a DeliveryGroupViewModel. The first download goes
                // through SetDeliveryGroupList, which also chooses the current group.
                var deliveryGroupList = deliveryData?.Consegne?.Select(d => new DeliveryGroupViewModel(d)).ToList();
                if (DeliveryGroupList == null || DeliveryGroupList.Count == 0)
                {
                    SetDeliveryGroupList(deliveryGroupList);
                }
                else
                {
                    foreach (var dg in deliveryGroupList)
                    {
                        // The merge keeps existing groups as they are and appends only groups with
                        // a new DeliveryGroupKey, so local progress on a known group is not
                        // overwritten. Example: local keys A and B plus downloaded A and C give A,
                        // B and C, with the local A.
                        if (DeliveryGroupList.IndexOf(d => d.DeliveryGroupKey == dg.DeliveryGroupKey) < 0)
                            DeliveryGroupList.Add(dg);
                    }

                    // After the merge, groups older than MAXDAYSTOKEEP and groups that are no
                    // longer Pending are removed, and a current group among them is deselected.
                    DeliveryGroupList = DeliveryGroupList.Where(g => g.DownloadDate.DateDiffFromToday() <= MAXDAYSTOKEEP).ToList();
                    DeliveryGroupList = DeliveryGroupList.Where(g => g.Pending).ToList();
                    if (CurrentDeliveryGroup != null && !DeliveryGroupList.Contains(CurrentDeliveryGroup))
                        CurrentDeliveryGroup = null;
                    // Unlike the first-download path, a merge never selects a group on its own; it
                    // can only clear the selection.
                    SaveBk();
                    RefreshTot();
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        private void SetDeliveryGroupList(List<DeliveryGroupViewModel> deliveryGroupList)
        {
            if (deliveryGroupList != null)
            {
                // Only the age filter applies on this path; Pending is not checked. One remaining
                // group becomes current, while zero or several clear the selection, which
                // LoadBkData may then restore from the saved key.
                deliveryGroupList = deliveryGroupList.Where(g => g.DownloadDate.DateDiffFromToday() <= MAXDAYSTOKEEP).ToList();
                DeliveryGroupList = deliveryGroupList;
            }
            else
            {
                DeliveryGroupList = null;
            }
            if (DeliveryGroupList != null && DeliveryGroupList.Count == 1) CurrentDeliveryGroup = DeliveryGroupList[0];
            else CurrentDeliveryGroup = null;

            SaveBk();
            RefreshTot();
        }

        #endregion

        #region public proprerities

        //ordine di consegna
        public List<DeliveryGroupViewModel> DeliveryGroupList { get; private set; }

        //elenco consegne per un certo viaggio. ad uso degli article..
        public List<DeliveryVectorViewModel> DeliveryVectorList
        {
            get
            {
                // Null until a list exists; otherwise one vector per group, in list order.
                return DeliveryGroupList?.Select(d => d.DeliveryVector).ToList();
            }
        }

        DeliveryGroupViewModel _CurrentDeliveryGroup = null;
        public DeliveryGroupViewModel CurrentDeliveryGroup
        {
            get
            {
                return _CurrentDeliveryGroup;
            }
            // Mirrors the selection into Preferences: the key is stored when a group is set and
            // removed on null, and LoadBkData reads it back after a restart.
            private set
            {
                _CurrentDeliveryGroup = value;
                if (value != null)
                    Preferences.Set("CurrentDeliveryGroupKey", CurrentDeliveryGroup.DeliveryGroupKey);
                else
                    Preferences.Remove("CurrentDeliveryGroupKey");
            }
        }

        /// <summary>
        /// Ready means a list exists, even an empty one, while DeliveryListEmpty is true both for
        /// an empty list and for no list.
        /// </summary>
        public bool DeliveryListReady
        {
            get
            {
                return DeliveryGroupList != null;
            }
        }

        public bool DeliveryListEmpty
        {
            get
            {
                return DeliveryGroupList == null || DeliveryGroupList.Count == 0;
            }
        }

        public int TotDelivered { get; private set; }
        public int TotNotDelivered { get; private set; }
        public int Tot { get; private set; }
        public int TotToDeliver
        {
            get
            {
                // Counts are per parcel and change only when RefreshTot runs. Example: 10 parcels
                // with 6 delivered and 1 not delivered leave 3 to deliver.
                return Tot - TotDelivered - TotNotDelivered;
            }
        }

        public string CurrentDeliveryGroupKey
        {
            get
            {
                return CurrentDeliveryGroup?.DeliveryGroupKey;
            }
        }
        public string CurrentDeliveryCode
        {
            get
            {
                return CurrentDeliveryGroup?.DeliveryCode;
            }
        }

        public string CurrentVectorCode
        {
            get
            {
                return CurrentDeliveryGroup?.DeliveryVector?.CodiceVettore;
            }
        }

        public int TotDeliveryToSend
        {
            get
            {
                // Counts deliveries, not parcels, whose COMSTATE is TOSEND across all groups, and
                // gives 0 when no list exists. It is recomputed on each read.
                int result = 0;
                if (DeliveryGroupList != null)
                {
                    foreach (var gr in DeliveryGroupList)
                    {
                        result += gr.Deliveries?.Where(d => d.COMSTATE == EN_COM_STATE.TOSEND).Count() ?? 0;
                    }
                }
                return result;
            }
        }

        #endregion

        #region Query del dati

        /// <summary>
        /// Selects a group only if its key exists. An empty or unknown key leaves the current
        /// selection unchanged and returns false.
        /// </summary>
        public bool SetCurrentDeliveryGroup(string deliveryGroupKey)
        {
            if (!string.IsNullOrEmpty(deliveryGroupKey))
            {
                var dg = DeliveryGroupList?.FirstOrDefault(d => d.DeliveryGroupKey == deliveryGroupKey);
                if (dg != null)
                {
                    CurrentDeliveryGroup = dg;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An empty key with setAsCurrent clears the selection. An unknown key returns null and
        /// keeps the previous selection.
        /// </summary>
        public DeliveryGroupViewModel GetDeliveryGroup(string deliveryGroupKey, bool setAsCurrent = true)
        {
            if (!string.IsNullOrEmpty(deliveryGroupKey))
            {
                var dg = DeliveryGroupList?.FirstOrDefault(d => d.DeliveryGroupKey == deliveryGroupKey);
                if (dg != null && setAsCurrent)
                    CurrentDeliveryGroup = dg;
                return dg;
            }
            else
            {
                if (setAsCurrent)
                    CurrentDeliveryGroup = null;

                return null;
            }
        }
        public void ClearSelection()
        {
            CurrentDeliveryGroup = null;
        }
        public string GetDeliveryKey(string codCollo)
        {
            if (!string.IsNullOrEmpty(codCollo))
            {
                if (CurrentDeliveryGroup != null)
                {
                    // Searches only the current group, so with no group selected the result is
                    // null.
                    var deliv = CurrentDeliveryGroup.Deliveries.Where(d => d.PackingList.Select(p => p.CodiceCollo).Contains(codCollo)).FirstOrDefault();
                    if (deliv != null)
                        return deliv.DeliveryClientKey;
                }
            }
            return null;
        }

        //recupero di Gruppo e Consegna
        public string[] GetGroupAndDelivery(string codCollo)
        {
            try
            {
                // Unlike GetPacking, this searches every group. The first match wins, and the
                // array holds the group key followed by the delivery key. An exception during the
                // walk is reported and gives null.
                foreach (var grp in DeliveryGroupList)
                {
                    foreach (var dlv in grp.Deliveries)
                    {
                        foreach (var pkp in dlv.PackingList)
                        {
                            if (pkp.CodiceCollo == codCollo) return new string[] { grp.DeliveryGroupKey, dlv.DeliveryClientKey };
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Recomputes the three totals at parcel level. A NOTDELIVERED delivery counts all its
        /// parcels as not delivered. A DELIVERED delivery counts parcels left in TODELIVER state as not
        /// delivered. A TODELIVER delivery counts only the parcels already marked delivered.
        /// </summary>
        public void RefreshTot()
        {
            int total = 0;
            int delivered = 0;
            int notDelivered = 0;

            if (DeliveryGroupList != null && DeliveryGroupList.Count > 0)
            {
                foreach (var delg in DeliveryGroupList)
                {
                    foreach (var deliv in delg.Deliveries)
                    {
                        // A delivery in any state not handled below adds to the total only, so its
                        // parcels fall into TotToDeliver.
                        total += deliv.PackingList.Count;
                        switch (deliv.STATE)
                        {
                            case EN_DELIVER_STATE.NOTDELIVERED:
                                notDelivered += deliv.PackingList.Count;
                                break;
                            case EN_DELIVER_STATE.TODELIVER:
                                foreach (var pkp in deliv.PackingList)
                                {
                                    switch (pkp.STATE)
                                    {
                                        case EN_PACK_STATE.DELIVERED:
                                            delivered++;
                                            break;
                                    }
                                }
                                break;
                            // Example: a DELIVERED delivery with 3 parcels, 2 DELIVERED and 1
                            // TODELIVER, adds 3 to the total, 2 to delivered and 1 to not
                            // delivered.
                            case EN_DELIVER_STATE.DELIVERED:
                                foreach (var pkp in deliv.PackingList)
                                {
                                    switch (pkp.STATE)
                                    {
                                        case EN_PACK_STATE.TODELIVER:
                                            notDelivered++;
                                            break;
                                        case EN_PACK_STATE.DELIVERED:
                                            delivered++;
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            // Assigned at the end, so a null or empty list resets all three counts to 0.
            Tot = total;
            TotDelivered = delivered;
            TotNotDelivered = notDelivered;
        }

        //cancella i dati
        public void DeleteData()
        {
            try
            {
                // The list and selection are cleared before DeleteAllMedia, so its parcel loop
                // finds nothing and only the media folder is recreated. The null list is then
                // saved.
                DeliveryGroupList = null;
                CurrentDeliveryGroup = null;
                DeleteAllMedia();
                SaveBk();
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        //resetta tutti i collo e gli eventuali file multimediali
        public void ResetData()
        {
            try
            {
                if (DeliveryGroupList != null)
                {
                    foreach (var d in DeliveryGroupList)
                    {
                        if (d.Deliveries != null)
                        {
                            foreach (var deliv in d.Deliveries)
                            {
                                // Each delivery resets itself, and DeleteAllMedia then clears
                                // photo links and media state and recreates the media folder.
                                deliv.Reset();
                            }
                        }
                    }
                }
                DeleteAllMedia();
                SaveBk();
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }
        #endregion

        #region Delivery Update Methods
        /// <summary>
        /// The lookup is limited to the current group, so nothing is found while no group is
        /// selected.
        /// </summary>
        public PackingViewModel GetPacking(string codCollo)
        {
            if (!string.IsNullOrEmpty(codCollo))
            {
                if (CurrentDeliveryGroup != null)
                {
                    foreach (var deliv in CurrentDeliveryGroup.Deliveries)
                    {
                        foreach (var pkp in deliv.PackingList)
                        {
                            if (pkp.CodiceCollo == codCollo) return pkp;
                        }
                    }
                }
            }
            return null;
        }

        public DeliveryClientViewModel GetDelivery(string deliveryClientKey)
        {
            if (!string.IsNullOrEmpty(deliveryClientKey))
            {
                // Same scope as GetPacking: only deliveries of the current group are searched.
                return CurrentDeliveryGroup?.Deliveries?.Where(d => d.DeliveryClientKey == deliveryClientKey).FirstOrDefault();
            }
            return null;
        }

        //passa a stato Delivered il Pack tramite codice collo
        public void SetPackState(string codCollo, EN_PACK_STATE State = EN_PACK_STATE.DELIVERED, EN_PICK_MODE pMode = EN_PICK_MODE.X)
        {
            try
            {
                var p = GetPacking(codCollo);

                if (p != null)
                {
                    p.STATE = State;
                    // TODELIVER undoes the delivery through the parcel's Reset, and DELIVERED
                    // records the pick mode and a position. Any other state only sets STATE.
                    switch (State)
                    {
                        case EN_PACK_STATE.TODELIVER:
                            p.Reset();
                            break;
                        case EN_PACK_STATE.DELIVERED:
                            p.PickMode = pMode;
                            // The cached or platform location is used when there is one. Otherwise
                            // the parcel is saved without coordinates first, and SaveGpsInfo adds
                            // them and saves again later.
                            var loc = GetLocation();
                            if (loc != null)
                            {
                                p.Latitude = loc.Latitude;
                                p.Longitude = loc.Longitude;
                            }
                            else
                            {
                                // Not awaited; the coordinates are written onto the parcel
                                // whenever the lookup finishes.
                                SaveGpsInfo(p).ConfigureAwait(false);
                            }
                            break;
                    }
                    SaveBk();
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex, "codCollo", codCollo);
            }
        }

        async Task SaveGpsInfo(PackingViewModel p)
        {
            try
            {
                Location loc = null;
                // A medium-accuracy fix with a 4-second timeout is tried first, then the last
                // known position. With neither, the parcel keeps its previous coordinates, but the
                // list is still saved.
                loc = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(4)));
                if (loc == null)
                    loc = await Geolocation.GetLastKnownLocationAsync();

                if (loc != null)
                {
                    p.Latitude = loc.Latitude;
                    p.Longitude = loc.Longitude;
                }
                SaveBk();
            }
            catch (Exception ex)
            {
                App.TrackError(ex, "SaveGpsInfo");
            }
        }

        private Location CurrentLocation;
        private DateTime LocationUpdate;

        /// <summary>
        /// Static flag that drops overlapping calls: a call made while another is still awaiting a
        /// position returns at once.
        /// </summary>
        static bool updatingGps = false;
        public async void UpdateCurrentGpsInfo(int secPast = 0)
        {
            if (updatingGps)
            {
                return;
            }

            try
            {
                updatingGps = true;

                // With secPast above zero, the refresh is skipped while the last fresh fix is
                // younger than that many seconds. Example: secPast 60 and a fix taken 20 seconds
                // ago return without a query.
                if (secPast > 0)
                {
                    if ((DateTime.Now - LocationUpdate).TotalSeconds < secPast) return;
                }

                if (App.IsGpsEnabled())
                {
                    // The stored accuracy choice is parsed with ALTA as the fallback, and any
                    // value the switch does not list also maps to High.
                    var selectedAccuracy = StringExtensions.ToEnum<EN_GPS_ACCURACY>(Preferences.Get("SelectedGpsAccuracy", EN_GPS_ACCURACY.ALTA.ToString()), EN_GPS_ACCURACY.ALTA);

                    var prec = selectedAccuracy switch
                    {
                        EN_GPS_ACCURACY.MEDIA => GeolocationAccuracy.Medium,
                        EN_GPS_ACCURACY.ALTA => GeolocationAccuracy.High,
                        EN_GPS_ACCURACY.MIGLIORE => GeolocationAccuracy.Best,
                        _ => GeolocationAccuracy.High,
                    };

                    CurrentLocation = await Geolocation.GetLocationAsync(new GeolocationRequest(prec, TimeSpan.FromSeconds(7)));
                    // Without a fresh fix, the platform location service is used if its latitude
                    // is above zero; otherwise the last known position is taken. Only a fresh fix
                    // updates LocationUpdate, so a fallback does not delay the next refresh.
                    if (CurrentLocation == null)
                    {
                        var locs = DependencyService.Get<ILocService>().GetLocation();
                        if (locs != null && locs.Latitude > 0)
                        {
                            CurrentLocation = locs;
                            return;
                        }
                        CurrentLocation = await Geolocation.GetLastKnownLocationAsync();
                    }
                    else
                    {
                        LocationUpdate = System.DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }

            finally
            {
                updatingGps = false;
            }
        }

        /// <summary>
        /// Prefers the platform service's location when its latitude is above zero and its
        /// timestamp is newer than the cached one, and stores it in the cache. Otherwise it returns
        /// the cache, which may be null.
        /// </summary>
        Location GetLocation()
        {
            var locs = DependencyService.Get<ILocService>().GetLocation();
            if (locs != null && locs.Latitude > 0)
            {
                if (CurrentLocation == null || (locs.Timestamp - CurrentLocation.Timestamp).TotalSeconds > 0)
                {
                    CurrentLocation = locs;
                }
            }
            return CurrentLocation;
        }

        //metodo di stream che applica lo stato di spedizione
        public void SetDeliveryState(string deliveryClientKey, EN_DELIVER_STATE State)
        {
            if (string.IsNullOrWhiteSpace(deliveryClientKey)) return;

            var delivery = GetDelivery(deliveryClientKey);
            if (delivery != null)
            {
                delivery.STATE = State;
                SaveBk();
                // Any state other than TODELIVER queues the delivery by setting COMSTATE to TOSEND
                // and starts sending without awaiting. TODELIVER only stores the state.
                if (delivery.STATE != EN_DELIVER_STATE.TODELIVER)
                {
                    delivery.COMSTATE = EN_COM_STATE.TOSEND;
                    SaveBk();
                    StartSending().ConfigureAwait(false);
                }
            }
        }


        //passa a stato Sendind il Pack tramite codice collo
        public void SetComState(PackingModel pm, EN_COM_STATE State, bool saveBk = true)
        {
            // The parcel is looked up by code in the current group; the PackingModel passed in is
            // not modified.
            string codCollo = pm?.CodiceCollo;
            var p = GetPacking(codCollo);
            if (p != null)
            {
                p.ComState = State;
                SaveBk();
            }
        }

        //sms
        public void SetSMS(string deliveryKey, string telephone, string dateTime)
        {
            try
            {
                // An unknown key makes GetDelivery return null, so the next assignment throws and
                // is reported through App.TrackError.
                DeliveryClientViewModel del = GetDelivery(deliveryKey);
                del.SMSNumber = telephone;
                del.SMSDateTime = dateTime;
                SaveBk();
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }
        public void SetSignature(string deliveryKey, SignatureModel sign)
        {
            try
            {
                var delivery = GetDelivery(deliveryKey);
                delivery.Signature = sign;
                SaveBk();
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        #endregion

        #region Data Managers
        //carica i dati dal backup locale
        private Outcome<bool, DeliveryException> LoadBkData()
        {
            // Three distinct failure outcomes separate a missing key, a blank value and JSON that
            // deserialises to null.
            if (Preferences.ContainsKey("DeliveryGroupList"))
            {
                var DeliveryGroupsStr = Preferences.Get("DeliveryGroupList", null);
                if (!string.IsNullOrWhiteSpace(DeliveryGroupsStr))
                {
                    var savedGroupList = JsonConvert.DeserializeObject<List<DeliveryGroupViewModel>>(DeliveryGroupsStr);
                    if (savedGroupList != null)
                    {
                        var lastGrpKey = Preferences.Get("CurrentDeliveryGroupKey", null);

                        // Groups saved without a DownloadDate get today's date, so the
                        // MAXDAYSTOKEEP filter in SetDeliveryGroupList keeps them.
                        savedGroupList = savedGroupList.Select(g =>
                        {
                            if (!g.DownloadDate.HasValue)
                                g.DownloadDate = DateTimeExtensions.Today;

                            return g;
                        }).ToList();

                        SetDeliveryGroupList(savedGroupList);
                        // The saved selection is applied after SetDeliveryGroupList and overrides
                        // its single-group choice, but only if that key survived the age filter.
                        if (!string.IsNullOrWhiteSpace(lastGrpKey) && this.DeliveryGroupList != null && this.DeliveryGroupList.Any(g => g.DeliveryGroupKey == lastGrpKey))
                            CurrentDeliveryGroup = this.DeliveryGroupList.FirstOrDefault(g => g.DeliveryGroupKey == lastGrpKey);
                        return new Outcome<bool, DeliveryException>(true);
                    }
                    return new Outcome<bool, DeliveryException>(new DeliveryException(DeliveryException.Types.invalidData, "Dati errati"));
                }
                return new Outcome<bool, DeliveryException>(new DeliveryException(DeliveryException.Types.invalidData, "Lista vuota"));
            }
            return new Outcome<bool, DeliveryException>(new DeliveryException(DeliveryException.Types.noData, "Nessuna lista salvata"));
        }

        public void SaveBk()
        {
            try
            {
                // The whole list is serialised on every call, and a null list stores null.
                string bk = DeliveryGroupList != null ? JsonConvert.SerializeObject(DeliveryGroupList) : null;
                Preferences.Set("DeliveryGroupList", bk);
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }
        #endregion

        #region Data send and receive

        /// <summary>
        /// Exceptions from StartSending are reported here and not passed on to the caller.
        /// </summary>
        public async Task SendData()
        {
            
            try
            {
                await StartSending();
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        //scarica i dati da server
        public async Task<Outcome<bool, DeliveryException>> LoadRemoteData()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                return new Outcome<bool, DeliveryException>(new DeliveryException(DeliveryException.Types.nointernet));

            // Downloading is refused while deliveries are still queued, so new data is merged only
            // after the send queue is empty.
            if (TotDeliveryToSend > 0)
                return new Outcome<bool, DeliveryException>(new DeliveryException(DeliveryException.Types.notEmptySendingQueue, "Coda di invio piena. Prima di scaricare i nuovi dati inviare da Settings"));

            try
            {
                var checkToken = await RemoteDataManager.Instance.LoginDataService.CheckToken();
                if (checkToken.Event != OutcomeEvents.success)
                    return new Outcome<bool, DeliveryException>(new DeliveryException(DeliveryException.Types.invalidToken, "Token scaduto o errore di connessione"));

                // A success event whose element reports Success is merged. A null element, Success
                // false or an error event becomes a failure carrying the server or exception
                // message, and any other event gives a generic failure.
                var getDelivery = await RemoteDataManager.Instance.DocDataService.GetDeliveryList();
                if (getDelivery.Event == OutcomeEvents.success)
                {
                    if (getDelivery.Element == null)
                        return new Outcome<bool, DeliveryException>(new DeliveryException(DeliveryException.Types.generic, "Dati errati!"));

                    if (getDelivery.Element.Success)
                    {
                        UpdateDeliveryGroupList(getDelivery.Element);
                        return new Outcome<bool, DeliveryException>(true);
                    }
                    else
                        return new Outcome<bool, DeliveryException>(new DeliveryException(DeliveryException.Types.generic, getDelivery.Element.Errmsg));
                }
                else if (getDelivery.Event == OutcomeEvents.error)
                {
                    App.TrackError(getDelivery.Error);
                    return new Outcome<bool, DeliveryException>(new DeliveryException(DeliveryException.Types.generic, getDelivery.Error.Message));
                }

                return new Outcome<bool, DeliveryException>(new DeliveryException(DeliveryException.Types.generic));
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
                return new Outcome<bool, DeliveryException>(new DeliveryException(DeliveryException.Types.generic, ex.Message));
            }
        }

        #endregion
    }
}
