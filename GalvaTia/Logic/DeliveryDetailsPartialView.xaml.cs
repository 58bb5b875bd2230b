/*
 * Popup page that shows one parcel's PackingViewModel through its bindings. Close_Clicked removes
 * the page from the popup stack.
 */
using System;
using GalvaTia.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace GalvaTia.Logic
{
    /// <summary>
    /// Popup with the details of one parcel of the delivery.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryDetailsPartialView : PopupPage
    {
        public DeliveryDetailsPartialView(PackingViewModel pack)
        {
            InitializeComponent();
            BindingContext = pack;
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            // Passing true closes the popup with its animation.
            await Navigation.PopPopupAsync(true);
        }
    }
}
