// Stand-in for FFImageLoading's image service (namespace FFImageLoading): the service that loads
// and caches images for the cached-image views. It only records that it was set up, which the
// renderer's Init does.
namespace FFImageLoading
{
    public static class ImageService
    {
        public static bool IsInitialized { get; private set; }

        public static void Initialize()
        {
            IsInitialized = true;
        }
    }
}
