/*
 * Enumerations for barcode events, GPS accuracy levels and device manufacturers, each member with
 * an explicit integer value counting up from zero.
 */
namespace GalvaTia
{
    public enum EN_BC_EVENTS
    {
        CHECKIN_DOC = 0,
        OUT_DOC = 1,
        SETPRINTER = 2,
        UDC = 3,
        BARCODE = 4,
        POSTAZIONE = 5,
        EAN128 = 6
    }

    public enum EN_GPS_ACCURACY
    {
        MEDIA = 0,
        ALTA = 1,
        MIGLIORE = 2
    }

    public enum EN_MANUFACTORER
    {
        /// <summary>
        /// NULL is the zero value, so an unset field of this type reads as NULL.
        /// </summary>
        NULL = 0,
        ZEBRA = 1,
        HONEYWELL = 2,
        ARCHOS = 3,
        ALPS = 4,
        OPTICON = 5,
        NEWLAND = 6,
        EMDOOR = 7,
        M3MOBILE = 8,
        UROVO = 9,
        UNITECH = 10
    }
}
