// Stand-in for Rg.Plugins.Popup's PopupPage: a page shown over the current screen. It is a
// ContentPage; the popup stack (PopupNavigation) gives it its parent and its lifecycle.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
