/*
 * Maps the delivery list JSON. Each DeliveryModel carries delivery, branch and carrier codes plus
 * its list of package entries. ClientModel holds the customer fields and two derived strings that
 * JsonIgnore keeps out of the JSON. DevWifiInfo is a plain holder, and InfoToDo declares no
 * members.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GalvaTia.ViewModels;
using System.Collections.Generic;

namespace GalvaTia.Models
{
    public class ClientModel
    {
        [JsonProperty("codice_cliente")]
        public string CodiceCliente { get; set; }
        [JsonProperty("descr_cliente")]
        public string DescrCliente { get; set; }
        [JsonProperty("indir_cliente")]
        public string IndirCliente { get; set; }
        [JsonProperty("citta_cliente")]
        public string CittaCliente { get; set; }
        [JsonProperty("prov_cliente")]
        public string ProvCliente { get; set; }
        [JsonProperty("cap_cliente")]
        public string CapCliente { get; set; }
        [JsonProperty("num_cellulare")]
        public string NumCellulare { get; set; }

        [JsonIgnore]
        public string OutAddress
        {
            get
            {
                string address = IndirCliente;
                if (!string.IsNullOrWhiteSpace(CittaCliente))
                {
                    address += "- " + CittaCliente;
                }
                if (!string.IsNullOrWhiteSpace(ProvCliente))
                {
                    address += " (" + ProvCliente + ")";
                }
                if (!string.IsNullOrWhiteSpace(CapCliente))
                {
                    address += " " + CapCliente;
                }
                return address;

            }
        }

        [JsonIgnore]
        public string Key => CodiceCliente + "|" + DescrCliente + "|" + IndirCliente + "|" + CittaCliente + "|" + ProvCliente + "|" + CapCliente;
    }

    public class DeliveryModel
    {
        [JsonProperty("codice_consegna")]
        public string CodiceConsegna { get; set; }
        [JsonProperty("codice_filiale")]
        public string CodiceFiliale { get; set; }
        [JsonProperty("codice_vettore")]
        public string CodiceVettore { get; set; }
        [JsonProperty("descr_vettore")]
        public string DescrVettore { get; set; }

        [JsonProperty("colli")]
        public List<PackingClientModel> Colli { get; set; }
    }

    public class DevWifiInfo
    {
        public string SSID { get; set; }
        public string Mac { get; set; }
        public string BSSID { get; set; }
        public int RSSI { get; set; }

    }

    public class InfoToDo
    {
    }
}
