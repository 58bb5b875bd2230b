/*
 * Settings page actions: delete stored data, reset barcode, go back.
 */
namespace GalvaTia
{
    public interface ISettingsInputActionPresenter
    {
        void DeleteData();
        void ResetBarcode();
        void GoBack();
    }
}
