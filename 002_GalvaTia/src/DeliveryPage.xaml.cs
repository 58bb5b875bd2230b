using System;
using System.Windows.Input;
using Xamarin.Forms;
using static GalvaTia.DataManager;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using GalvaTia.ViewModels;

namespace GalvaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPage : ContentBasePage
    {
        private DeliveryPageViewBinder _viewBinder;

        bool PageInitilized = false;

        public DeliveryPage(string deliveryGroupKey, string deliveryClientKey)
        {
            InitializeComponent();

            _viewBinder = new DeliveryPageViewBinder(this, deliveryGroupKey, deliveryClientKey);
            BindingContext = this._viewBinder;
            PageExtensions.SetUseSafeArea(this, true);
        }

        public void LoadDeliveryForConfirmation(string deliveryGroupKey, string deliveryClientKey, string codColloToSelect)
        {
            _viewBinder.SetDelivery(deliveryGroupKey, deliveryClientKey);
        }

        /// <summary>
        /// Each getter returns a new Command instance; the commands hold no state.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return new Command(() =>
                {
                    this._viewBinder.GoBack();
                });
            }
        }

        public ICommand GoSettingsCommand
        {
            get
            {
                return new Command(() =>
                {
                    App.GoHome();
                });
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(() =>
                {
                    this._viewBinder.ExecuteLoadDelivery();
                });
            }
        }

        public string TopBarTitle
        {
            get
            {
                return "DETTAGLIO CONSEGNA";
            }
        }

        public bool GoHomeButtonVisible
        {
            get
            {
                return true;
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed on every appearance and removed in OnDisappearing, so scans reach this
            // page only while it is visible and the handler is attached at most once per showing.
            App.BC.EventDataRead += BC_EventDataRead;

            // On the first appearance the binder already holds the keys passed to the constructor;
            // only later appearances reset the delivery with null keys.
            if (PageInitilized)
            {
                this._viewBinder.SetDelivery(null,null);
            }
            PageInitilized = true;

            IsBusy = false;

            await App.CheckGps(false);

            DataManager.Instance.UpdateCurrentGpsInfo(0);


            _viewBinder.RefreshView();
        }


        /// <summary>
        /// Async void event handler, so every failure is caught and reported here instead of
        /// escaping to the caller.
        /// </summary>
        private async void BC_EventDataRead(object sender, BarcodeReaderEventArgs e)
        {
            try
            {
                if (e.BC != null)
                {
                    var out1 = await App.ParseBarcode(e.BC.Data, true);
                    // The parsed element must hold at least two parts: index 0 is the route group
                    // key, index 1 the delivery client key.
                    if (out1.Event == Enums.EN_LogEvent.OK && out1.Element != null && out1.Element.Length > 1)
                    {

                        var deliveryGroupKey = out1.Element[0];

                        var deliveryClientKey = out1.Element[1];

                        var currentGroupKey = this._viewBinder.DeliveryGroup.DeliveryGroupKey;

                        var currentDeliveryKey = this._viewBinder.Delivery.DeliveryClientKey;

                        // Group is checked before delivery, so a parcel from another route reports
                        // its route rather than a generic mismatch.
                        if (!currentGroupKey.Equals(deliveryGroupKey))
                        {
                            await App.PopUpErrMsg("Attenzione! Il pacco appartiene al giro: " + deliveryGroupKey);

                            return;
                        }

                        if (!currentDeliveryKey.Equals(deliveryClientKey))
                        {
                            await App.PopUpErrMsg("ATTENZIONE: Collo non appartenente a questa consegna");

                            return;
                        }

                       
                        // A parcel from this delivery is confirmed only while the delivery is
                        // enabled; otherwise the driver is told it is completed.
                        if (this._viewBinder.Delivery.IsEnabled)
                        {
                            this._viewBinder.ConfirmPack(e.BC.Data, EN_PICK_MODE.B);
                           
                        }
                        else
                        {
                            await App.PopUpErrMsg("ATTENZIONE: consegna completata");
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Must mirror the subscription in OnAppearing; without it each return to the page
            // would add another handler and a scan would be processed several times.
            App.BC.EventDataRead -= BC_EventDataRead;
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        private async void GpsButton_Clicked(object sender, EventArgs e)
        {
            await App.CheckGps(true);
        }
    }
}
