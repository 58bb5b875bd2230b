/*
 * Outgoing record of one parcel's delivery result, as sent by ISendDataService.SendPackingCon. It
 * holds the delivery, carrier and parcel codes, the line number, the picking type, GPS
 * coordinates, SMS details, the photo name and the warning code and text. Dates and times are kept
 * as strings.
 */
namespace GalvaTia.Models
{
    public class PackingModel
    {
        public string CodiceConsegna { get; set; }
        public int NumeroRiga { get; set; }
        public string CodiceVettore { get; set; }
        public string CodiceCollo { get; set; }
        public string DataOraConsegna { get; set; }
        public string TipoPicking { get; set; }
        public double Latitudine { get; set; }
        public double Longitudine { get; set; }
        public string DataOraSms { get; set; }
        public string NumTelSms { get; set; }
        public string NomeFoto { get; set; }
        public string CodiceAnomalia { get; set; }
        public string TestoAnomalia { get; set; }
    }
}
