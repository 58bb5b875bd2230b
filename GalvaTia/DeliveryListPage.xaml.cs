/*
 * Code-behind for a client deliveries list page. It creates a DeliveryListPageViewBinder as its
 * binding context and forwards commands, list taps and picker changes to it. The chosen state
 * filter index is kept in a static field, so each new page instance puts it back on the picker.
 */
using System;
using GalvaTia.ViewModels;
using Xamarin.Forms;
using System.Windows.Input;
namespace GalvaTia
{
    public partial class DeliveryListPage
    {
        /// <summary>
        /// Static, so it outlives page instances; -1 means no filter was ever chosen, and the
        /// constructor then restores nothing.
        /// </summary>
        private static int OldIdxFilter = -1;
        
        private DeliveryListPageViewBinder _viewBinder;
        bool PageInitilized;

        public DeliveryListPage(string deliveryGroupKey = null)
        {
            InitializeComponent();

            _viewBinder = new DeliveryListPageViewBinder(this, deliveryGroupKey);
            BindingContext = _viewBinder;
            PageExtensions.SetUseSafeArea(this, true);
            if (OldIdxFilter >= 0)
              {
                // The restore is queued on the main thread instead of being set directly during
                // construction.
                Device.BeginInvokeOnMainThread(() =>
              {
                  FilterStatePickerCtrl.SelectedIndex = OldIdxFilter;
              });
              }  

        }

        /// <summary>
        /// Each read of these properties builds a new Command instance.
        /// </summary>
        public ICommand BackCommand => new Command(() => { _viewBinder.GoBack(); });
        public ICommand GoSettingsCommand => new Command(() => { App.GoHome(); });
        public ICommand RefreshCommand => new Command(() => { _viewBinder.ExecuteLoadDeliveryList(); });





        public Picker FilterStatePickerCtrl => FilterStatePicker;

        public string TopBarTitle => "CONSEGNE CLIENTI";
        public bool GoHomeButtonVisible => true;
        public bool PrinterSet => SessionManager.Instance.SelectedPrinterId.HasValue;
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Raised again on every appearance, so a printer chosen elsewhere is shown when the
            // user returns.
            OnPropertyChanged(nameof(PrinterSet));

            // Skipped on the first appearance, so the group key passed to the constructor stays in
            // effect; later appearances call SetDeliveryGroup(null).
            if (PageInitilized)
            {
                _viewBinder.SetDeliveryGroup(null);
            }

            PageInitilized = true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();


        }

        private void DocsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var deliveryClient = e.SelectedItem as DeliveryClientViewModel;
                if (deliveryClient != null)
                {
                    _viewBinder.ExecuteGoToDeliveryPage(deliveryClient.DeliveryClientKey);
                }

            }
            ((ListView)sender).SelectedItem = null;
        }

        private void FilterEntry_Completed(object sender, EventArgs e)
        {

        }

        private void DeliveryGroupKeyList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (((Picker)sender).SelectedItem is DeliveryVectorViewModel DeliveryGroupSelected)
            {
                // SetDeliveryGroup is called only when the picked key differs from DataManager's
                // current group key.
                if (DeliveryGroupSelected.Key != DataManager.Instance.CurrentDeliveryGroupKey)
                {
                    _viewBinder.SetDeliveryGroup(DeliveryGroupSelected.Key);

                }
            }
        }

        private void SelectStatePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectIdx = ((Picker)sender).SelectedIndex;
            // Saved for the next page instance.
            OldIdxFilter = selectIdx;
            _viewBinder.ApplyFilter(selectIdx);

        }
    }
}
