/*
 * Navigation and messages for the delivery page. The signature, warning and SMS pages return tasks
 * that carry back a SignatureModel, a RetAnn or an SMSModel. The note and map pages return
 * nothing.
 */
using GalvaTia.Models;
using System.Threading.Tasks;

namespace GalvaTia
{
    public interface IDeliveryRouter
    {
        void ShowMessageError(string message);
        void ShowMessage(string message);
        void GoToHomePage();
        void GoToSettingsPage();

        void ActionGoToDeliveryPage(long idViaggio);
        void GoBack();

        Task<SignatureModel> OpenSignaturePage(SignatureModel sign, bool isEnabled);

        void OpenNotePage(string note);

        void OpenMapPage(double lat, double lon, string txt);
        void OpenMapPage(ClientModel client, string txt);

        /// <summary>
        /// otherText defaults to null and enabled to true.
        /// </summary>
        Task<RetAnn> OpenAnnPage(string curWarning, string otherText = null, bool enabled = true);

        Task<SMSModel> OpenSMSPage(string defaultText, string defaultTelephone, SMSModel lastSms);
    }
}
