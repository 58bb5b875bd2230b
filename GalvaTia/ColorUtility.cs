/*
 * Holds the app's colors as hex strings, grouped by area: primary and secondary surfaces, top bar,
 * buttons, popups, delivery status and context actions. The fields are static but not readonly, so
 * any code may reassign them at runtime, and later readers then see the new value.
 */
namespace GalvaTia
{
    public static class ColorUtility
    {
        //Primay
        public static string PrimaryTextColorHex = "#FFFFFF";
        public static string PrimaryBackgroundColorHexString = "#0094FF";
        public static string PrimaryTitleColorHexString = "#FFFFFF";
        public static string PrimaryTitleBackgroundColorHexString = "#B6B6B6";

        //Secondary 
        public static string SecondaryBackgroundColorHexString = "#FFFFFF";
        public static string SecondaryTextColorHex = "#000000";

        //TopBar
        public static string TopBarBackgroundColorHexString = "#0063AA";
        public static string TopBarTextColorHex = "#FFFFFF";

        //Button
        public static string ButtonBackgroundColorHex = "#DBF1EA";
        public static string ButtonBorderColorHex = "#808080";

        //Popuo
        public static string PopUpBackgroundColorHex = "#D6EDFF";

        //Status
        public static string DeliveredColorHex="#7CD78B";
        public static string NotDeliveredColorHex="#FF6A6A";
        /// <summary>
        /// This uses eight hex digits, against six for the other colors in this class.
        /// </summary>
        public static string ToDeliverColorHex = "#FFFFFFFF";

        /// <summary>
        /// NotDelivered and its dark variant share one value, as do the ToDeliver pair, so only
        /// Delivered changes between the plain and dark sets.
        /// </summary>
        public static string DeliveredDarkColorHex = "#009919";
        public static string NotDeliveredDarkColorHex = "#FF6A6A";
        public static string ToDeliverDarkColorHex = "#FFFFFFFF";

        //Context
        public  static string DoingColorHex = "#FF7F00";
        public  static string SignatureColorHex = "#315811";
        public  static string NoteColorHex = "#9A7691";
        public  static string SMSColorHex = "#FF7F00";
        public static string MapColorHex = "#0059D6";

    }

}
