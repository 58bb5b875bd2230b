/*
 * Contract for the two home jobs, GetNActsToDoInfo and DownloadList; neither returns a value.
 */
namespace GalvaTia
{
    public interface IHomeInteractor
    {
        void GetNActsToDoInfo();
        void DownloadList();
    }
}
