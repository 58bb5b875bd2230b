using System;
using GalvaTia.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Effects;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace GalvaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPage : ContentBasePage
    {
        public DeliveryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles a tap on a package row by opening its detail popup. Selection is left as is, so
        /// tapping the same row again raises no new event until another row is chosen.
        /// </summary>
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                Pack clickedPack = e.SelectedItem as Pack;

                if (clickedPack == null)
                    return;

                // Only Pack items reach here; other item types return above.
                await Navigation.PushPopupAsync(new Logic.DeliveryDetailsPartialView(e.SelectedItem as Pack), animationsEnabled: true);

                return;
            }
        }

        private void GpsButton_Clicked(object sender, EventArgs e)
        {
            // The handler comes from the ContentBasePage base class.
            this.onGpsNotAvailable();
        }
    }
}
