/*
 * Defines the JSON request and response shapes for login, the delivery list, token checks, sending
 * a delivered package record and sending a photo. Every request except the login one inherits a
 * token that is read from SessionManager when it is serialized. Every response inherits the
 * Success flag, the error message and the user fields. The Order values fix the position of fields
 * in the serialized request, with the token first at Order 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace GalvaTia.Models
{
    #region Base
    public class BaseActionModelRequest
    {
        /// <summary>
        /// Computed on each read rather than stored, so the serialized value is whatever the
        /// session singleton holds at that moment.
        /// </summary>
        [JsonProperty("token", Order = 0)]
        public string Token => SessionManager.Instance.Token;
    }
    public class BaseActionModelResponse
    {
        [JsonProperty("Success")]
        public bool Success { get; set; }
        [JsonProperty("errmsg")]
        public string Errmsg { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("fullname")]
        public string Fullname { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
    }
    #endregion

    #region Login
    /// <summary>
    /// Does not derive from BaseActionModelRequest, so the login payload carries no token field.
    /// </summary>
    public class LoginModelRequest
    {
        [JsonProperty("userName", Order = 1)]
        public string Username { get; set; }
        [JsonProperty("password", Order = 2)]
        public string Password { get; set; }
    }
    /// <summary>
    /// Adds the issued token and its lifetime to the shared response fields; Timestamp is kept as
    /// raw text, not parsed.
    /// </summary>
    public class LoginModelResponse : BaseActionModelResponse
    {
        [JsonProperty("access_token")]
        public string Access_token { get; set; }
        [JsonProperty("expires_in")]
        public long Expires_in { get; set; }
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

    }
    #endregion

    #region deliveyList
    public class DeliveryListRequest : BaseActionModelRequest
    {

    }
    public class DeliveryListResponse : BaseActionModelResponse
    {
        [JsonProperty("consegne")]
        public List<DeliveryModel> Consegne { get; set; }


        /// <summary>
        /// JsonIgnore keeps these two out of both reading and writing, so any value they hold is
        /// assigned in code after deserialization.
        /// </summary>
        [JsonIgnore]
        public int DataDownload { get; set; }
        [JsonIgnore]
        public int OraDownload { get; set; }
        [JsonIgnore]
        public bool IsEmpty => Consegne == null || Consegne.Count == 0;

    }
    #endregion


    #region CheckToken
    /// <summary>
    /// Sends only the inherited token; the matching response adds nothing to the base fields.
    /// </summary>
    public class CheckTokenModelRequest : BaseActionModelRequest
    {

    }
    public class CheckTokenModelResponse : BaseActionModelResponse
    {

    }
    #endregion

    #region SendDelivery
    /// <summary>
    /// Every field except NumeroRiga is a string, so times and coordinates must already be
    /// formatted as text when they are assigned here.
    /// </summary>
    public class SendPackingConModelRequest : BaseActionModelRequest
    {
        [JsonProperty("codice_consegna", Order = 1)]
        public string CodiceConsegna { get; set; }

        [JsonProperty("numero_riga", Order = 2)]
        public int NumeroRiga { get; set; }

        [JsonProperty("codice_vettore", Order = 3)]
        public string CodiceVettore { get; set; }

        [JsonProperty("codice_collo", Order = 4)]
        public string CodiceCollo { get; set; }

        [JsonProperty("data_ora_consegna", Order = 5)]
        public string DataOraConsegna { get; set; }

        [JsonProperty("tipo_picking", Order = 6)]
        public string TipoPicking { get; set; }

        [JsonProperty("latitudine", Order = 7)]
        public string Latitudine { get; set; }

        [JsonProperty("longitudine", Order = 8)]
        public string Longitudine { get; set; }

        [JsonProperty("data_ora_sms", Order = 9)]
        public string DataOraSms { get; set; }

        [JsonProperty("numero_tel_sms", Order = 10)]
        public string NumTelSms { get; set; }

        [JsonProperty("nome_foto", Order = 11)]
        public string NomeFoto { get; set; }

        [JsonProperty("codice_anomalia", Order = 11)]
        public string CodiceAnomalia { get; set; }

        [JsonProperty("testo_anomalia", Order = 11)]
        public string TestoAnomalia { get; set; }

    }
    public class SendPackingConModelResponse : BaseActionModelResponse
    {

    }
    #endregion

    #region SendMedia
    /// <summary>
    /// Identifies the photo only by its file name; the token comes from the base class.
    /// </summary>
    public class SendMediaModelRequest : BaseActionModelRequest
    {
        [JsonProperty("nome_foto", Order = 1)]
        public string NomeFoto { get; set; }
    }
    public class SendMediaModelResponse : BaseActionModelResponse
    {

    }
    #endregion

}
