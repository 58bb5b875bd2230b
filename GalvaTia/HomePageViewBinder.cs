/*
 * Binds the home page to a HomePresenter. The constructor creates one presenter and keeps it under
 * two interfaces, one for actions and one for data. Each button command dims its button briefly
 * and then calls the presenter. Counters are copied from DataManager.Instance only when Refresh
 * runs. Delivery-list readiness, GPS state, test mode, user info and login state are read live
 * from the DataManager and SessionManager singletons on every get. Navigation commands check
 * SessionManager first and send a user who is not logged in to the login page. Setters raise
 * OnPropertyChanged so bound controls update.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalvaTia.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalvaTia
{
    /// <summary>
    /// Passes itself to HomePresenter in the constructor as the IHomeView, so the presenter it
    /// creates can talk back to this binder.
    /// </summary>
    public class HomePageViewBinder : BaseViewModel, IHomeView
    {

        private HomePage _currentPage;
        private IHomeDataPresenter _dataPresenter;
        private IHomeInputActionPresenter _presenter;

        private bool _UpdateButtonVisible;
        public ICommand LogoutCommand { private set; get; }
        public ICommand SettingsCommand { private set; get; }

        public ICommand RefreshCommand { private set; get; }
        public ICommand LoadedCommand { private set; get; }
        public ICommand DeliveredCommand { private set; get; }
        public ICommand NotDeliveredCommand { private set; get; }
        public ICommand ToDeliverCommand { private set; get; }
        public ICommand DownloadCommand { private set; get; }
        public ICommand UpdateCommand { private set; get; }

        /// <summary>
        /// All button opacities start fully opaque, and a press dims one to 0.3 for a moment.
        /// </summary>
        private double _LoadedButtonOpacity = 1;
        private double _DeliveredButtonOpacity = 1;
        private double _NotDeliveredButtonOpacity = 1;
        private double _ToDeliverButtonOpacity = 1;
        private double _DownloadButtonOpacity = 1;

        private bool _UpdateVisible;

        public HomePageViewBinder(HomePage currentPage)
        {
            _currentPage = currentPage;
            // The same presenter instance is stored as both _presenter and _dataPresenter, so both
            // fields refer to one object.
            var presenter = new HomePresenter(this);
            _presenter = presenter;
            _dataPresenter = presenter;

            LogoutCommand = new Command(Logout);
            SettingsCommand = new Command(GoToSettingsPage);
            // Each of the four list commands dims its own button and then opens the same delivery
            // list page, so the commands differ only in which opacity changes.
            LoadedCommand = new Command(() =>
            {
                changeLoadedOpacity();
                GoToDeliveryListPage();
            });
            DeliveredCommand = new Command(() =>
            {
                changeDeliveredOpacity();
                GoToDeliveryListPage();
            });
            NotDeliveredCommand = new Command(() =>
            {
                changeNotDeliveredOpacity();
                GoToDeliveryListPage();
            });
            ToDeliverCommand = new Command(() =>
            {
                changeToDeliverOpacity();
                GoToDeliveryListPage();
            });
            DownloadCommand = new Command(() =>
            {
                changeDownloadOpacity();
                DownloadList();
            });
            // The update command opens the settings page without any dimming effect.
            UpdateCommand = new Command(() =>
            {
                GoToSettingsPage();
            });

        }

        /// <summary>
        /// This property can only be written, and it passes the value on to the page's IsBusy to
        /// show or hide the busy state, so the value cannot be read back here.
        /// </summary>
        public bool IsBusy
        {
            set
            {
                CurrentPage.IsBusy = value;
            }
        }

        /// <summary>
        /// Joins the current culture's short date and short time with " - " between them;
        /// DateTime.Now is read separately for each part.
        /// </summary>
        private string DateTimeString()
        {
            return String.Format(DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString());
        }

        public HomePage CurrentPage
        {
            get { return _currentPage; }
        }

        public double LoadedButtonOpacity
        {
            get { return _LoadedButtonOpacity; }
            set { _LoadedButtonOpacity = value; OnPropertyChanged("LoadedButtonOpacity"); }
        }

        public double DeliveredButtonOpacity
        {
            get { return _DeliveredButtonOpacity; }
            set { _DeliveredButtonOpacity = value; OnPropertyChanged("DeliveredButtonOpacity"); }
        }

        public double NotDeliveredButtonOpacity
        {
            get { return _NotDeliveredButtonOpacity; }
            set { _NotDeliveredButtonOpacity = value; OnPropertyChanged("NotDeliveredButtonOpacity"); }
        }

        public double ToDeliverButtonOpacity
        {
            get { return _ToDeliverButtonOpacity; }
            set { _ToDeliverButtonOpacity = value; OnPropertyChanged("ToDeliverButtonOpacity"); }
        }

        public double DownloadButtonOpacity
        {
            get { return _DownloadButtonOpacity; }
            set { _DownloadButtonOpacity = value; OnPropertyChanged("DownloadButtonOpacity"); }
        }

        /// <summary>
        /// Computed from App.IsGpsEnabled on each read, and its binding only hears of a change when
        /// Refresh raises the notification.
        /// </summary>
        public bool IsGpsDisabled
        {
            get
            {
                return App.IsGpsEnabled() == false;
            }
        }

        public bool UpdateButtonVisible
        {
            get
            {
                return _UpdateButtonVisible;
            }
            set
            {
                _UpdateButtonVisible = value;
                OnPropertyChanged("UpdateButtonVisible");
            }
        }

        public bool UpdateVisible
        {
            get
            {
                return _UpdateVisible;
            }
            set
            {
                _UpdateVisible = value;
                OnPropertyChanged("UpdateVisible");
            }
        }

        /// <summary>
        /// Read through to DataManager on each get, and the binding is told of changes only in
        /// Refresh.
        /// </summary>
        public string CurrentDeliveryGroupKey
        {
            get { return DataManager.Instance.CurrentDeliveryGroupKey; }
        }

        public bool IsTest
        {
            get { return ClientConstants.IsTest; }
        }

        /// <summary>
        /// The four counters are nullable and start at 0; Refresh copies them from DataManager's
        /// totals and RefreshActsInfo resets them.
        /// </summary>
        private int? _Loaded = 0;
        public int? Loaded
        {
            get { return _Loaded; }
            set { _Loaded = value; OnPropertyChanged("Loaded"); }
        }

        private int? _Delivered = 0;
        public int? Delivered
        {
            get { return _Delivered; }
            set { _Delivered = value; OnPropertyChanged("Delivered"); }
        }

        private int? _NotDelivered = 0;
        public int? NotDelivered
        {
            get { return _NotDelivered; }
            set { _NotDelivered = value; OnPropertyChanged("NotDelivered"); }
        }

        private int? _ToDeliver = 0;
        public int? ToDeliver
        {
            get { return _ToDeliver; ; }
            set { _ToDeliver = value; OnPropertyChanged("ToDeliver"); }
        }

        public string UserInfo
        {
            get { return SessionManager.Instance.UserDataOut; }
        }

        /// <summary>
        /// These two properties are opposites of one DataManager flag, so exactly one is true at a
        /// time; Refresh notifies both of them.
        /// </summary>
        public bool DeliveryListReady
        {
            get { return DataManager.Instance.DeliveryListReady; }
        }

        public bool DeliveryListNotReady
        {
            get { return !DataManager.Instance.DeliveryListReady; }
        }

        public string LoadedHeader { get { return "Caricato"; } }
        public string DeliveredHeader { get { return "Consegnate"; } }
        public string NotDeliveredHeader { get { return "Non consegnato"; } }
        public string ToDeliverHeader { get { return "Da consegnare"; } }
        /// <summary>
        /// Builds the text from the version and the build, e.g. version 1.2 with build 34 gives
        /// "1.2 (34)".
        /// </summary>
        public string Version
        {
            get
            {
                return AppInfo.VersionString + " (" + AppInfo.BuildString + ")";
            }
        }

        public bool IsUserLogged
        {
            get
            {
                return SessionManager.Instance.IsUserLogged;
            }
        }

        /// <summary>
        /// Sets the four list-button opacities back to 1, not the download one, then has
        /// DataManager recompute its totals before copying them. RefreshTot must run before the
        /// four reads, or the counters would show the old totals.
        /// </summary>
        public void Refresh()
        {

            this.NotDeliveredButtonOpacity = this.ToDeliverButtonOpacity = this.DeliveredButtonOpacity = this.LoadedButtonOpacity = 1.0;

            OnPropertyChanged("DeliveryListReady");
            OnPropertyChanged("DeliveryListNotReady");

            DataManager.Instance.RefreshTot();
            this.Loaded = DataManager.Instance.Tot;
            this.Delivered = DataManager.Instance.TotDelivered;
            this.NotDelivered = DataManager.Instance.TotNotDelivered;
            this.ToDeliver = DataManager.Instance.TotToDeliver;

            // The counter setters above have already raised these; the last three lines give the
            // read-through properties their only notification in this class.
            OnPropertyChanged("Loaded");
            OnPropertyChanged("Delivered");
            OnPropertyChanged("NotDelivered");
            OnPropertyChanged("ToDeliver");
            OnPropertyChanged("IsGpsDisabled");
            OnPropertyChanged("CurrentDeliveryGroupKey");
            OnPropertyChanged("IsTest");

            CurrentPage.UnFocusAll();
        }

        /// <summary>
        /// Sets all four counters to 0, and each setter raises its own change notification.
        /// </summary>
        public void RefreshActsInfo(InfoToDo info)
        {
            this.Loaded = 0;
            this.Delivered = 0;
            this.NotDelivered = 0;
            this.ToDeliver = 0;
        }

        /// <summary>
        /// A logged-in user is logged out through the presenter, and anyone else is sent to the
        /// login page.
        /// </summary>
        public void Logout()
        {
            if (SessionManager.Instance.IsUserLogged)
            {
                _presenter.Logout();
            }
            else
            {
                _presenter.ActionGoToLoginPage();
            }
        }

        /// <summary>
        /// Only a logged-in user reaches the delivery list, and everyone else is sent to the login
        /// page.
        /// </summary>
        public void GoToDeliveryListPage()
        {
            if (SessionManager.Instance.IsUserLogged)
            {
                _presenter.ActionGoToDeliveryListPage();
            }
            else
            {
                _presenter.ActionGoToLoginPage();
            }
        }

        /// <summary>
        /// Unlike the navigation methods, this one calls the presenter without checking the session
        /// first.
        /// </summary>
        public void DownloadList()
        {
            _presenter.ActionDownloadList();
        }

        public void GoToSettingsPage()
        {
            _presenter.GoToSettingsPage();
        }

        /// <summary>
        /// Dims the button to 0.3 and restores it to 1 about 300 ms later on the UI thread; the
        /// await returns before the delay ends, so navigation is not held back.
        /// </summary>
        private async void changeLoadedOpacity()
        {
            LoadedButtonOpacity = 0.3;
            await Task.Run(() =>
            {
                Task.Delay(300).ContinueWith(t => Device.BeginInvokeOnMainThread(() => LoadedButtonOpacity = 1));
            });
        }
        /// <summary>
        /// The four methods below use the same dim-and-restore pattern as changeLoadedOpacity, each
        /// for its own button.
        /// </summary>
        private async void changeDeliveredOpacity()
        {
            DeliveredButtonOpacity = 0.3;
            await Task.Run(() =>
            {
                Task.Delay(300).ContinueWith(t => Device.BeginInvokeOnMainThread(() => DeliveredButtonOpacity = 1));
            });
        }
        private async void changeNotDeliveredOpacity()
        {
            NotDeliveredButtonOpacity = 0.3;
            await Task.Run(() =>
            {
                Task.Delay(300).ContinueWith(t => Device.BeginInvokeOnMainThread(() => NotDeliveredButtonOpacity = 1));
            });
        }
        private async void changeToDeliverOpacity()
        {
            ToDeliverButtonOpacity = 0.3;
            await Task.Run(() =>
            {
                Task.Delay(300).ContinueWith(t => Device.BeginInvokeOnMainThread(() => ToDeliverButtonOpacity = 1));
            });
        }
        private async void changeDownloadOpacity()
        {
            DownloadButtonOpacity = 0.3;
            await Task.Run(() =>
            {
                Task.Delay(300).ContinueWith(t => Device.BeginInvokeOnMainThread(() => DownloadButtonOpacity = 1));
            });
        }
    }
}
