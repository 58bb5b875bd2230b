/*
 * Holds an IUtlDataService passed to its constructor but exposes no members that use it.
 */
namespace GalvaTia
{
    public class UtlDataService
    {
        private IUtlDataService _utlService;


        public UtlDataService()
        {

        }

        public UtlDataService(IUtlDataService UtlService)
        {
            this._utlService = UtlService;
        }

    }
}
