/*
 * Models one customer stop within a delivery. DeliveryClientViewModel wraps a ClientModel and its
 * PackingViewModel items, derives notes, colour, counts and flags from them, and raises change
 * notices for dependent properties whenever STATE, COMSTATE, the anomaly code or any package
 * changes. Package changes reach it through PropertyChanged handlers, which the PackingList setter
 * removes from the old list and adds to the new one. DeliveryGroupViewModel pairs the carrier and
 * delivery codes with the stops built from a DeliveryModel and reports whether every stop is
 * finished or any is still pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using GalvaTia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GalvaTia.ViewModels
{
    public class DeliveryClientViewModel : BaseViewModel
    {
        /// <summary>
        /// Each item in this list carries a handler from this view model, so replace the list only
        /// through PackingList to keep the handlers balanced.
        /// </summary>
        private ObservableCollection<PackingViewModel> _PackingList = null;
        private EN_DELIVER_STATE _STATE = EN_DELIVER_STATE.TODELIVER;
        private EN_COM_STATE _COMSTATE = EN_COM_STATE.NULL;
        private string _CodiceAnomalia = null;
        private string _TestoAnomalia = null;

        /// <summary>
        /// Null when Client is null; otherwise the client's six-field key.
        /// </summary>
        public string DeliveryClientKey => Client?.Key;

        public ClientModel Client { get; set; }

        public ObservableCollection<PackingViewModel> PackingList
        {
            get
            {
                return _PackingList;
            }
            set
            {
                try
                {
                    // dismiss reads _PackingList before it is replaced. Calling it after the
                    // assignment would leave handlers on the old items, which would keep raising
                    // changes on this stop.
                    dismiss();
                    _PackingList = value;
                    OnPropertyChanged(nameof(PackingList));
                    // Only items present at assignment get a handler; items added to the
                    // collection afterwards are not hooked.
                    propagate();
                }
                catch (Exception ex)
                {
                    App.TrackError(ex);
                }
            }
        }
        [JsonIgnore]
        public IEnumerable<string> RifDocumenti => PackingList?.Select(p => p.RifDocumento).Distinct();

        [JsonIgnore]
        public bool IsStarted => PackingList?.Any(p => p.STATE != EN_PACK_STATE.TODELIVER) == true;
        [JsonIgnore]
        public bool HasNotes => PackingList?.Any(p => p.HasNotes) == true;

        [JsonIgnore]
        public bool IsAllReturn => PackingList?.All(p => p.IsReturn) == true;
        [JsonIgnore]
        public bool ContainsReturn => PackingList?.Any(p => p.IsReturn) == true;

        [JsonIgnore]
        public bool IsAllRetWork => PackingList?.All(p => p.IsRetWork) == true;
        [JsonIgnore]
        public bool ContainsRetWork => PackingList?.Any(p => p.IsRetWork) == true;

        private void propagate()
        {
            if (PackingList != null)
            {
                foreach (var item in PackingList)
                {
                    item.PropertyChanged += P_PropertyChanged;
                }
            }
        }
        private void dismiss()
        {
            if (_PackingList != null)
            {
                foreach (var item in _PackingList)
                {
                    item.PropertyChanged -= P_PropertyChanged;
                }
            }
        }

        private void P_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsStarted));
            OnPropertyChanged(nameof(IsChanged));
            OnPropertyChanged(nameof(ColorByState));
        }

        [JsonIgnore]
        public string OutDeliveryTime
        {
            get
            {
                // A lifted comparison with a null list is false, so both a missing list and an
                // empty one fall through to 00:00.
                if (PackingList?.Count > 0)
                {
                    return PackingList?[0].OutOrarioDiConsegna;
                }
                return "00:00";
            }
        }
        [JsonIgnore]
        public AgentModel FirstAgentInfo
        {
            get
            {
                return PackingList?.FirstOrDefault(p => p.Agente != null)?.Agente;
            }
        }


        [JsonIgnore]
        public string Note
        {
            get
            {
                // Walks the packages that have notes and takes each one's notes in Order, keeping
                // only the first of any texts that differ by case alone. For example, "Ring bell"
                // and "ring bell" from two packages give one line. The result is joined with CRLF
                // and is empty when there are no notes.
                List<string> notes = new List<string>();

                if (PackingList?.Count > 0)
                {
                    var lstPackWithNote = PackingList.Where(p => p.HasNotes);
                    if (lstPackWithNote != null)
                    {
                        foreach (var packItem in lstPackWithNote)
                        {
                            if (packItem.HasNotes)
                            {
                                packItem.Note.OrderBy(pp => pp.Order).ForEach(pp =>
                                {
                                    if (!notes.Contains(pp.Text, StringComparer.OrdinalIgnoreCase))
                                    {
                                        notes.Add(pp.Text);
                                    }
                                });
                            }
                        }
                    }

                }
                return string.Join("\r\n", notes);
            }
        }

        public string SMSNumber { get; set; }

        public string SMSDateTime { get; set; }

        public SignatureModel Signature { get; set; }

        public EN_DELIVER_STATE STATE
        {
            get
            {
                return _STATE;
            }
            set
            {
                // STATE feeds every flag notified here, so any new property that reads STATE needs
                // its name added to this list.
                _STATE = value;
                OnPropertyChanged(nameof(STATE));
                OnPropertyChanged(nameof(IsDelivered));
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(IsCompleted));
                OnPropertyChanged(nameof(IsDeliveredPartial));
                OnPropertyChanged(nameof(IsDeliveredTotal));
                OnPropertyChanged(nameof(IsNotDelivered));
                OnPropertyChanged(nameof(IsChanged));
                OnPropertyChanged(nameof(ColorByState));
            }
        }
        public EN_COM_STATE COMSTATE
        {
            get
            {
                return _COMSTATE;
            }
            set
            {
                // IsSent and IsToSend both read COMSTATE, which is why they are notified here.
                _COMSTATE = value;
                OnPropertyChanged(nameof(COMSTATE));
                OnPropertyChanged(nameof(IsSent));
                OnPropertyChanged(nameof(IsToSend));
            }
        }


        public bool IsCompleted => IsDelivered || IsNotDelivered;
        public bool IsDelivered => STATE == EN_DELIVER_STATE.DELIVERED;
        public bool IsNotDelivered => STATE == EN_DELIVER_STATE.NOTDELIVERED;
        /// <summary>
        /// These two dereference PackingList without a null check once the stop is DELIVERED, so a
        /// delivered stop must have a list. Partial means at least one package is still TODELIVER.
        /// </summary>
        public bool IsDeliveredPartial => IsDelivered && PackingList.Any(p => p.IsToDeliver);
        public bool IsDeliveredTotal => IsDelivered && PackingList.All(p => p.IsDelivered);
        public bool IsEnabled => STATE == EN_DELIVER_STATE.TODELIVER;

        /// <summary>
        /// True once the stop itself leaves TODELIVER or any of its packages does.
        /// </summary>
        public bool IsChanged => STATE != EN_DELIVER_STATE.TODELIVER || IsStarted;


        public bool IsSent => COMSTATE == EN_COM_STATE.SENT;
        public bool IsToSend => COMSTATE == EN_COM_STATE.TOSEND;

        public bool SMSSent => !string.IsNullOrWhiteSpace(SMSNumber);

        /// <summary>
        /// Delivered and not-delivered stops take fixed colours. Otherwise a started stop comes
        /// before all-return, which comes before all-rework. For example, a stop that is still to
        /// deliver, has nothing started and holds only type R packages gets #C5C5C5.
        /// </summary>
        public string ColorByState
        {
            get
            {
                switch (STATE)
                {


                    case EN_DELIVER_STATE.DELIVERED:
                        return ColorUtility.DeliveredColorHex;

                    case EN_DELIVER_STATE.NOTDELIVERED:
                        return ColorUtility.NotDeliveredDarkColorHex;
                    default:
                        if (IsStarted)
                        {
                            return ColorUtility.DoingColorHex;
                        }
                        if (IsAllReturn)
                        {
                            return "#C5C5C5";
                        }
                        if (IsAllRetWork)
                        {
                            return "#C3B5CC";
                        }
                        return ColorUtility.PrimaryBackgroundColorHexString;
                }
            }
        }
        public int TotPackToSend
        {
            get
            {
                if (PackingList == null)
                {
                    return 0;
                }
                // Counts delivered packages whose ComState is anything other than SENT, so both
                // NULL and TOSEND are counted.
                var p2S = PackingList.Where(p => p.STATE == EN_PACK_STATE.DELIVERED && p.ComState != EN_COM_STATE.SENT);
                if (p2S == null)
                {
                    return 0;
                }
                return p2S.Count();
            }
        }
        public int TotMediaToSend
        {
            get
            {
                if (PackingList == null)
                {
                    return 0;
                }
                // Counts delivered packages that still have a photo to upload, as HasMediaToSend
                // decides.
                var p2S = PackingList.Where(p => p.STATE == EN_PACK_STATE.DELIVERED && p.HasMediaToSend);
                if (p2S == null)
                {
                    return 0;
                }
                return p2S.Count();
            }
        }

        public ImageSource MainPhoto
        {
            get
            {
                // Null for a missing list, an empty list, or a first package with no photo path.
                if (PackingList?.Count > 0)
                {
                    return PackingList[0].Photo;
                }
                return null;
            }
        }

        public string CodiceAnomalia
        {
            get
            {
                return _CodiceAnomalia;
            }
            set
            {
                _CodiceAnomalia = value;
                OnPropertyChanged(nameof(CodiceAnomalia));
                // WarningSet depends on the code alone, so the TestoAnomalia setter does not
                // notify it.
                OnPropertyChanged(nameof(WarningSet));

            }
        }

        public string TestoAnomalia
        {
            get
            {
                return _TestoAnomalia;
            }
            set
            {
                _TestoAnomalia = value;
                OnPropertyChanged(nameof(TestoAnomalia));
            }
        }


        [JsonIgnore]
        public bool WarningSet => !string.IsNullOrWhiteSpace(CodiceAnomalia);

        /// <summary>
        /// The Signature, SMSDateTime and SMSNumber setters raise no change notices, so bound views
        /// are not told that these or SMSSent were cleared. Each package's own Reset raises
        /// changes, and the hooked handler forwards them to this stop.
        /// </summary>
        public void Reset()
        {
            try
            {
                STATE = EN_DELIVER_STATE.TODELIVER;
                COMSTATE = EN_COM_STATE.NULL;
                Signature = null;
                SMSDateTime = null;
                SMSNumber = null;
                CodiceAnomalia = null;
                TestoAnomalia = null;
                if (PackingList != null)
                {
                    foreach (var p in PackingList)
                    {
                        p.Reset();
                    }
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

    }

    public class DeliveryGroupViewModel
    {
        public int? DownloadDate { get; set; }

        public DeliveryVectorViewModel DeliveryVector { get; set; }

        public List<DeliveryClientViewModel> Deliveries { get; set; }

        public string DeliveryCode => DeliveryVector?.CodiceConsegna;

        public string DeliveryGroupKey => DeliveryVector?.Key;

        /// <summary>
        /// All on an empty list is true. Deliveries stays null when the constructor received a null
        /// model, and reading these two properties then throws.
        /// </summary>
        public bool AllDone => Deliveries.All(d => d.COMSTATE == EN_COM_STATE.SENT || d.STATE == EN_DELIVER_STATE.NOTDELIVERED);

        /// <summary>
        /// A stop is pending while it still waits to be sent or is still to deliver.
        /// </summary>
        public bool Pending => Deliveries.Any(d => d.COMSTATE == EN_COM_STATE.TOSEND || d.STATE == EN_DELIVER_STATE.TODELIVER);

        public DeliveryGroupViewModel(DeliveryModel delivery)
        {
            // A null delivery leaves every property at its default, including a null Deliveries.
            if (delivery == null)
            {
                return;
            }
            DeliveryVector = new DeliveryVectorViewModel()
            {
                CodiceConsegna = delivery.CodiceConsegna,
                CodiceFiliale = delivery.CodiceFiliale,
                CodiceVettore = delivery.CodiceVettore,
                DescrVettore = delivery.DescrVettore
            };
            Deliveries = delivery.GetClientDeliveryList();
            // Stamped when the object is built, not taken from the server response.
            DownloadDate = DateTimeExtensions.Today;
        }
    }

    public class DeliveryVectorViewModel
    {
        public string CodiceConsegna { get; set; }
        public string CodiceFiliale { get; set; }
        public string CodiceVettore { get; set; }
        public string DescrVettore { get; set; }
        [JsonIgnore]
        public string Key => CodiceVettore + " " + CodiceConsegna;
    }


}
