/*
 * Callbacks for the two home jobs: the info fetch ends with an InfoToDo or a DataException, and
 * the list download ends with success or a DeliveryException.
 */
using GalvaTia.Models;

namespace GalvaTia
{
    public interface IHomeOutputActionPresenter
    {
        void ActionGetNActsToDoInfoEndedWithSuccess(InfoToDo info);
        void ActionGetNActsToDoInfoEndedWithError(DataException e);
        void ActionDownloadListEndedWithSuccess();
        void ActionDownloadListEndedWithError(DeliveryException e);
    }
}
