using Xamarin.Forms;

namespace GalvaTia
{
    public static class PageExtensions
    {


        /// <summary>
        /// Valorizzazione per evitare che sia le schermate vadano di sotto allo status bar
        /// </summary>
        /// <param name="page"></param>
        /// <param name="value"></param>
        public static void SetUseSafeArea(this ContentPage page, bool value)
        {
            // This is an iOS-only setting. On other platforms it is stored but has no effect.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(page.On<Xamarin.Forms.PlatformConfiguration.iOS>(), value);

        }
    }
}
