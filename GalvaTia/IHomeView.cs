/*
 * Home view contract: exposes the page, a write-only busy flag, a refresh, and a method that shows
 * InfoToDo data.
 */
using GalvaTia.Models;

namespace GalvaTia
{
    public interface IHomeView
    {
        HomePage CurrentPage { get; }

        bool IsBusy { set; }

        void Refresh();
        void RefreshActsInfo(InfoToDo info);
    }
}
