using GalvaTia.Core.Base.ViewModel;
using GalvaTia.Logic.Delivery.ViewModel;
using GalvaTia.Logic.MenuPage.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaTia
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPage : ContentBasePage
    {
        public DeliveryPage()
        {
            // Must run first; it builds the XAML-declared elements this page and its handlers
            // depend on.
            InitializeComponent();
        }

        /// <summary>
        /// Casts BindingContext without a check, so the page must be bound to a
        /// DeliveryPageViewModel before this handler runs or it throws.
        /// </summary>
        void View_OnLoaded(object sender, EventArgs e) {
            ((DeliveryPageViewModel)BindingContext).LoadDataCommand.Execute(null);
        }
    }

}
