/*
 * An empty ContentPage subclass that implements IContentBasePage and adds no behaviour of its own.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;

namespace GalvaTia
{
    public class ContentBasePage : ContentPage, IContentBasePage
    {
        public ContentBasePage()
        {
        }
    }
}
