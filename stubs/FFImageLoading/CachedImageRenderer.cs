// Stand-in for FFImageLoading.Forms' Android renderer entry point: CachedImageRenderer.Init,
// which the activity calls to set up cached images (optionally with the fast renderers).
using FFImageLoading;

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The choice given to Init; null when the default is kept.</summary>
        public static bool? FastRendererEnabled { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            FastRendererEnabled = enableFastRenderer;
            ImageService.Initialize();
            IsInitialized = true;
        }
    }
}
