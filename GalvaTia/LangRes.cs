namespace GalvaTia
{
    /// <summary>
    /// Texts shown by the Android head while it installs an update.
    /// </summary>
    public static class LangRes
    {
        public static string Global_InstallingApp => "Installazione dell'app in corso";
        public static string Global_PleaseWait => "Attendere";
        public static string Global_Error => "Errore";
        public static string Global_ErrorUpdate => "Errore durante l'aggiornamento";
        public static string Global_TryAgainLater => "Riprovare più tardi";
    }
}
