/*
 * Home page actions: log out, open the login, settings or delivery list page, and download the
 * list.
 */
using GalvaTia.Models;

namespace GalvaTia
{
    public interface IHomeInputActionPresenter
    {
        void Logout();

        void ActionGoToLoginPage();

        void GoToSettingsPage();

        void ActionGoToDeliveryListPage();

        void ActionDownloadList();
    }
}
