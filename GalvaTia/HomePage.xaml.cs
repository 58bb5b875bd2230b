/*
 * Code-behind for a Xamarin.Forms page that creates a HomePageViewBinder, makes it the binding
 * context, and passes commands and button clicks to it. Each time the page appears, it
 * re-announces its computed top-bar properties, refreshes the binder, and starts a chain of async
 * checks without awaiting it. Failures in that chain go to App.TrackError. It then hides the
 * keyboard after a short delay.
 */
using System;
using System.Threading.Tasks;
using GalvaTia;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GalvaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// The binder takes this page in its constructor, so it is created after
        /// InitializeComponent and then shared by every command and handler.
        /// </summary>
        HomePageViewBinder _viewBinder;

        public HomePage()
        {
            InitializeComponent();

            _viewBinder = new HomePageViewBinder(this);

            this.BindingContext = _viewBinder;

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Each read of these command properties builds a new Command instance.
        /// </summary>
        public System.Windows.Input.ICommand LogoutCommand => new Command(() =>
        {
            _viewBinder.Logout();
        });

        public System.Windows.Input.ICommand GoSettingsCommand => new Command(() =>
        {
            _viewBinder.GoToSettingsPage();
        });

        public System.Windows.Input.ICommand RefreshCommand => new Command(async () =>
        {
            // The list is downloaded only when the user confirms the dialog.
            if (await App.PopUpOkCancelMsg("Aggiornare la lista?"))
            {
                _viewBinder.DownloadList();
            }
        });

        public Label HeaderControl => Header;

        public bool IsLogoutVisible => SessionManager.Instance.IsUserLogged;

        public string TopBarTitle => "DRALADEX TRACK";

        public string TopBarSubTitle => "";

        public bool PrinterSet => SessionManager.Instance.SelectedPrinterId.HasValue;

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // These properties are computed from session state and raise no notification of their
            // own, so re-announcing them here lets bindings pick up changes made while the page
            // was hidden.
            OnPropertyChanged("TopBarTitle");
            OnPropertyChanged("TopBarSubTitle");
            OnPropertyChanged("IsLogoutVisible");
            OnPropertyChanged("PrinterSet");

            _viewBinder.Refresh();

            // Check is async void, so OnAppearing carries on without waiting for it, and its
            // exceptions are caught inside it.
            Check();

            UnFocusAll();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public async void UnFocusAll()
        {
            await Task.Run(() =>
            {
                // The delayed continuation is not awaited, so UnFocusAll finishes before the
                // keyboard is hidden, about 200 ms later.
                Task.Delay(200).ContinueWith(t =>
                {
                    DependencyService.Get<IFileManager>().HideKeyboard();
                });
            });
        }

        private async void Check()
        {
            try
            {
                await App.CheckToken(true);
                await App.CheckGps(false);
                await DataManager.Instance.StartSending();
                var update = await GalvaTia.Helpers.AppDeviceInfo.IsUsingLatestImsVersion();
                // The update button shows only for an explicit false. A null result leaves it
                // hidden.
                _viewBinder.UpdateButtonVisible = update.HasValue && update.Value == false;
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        private void Handle_ButtonLogin_Clicked(object sender, EventArgs e)
        {
            _viewBinder.Logout();
        }

        private void Handle_ButtonClean_Clicked(object sender, EventArgs e)
        {
            _viewBinder.GoToSettingsPage();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var frame = ((Frame)sender);
            // Drops to 30% opacity at once, then fades back over 100 ms as tap feedback.
            await frame.FadeTo(0.3, 0);
            await frame.FadeTo(1, 100);
        }

        private async void GpsButton_Clicked(object sender, EventArgs e)
        {
            await App.CheckGps(true);
            // Refresh runs after the GPS check so the binder shows any change that check made.
            _viewBinder.Refresh();
        }
    }

}
