/*
 * Singleton that owns the three remote services, each built on its own Client, so cancelling one
 * service's request leaves the others running. NewInstance replaces the singleton with fresh
 * Clients, which is how a change of base URL takes effect.
 */
namespace GalvaTia
{
    public class RemoteDataManager
    {
        private static RemoteDataManager instance;
        public LoginDataService LoginDataService { get; private set; }
        public DocDataService DocDataService { get; private set; }
        public SendDataService SendDataService { get; private set; }
        Client lc { get; set; }
        Client dc { get; set; }
        Client sd { get; set; }

        public void DismissAll()
        {
            lc?.DismissRequest();
            dc?.DismissRequest();
            sd?.DismissRequest();
        }
        /// <summary>
        /// Cancels only the send service's current request; login and delivery-list calls carry on.
        /// </summary>
        public void DismissSendingData()
        {
            sd?.DismissRequest();
        }
        private RemoteDataManager()
        {
            lc = new Client();
            dc = new Client();
            sd = new Client();
            LoginDataService = new LoginDataService(new LoginRemote(lc));
            DocDataService = new DocDataService(new DocRemote(dc));
            SendDataService = new SendDataService(new SendRemote(sd));
        }

        public static void NewInstance()
        {
            instance = new RemoteDataManager();
        }

        public static RemoteDataManager Instance
        {
            get
            {
                // Built lazily on first access, unless NewInstance has already built one.
                if (instance == null)
                {
                    instance = new RemoteDataManager();
                }
                return instance;
            }
        }
    }
}
