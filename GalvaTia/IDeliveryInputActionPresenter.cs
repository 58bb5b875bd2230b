/*
 * Actions the delivery page hands to its presenter: loading the delivery, navigating to settings
 * and to the signature, note, SMS and map pages, marking parcels delivered or still to deliver,
 * and marking a client delivery delivered, not delivered or with a warning. Two actions fetch
 * photos as streams, one for a single parcel and one for a whole client delivery.
 */
using GalvaTia.Models;
using GalvaTia.ViewModels;
using System.IO;
using System.Threading.Tasks;

namespace GalvaTia
{
    public interface IDeliveryInputActionPresenter
    {
        void ActionGetDelivery();

        void ActionGoBack();

        void GoToSettingsPage();
        void ActionGoToDeliveryPage(long idDelivery);

        void ActionOpenSignaturePage();
        void ActionOpenNotePage();
        void ActionOpenSMSPage(string deliveryCodeInfo);
        void ActionOpenMapPage(double lat, double lon, string txt);
        /// <summary>
        /// The overload takes a client model instead of raw coordinates.
        /// </summary>
        void ActionOpenMapPage(ClientModel client, string txt);

        void ActionSetDeliveredStateCommand(string codCollo, EN_PICK_MODE pMode);
        void ActionSetToDeliverStateCommand(string codCollo);

        void ActionSetDelivered(string deliveryClientKey, bool notFinished, bool notStarted);
        void ActionSetNotDelivered(string deliveryClientKey);
        void ActionSetWarning(string deliveryClientKey);

        Task<Stream> ActionGetPhoto(PackingViewModel pm, string codConsegna, string codCliente);
        Task<Stream> ActionGetDeliveryPhoto(string codConsegna, DeliveryClientViewModel delivery);
    }
}
