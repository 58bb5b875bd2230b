/*
 * Tracks one package within a customer stop: its code, document type, scheduled time, notes,
 * agent, position, photo, and its delivery and send states. Setting STATE to DELIVERED stamps the
 * delivery time. Each setter raises change notices for the display strings that read its value,
 * and the owning stop listens for them. Reset returns the package to the to-deliver state and
 * clears its position, photo, schedule and send states.
 */
using Newtonsoft.Json;
using GalvaTia.Models;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalvaTia.ViewModels
{
    public class PackingViewModel : BaseViewModel
    {
        private EN_PACK_STATE _STATE = EN_PACK_STATE.TODELIVER;
        private EN_COM_STATE _ComState = EN_COM_STATE.NULL;
        private double _Latitude = 0;
        private double _Longitude = 0;
        private string _TimeDelivered = null;
        private string _PhotoPath = null;

        public int NumeroRiga { get; set; }
        public string CodiceCollo { get; set; }

        /// <summary>
        /// Codes longer than six characters split into the first six and the rest: "ABC1234567"
        /// gives a head of "ABC123" and a tail of "4567". A code of six characters or fewer has an
        /// empty head and goes whole into the tail.
        /// </summary>
        public string CodiceColloHead
        {
            get
            {
                if (string.IsNullOrWhiteSpace(CodiceCollo) || CodiceCollo.Length <= 6)
                {
                    return "";
                }
                return CodiceCollo.Substring(0, 6);
            }
        }
        public string CodiceColloTail
        {
            get
            {
                if (string.IsNullOrWhiteSpace(CodiceCollo) || CodiceCollo.Length <= 6)
                {
                    return CodiceCollo;
                }
                return CodiceCollo.Substring(6);
            }
        }

        public string RifDocumento { get; set; }
        public EN_DOC_TYPE TipoDocumento { get; set; }
        public string OrarioConsegna { get; set; }

        public AgentModel Agente { get; set; }

        [JsonIgnore]
        public bool HasNotes => Note != null && Note.Count > 0;
        public List<NoteModel> Note { get; set; }

        public EN_PACK_STATE STATE
        {
            get
            {
                return _STATE;
            }
            set
            {
                _STATE = value;
                if (value == EN_PACK_STATE.DELIVERED)
                {
                    // Local time formatted as yyyyMMddHHmmss, so 14:05:09 ends the string with
                    // 140509. Any other state clears the stamp, so moving back from DELIVERED
                    // drops the time.
                    TimeDelivered = DateTime.Now.ToString("yyyyMMddHHmmss");
                }
                else
                {
                    TimeDelivered = null;
                }
                OnPropertyChanged(nameof(STATE));
                OnPropertyChanged(nameof(IsToDeliver));
                OnPropertyChanged(nameof(IsDelivered));
                OnPropertyChanged("IsNotDelivered");
                // OutLatLon shows the delivery time, which this setter has just changed.
                OnPropertyChanged(nameof(OutLatLon));
            }
        }



        public EN_COM_STATE ComState
        {
            get
            {
                return _ComState;
            }
            set
            {
                _ComState = value;
                OnPropertyChanged(nameof(ComState));
            }
        }

        public double Latitude
        {
            get { return _Latitude; }
            set
            {
                _Latitude = value;
                OnPropertyChanged(nameof(Latitude));
                OnPropertyChanged(nameof(OutLatLon));
            }
        }

        public double Longitude
        {
            get { return _Longitude; }
            set
            {
                _Longitude = value;
                OnPropertyChanged(nameof(Longitude));
                OnPropertyChanged(nameof(OutLatLon));
            }
        }

        public string OutLatLon
        {
            get
            {
                // Rounds to three decimals, so a latitude of 45.46427 shows as 45.464. With no
                // stamp, the time part reads 00:00.
                return $"ora:{OutTimeDelivered}  Lat: {Math.Round(Latitude, 3)}  Lon: {Math.Round(Longitude, 3)}";
            }
        }
        public string OutOrarioDiConsegna
        {
            get
            {
                // A blank schedule shows 00:00, the same fallback the stop's OutDeliveryTime uses.
                if (string.IsNullOrWhiteSpace(OrarioConsegna))
                {
                    return "00:00";
                }
                return OrarioConsegna.ToTimeString(false);
            }
        }

        /// <summary>
        /// The attribute lets Json.NET write through the private setter when it deserializes, so a
        /// loaded package keeps its stored stamp instead of having none.
        /// </summary>
        [JsonProperty]
        public string TimeDelivered
        {
            get { return _TimeDelivered; }
            // Private so the delivery time can only come from the STATE setter, or from the saved list.
            private set
            {
                _TimeDelivered = value;
                OnPropertyChanged(nameof(TimeDelivered));
                OnPropertyChanged(nameof(OutTimeDelivered));
            }
        }
        public string OutTimeDelivered
        {
            get
            {
                if (string.IsNullOrWhiteSpace(TimeDelivered))
                {
                    return "00:00";
                }
                return TimeDelivered.ToTimeString(false);
            }
        }

        public EN_PICK_MODE PickMode { get; set; }
        public EN_COM_STATE ComMediaState { get; set; }

        [JsonIgnore]
        public bool HasMediaToSend => (ComMediaState == EN_COM_STATE.NULL || ComMediaState == EN_COM_STATE.TOSEND) && !string.IsNullOrWhiteSpace(PhotoPath);

        [JsonIgnore]
        public ImageSource Photo
        {
            get
            {
                if (string.IsNullOrWhiteSpace(PhotoPath))
                {
                    return null;
                }
                return ImageSource.FromFile(PhotoPath);
            }
        }

        public string PhotoPath
        {
            get
            {
                return _PhotoPath;
            }
            set
            {
                _PhotoPath = value;
                OnPropertyChanged(nameof(PhotoPath));
                // Photo is rebuilt from PhotoPath on every read, so it is notified whenever the
                // path changes.
                OnPropertyChanged(nameof(Photo));
            }
        }

        [JsonIgnore]
        public bool IsDelivered => STATE == EN_PACK_STATE.DELIVERED;
        [JsonIgnore]
        public bool IsToDeliver => STATE == EN_PACK_STATE.TODELIVER;

        [JsonIgnore]
        public bool IsReturn => TipoDocumento == EN_DOC_TYPE.R;

        [JsonIgnore]
        public bool IsDelivery => TipoDocumento == EN_DOC_TYPE.E;

        [JsonIgnore]
        public bool IsRetWork => TipoDocumento == EN_DOC_TYPE.L;

        /// <summary>
        /// STATE is set last, and its setter also clears TimeDelivered. OrarioConsegna,
        /// ComMediaState and PickMode have plain setters that raise no notice, although
        /// OutOrarioDiConsegna then reads 00:00.
        /// </summary>
        public void Reset()
        {
            PhotoPath = null;
            ComState = EN_COM_STATE.NULL;
            OrarioConsegna = null;
            ComMediaState = EN_COM_STATE.NULL;
            Latitude = 0;
            Longitude = 0;
            PickMode = EN_PICK_MODE.X;
            STATE = EN_PACK_STATE.TODELIVER;
        }
    }
}
