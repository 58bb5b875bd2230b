/*
 * One parcel row as received in JSON. It extends ClientModel with line number, parcel code,
 * document reference, delivery time, agent name and phone, and notes. The document type arrives as
 * raw text and is read as EN_DOC_TYPE through TipoDocumento.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GalvaTia.Models
{

    public class PackingClientModel : ClientModel
    {

        [JsonProperty("numero_riga")]
        public int NumeroRiga { get; set; }

        [JsonProperty("codice_collo")]
        public string CodiceCollo { get; set; }

        /// <summary>
        /// Raw text of tip_documento; code should read TipoDocumento instead.
        /// </summary>
        [JsonProperty("tip_documento")]
        public string TipoDocumentoFlag { get; set; }

        [JsonProperty("rif_documento")]
        public string RifDocumento { get; set; }

        [JsonProperty("orario_consegna")]
        public string OrarioConsegna { get; set; }


        [JsonProperty("agente")]
        public string Agente { get; set; }

        [JsonProperty("telefono_agente")]
        public string TelAgente { get; set; }

        [JsonProperty("note")]
        public List<NoteModel> Note { get; set; }

        /// <summary>
        /// A null or blank flag gives E. Otherwise the text goes through ToEnum with E passed as
        /// the default.
        /// </summary>
        public EN_DOC_TYPE TipoDocumento { get => string.IsNullOrWhiteSpace(TipoDocumentoFlag) ? EN_DOC_TYPE.E : TipoDocumentoFlag.ToEnum(EN_DOC_TYPE.E); }

        /// <summary>
        /// This is the same object, not a copy, so changes made through the result change
        /// the parcel.
        /// </summary>
        public ClientModel GetClientModel() { return this; }
    }
}
