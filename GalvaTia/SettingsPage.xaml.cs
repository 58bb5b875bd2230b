/*
 * Runs a settings screen whose binding context is a SettingsPageViewBinder, and exposes top-bar
 * values, printer state and navigation commands. Button handlers pass data deletion (only after an
 * OK/Cancel confirmation) and barcode reset on to the binder. While the page is visible it listens
 * to DataManager's QueueChanged to refresh the binder, and stops listening when hidden. On each
 * appearance it also loads the latest server version into the binder's text.
 */
using GalvaTia.Helpers;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GalvaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        private SettingsPageViewBinder _viewBinder;

        public SettingsPage()
        {
            InitializeComponent();

            this._viewBinder = new SettingsPageViewBinder(this);
            this.BindingContext = this._viewBinder;

            this.Title = "Impostazioni";

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        public bool GoSettingsButtonVisible
        {
            get { return false; }
        }

        public string TopBarTitle
        {
            get { return "IMPOSTAZIONI"; }
        }

        public string TopBarSubTitle
        {
            // The null-conditional yields null when no user data is loaded, so the subtitle is
            // then empty.
            get { return SessionManager.Instance.UserData?.Username; ; }
        }

        public ICommand BackCommand
        {
            get
            {
                // Each read of the property builds a new Command around the binder's GoBack.
                return new Command(() =>
                {
                    _viewBinder.GoBack();
                });
            }
        }

        public ICommand GoHomeCommand
        {
            get
            {
                return new Command(() =>
                {
                    App.GoHome();
                });
            }
        }
        public bool PrinterSet
        {
            get
            {
                var printerId = SessionManager.Instance.SelectedPrinterId;
                // True only when a printer id has been selected in the session.
                return printerId.HasValue ? true : false;
            }
        }

        async void DeleteDataButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Deletion runs only if the user confirms; cancelling leaves the data untouched.
            if (await App.PopUpOkCancelMsg("Cancellare i dati nel dispositivo?", true))
            {
                _viewBinder.DeleteData();
            }
        }

        void ResetBarcodeButton_Clicked(System.Object sender, System.EventArgs e)
        {
            _viewBinder.ResetBarcode();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the unsubscribe in OnDisappearing, so repeated appearances do not stack
            // handlers.
            DataManager.Instance.QueueChanged += Instance_QueueChanged;

            VersionModel imsApp = await AppDeviceInfo.GetLatestImsVersion();
            // A null result still sets the text, leaving just "ver srv: " with no version after
            // it.
            _viewBinder.VersionUpdateText = "ver srv: " + imsApp?.VersionString;


        }

        /// <summary>
        /// The counter is ignored; any queue change triggers a full refresh.
        /// </summary>
        void Instance_QueueChanged(int counter)
        {
            _viewBinder.Refresh();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DataManager.Instance.QueueChanged -= Instance_QueueChanged;
        }
        static bool chkChanging;
        void SrvTest_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            if (!chkChanging)
            {
            }
        }

        void SrvProd_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            if (!chkChanging)
            {
            }
        }
    }
}
