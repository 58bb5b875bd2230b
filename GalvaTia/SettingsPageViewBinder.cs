/*
 * Serves as the bindable view model of the settings page. A single SettingsPresenter acts as both
 * the data presenter and the action presenter. Device details, the server choice, the GPS options
 * and the SMS settings are exposed as properties; several of these are read from and written to
 * Preferences directly. The commands run work through DataManager and then call Refresh, so that
 * the counters and the location snapshot update on screen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Security.Cryptography.X509Certificates;
using GalvaTia.Helpers;

namespace GalvaTia
{
    public class SettingsPageViewBinder : BaseViewModel, ISettingsView
    {
        #region Fields
        private SettingsPage _currentPage;
        private ISettingsDataPresenter _dataPresenter;
        private ISettingsInputActionPresenter _presenter;
        private string _CheckingServerState;
        private string _VersionUpdateText;
        private string _Location;
        private string _LocationTime;

        #endregion

        public SettingsPageViewBinder(SettingsPage currentPage)
        {
            _currentPage = currentPage;

            // The same presenter object is stored under both interfaces.
            var presenter = new SettingsPresenter(this);
            _presenter = presenter;
            _dataPresenter = presenter;

            // Takes a location snapshot that stays fixed until Refresh is called again.
            var loc = Xamarin.Forms.DependencyService.Get<ILocService>().GetLocation();
            if (loc != null)
            {
                // Each coordinate is rounded to three decimals. For example, a latitude of
                // 45.46789 and a longitude of 9.18812 become "45.468 9.188".
                Location = Math.Round(loc.Latitude, 3).ToString() + " " + Math.Round(loc.Longitude, 3).ToString();
                // The format puts a dot between the minutes and the seconds. For example, 14:05:09
                // is shown as "14:05.09".
                LocationTime = loc.Timestamp.ToLocalTime().ToString("HH:mm.ss");
            }
            else
            {
                Location = " no loc ";
                LocationTime = DateTime.Now.ToString("HH:mm.ss");
            }

            // Asks the scan service for a category only when none is set yet, so an existing
            // manual choice is kept.
            if (ScanCat is null)
                ScanCat = Xamarin.Forms.DependencyService.Get<IBarcodeScanService>().ScanIntentCategory;
        }

        #region Properties
        /// <summary>
        /// Computed each time it is read. The view sees a new value only after Refresh raises the
        /// change notification.
        /// </summary>
        public int NfilesMedia
        { get { return DataManager.FilesInMediaFolder; } }

        public SettingsPage CurrentPage => _currentPage;

        public string CheckingServerState
        {
            get { return _CheckingServerState; }
            set
            {
                _CheckingServerState = value;
                OnPropertyChanged(nameof(CheckingServerState));
            }
        }

        private string _CheckButtonText = "TEST";
        public string CheckButtonText
        {
            get { return _CheckButtonText; }
            set
            {
                _CheckButtonText = value;
                OnPropertyChanged(nameof(CheckButtonText));
            }
        }

        /// <summary>
        /// The two server flags start out mutually exclusive, taken from ClientConstants.IsTest.
        /// </summary>
        private bool _SrvTest = ClientConstants.IsTest;
        public bool SrvTest
        {
            get { return _SrvTest; }
            set
            {
                bool chg = (_SrvTest != value);
                _SrvTest = value;
                OnPropertyChanged(nameof(SrvTest));
                // Only a change to true triggers the switch. Unchecking an option just stores the
                // value.
                if (chg && value) SrvChanged(true, value);
            }
        }
        private bool _SrvProd = !ClientConstants.IsTest;
        public bool SrvProd
        {
            get { return _SrvProd; }
            set
            {
                bool chg = (_SrvProd != value);
                _SrvProd = value;
                OnPropertyChanged(nameof(SrvProd));
                // Choosing production calls SrvChanged with isTest false. That sets SrvTest to
                // false and SrvProd to true, deletes the data and calls SetSrvProd.
                if (chg && value) SrvChanged(false, !value);
            }
        }
        /// <summary>
        /// The value lives on App.ManualScanCat and not in this object, so it is shared with the
        /// rest of the app.
        /// </summary>
        public string ScanCat
        {
            get { return App.ManualScanCat; }
            set { App.ManualScanCat = value; OnPropertyChanged(nameof(ScanCat)); }
        }
        public int ConCounter
        { get { return DataManager.Instance.TotDeliveryToSend; } }

        #region device Info
        public string VersionUpdateText
        {
            get { return _VersionUpdateText; }
            set
            {
                _VersionUpdateText = value;
                OnPropertyChanged(nameof(VersionUpdateText));
            }
        }

        public string DeviceId => SessionManager.DeviceID;
        public string AppVer => AppInfo.Version.ToString();
        public string AppBuild => AppInfo.BuildString;
        public string Model => DeviceInfo.Model;
        public string Manufacturer => DeviceInfo.Manufacturer;
        public string AppManufacturer => App.MANUFACTORER.ToString();
        public string SysVersion => DeviceInfo.Version.ToString();

        #endregion

        #region Commands
        public ICommand CheckServerCommand { get; private set; }
        public ICommand UpdateAppCommand { get; private set; }
        public ICommand OpenDownloadPageCommand { get; private set; }

        /// <summary>
        /// Each read of these command properties builds a new Command instance.
        /// </summary>
        public ICommand SendNowCommand => new Command(async () =>
            {
                await DataManager.Instance.SendData();
                Refresh();
            });

        public ICommand DeleteMediaCommand => new Command(async () =>
        {
            if (await App.PopUpOkCancelMsg("Cancellare tutte le foto?"))
            {
                DataManager.Instance.DeleteAllMedia();
                Refresh();
            }
        });
        /// <summary>
        /// After the user confirms, this resets the data in DataManager and then refreshes the
        /// counters.
        /// </summary>
        public ICommand DeleteQueueCommand => new Command(async () =>
        {
            if (await App.PopUpOkCancelMsg("Ripristinare i dati?", true))
            {
                DataManager.Instance.ResetData();
                Refresh();
            }
        });
        public ICommand RefreshCommand => new Command(Refresh);
        public ICommand DownloadAppCommand =>
            new Command(async () =>
            {
                var UsingLatestVersion = await AppDeviceInfo.IsUsingLatestImsVersion();

                // Only a true result from the version check shows the "already up to date" prompt.
                // Any other result asks the user to download the update.
                string msg = UsingLatestVersion == true ? "App aggiornata, scaricare comunque?" : "Scaricare l'aggiornamento?";
                if (await CurrentPage.DisplayAlert("Aggiornamento", msg, "Si", "No")) 
                    DependencyService.Get<IInstallationManager>().DownloadApk();
            });

        #endregion

        /// <summary>
        /// The flag is static, so the guard is shared by every instance. It stops re-entry when the
        /// SrvTest and SrvProd setters called below raise SrvChanged again.
        /// </summary>
        private static bool chkChanging = false;
        private void SrvChanged(bool fromChkTest, bool isTest)
        {
            if (chkChanging) return;

            try
            {
                chkChanging = true;
                SrvTest = isTest;
                SrvProd = !isTest;
                // Local data is deleted through the presenter before ClientConstants is pointed at
                // the new server.
                DeleteData();
                if (isTest)
                    ClientConstants.SetSrvTest();
                else
                    ClientConstants.SetSrvProd();
            }
            catch (Exception ex) { App.TrackError(ex); }
            finally { chkChanging = false; }
        }

        /// <summary>
        /// Builds a new list of the three selectable accuracy levels on each read.
        /// </summary>
        public List<EN_GPS_ACCURACY> GpsAccuracy
        {
            get
            {
                return new List<EN_GPS_ACCURACY>
                {
                    EN_GPS_ACCURACY.MEDIA,
                    EN_GPS_ACCURACY.ALTA,
                    EN_GPS_ACCURACY.MIGLIORE,
                };
            }
        }
        public EN_GPS_ACCURACY SelectedGpsAccuracy
        {
            get
            { return Preferences.Get("SelectedGpsAccuracy", EN_GPS_ACCURACY.ALTA.ToString()).ToEnum<EN_GPS_ACCURACY>(EN_GPS_ACCURACY.ALTA); }
            set
            {
                Preferences.Set("SelectedGpsAccuracy", value.ToString());
                OnPropertyChanged("SelectedGpsAccuracy");
            }
        }

        #endregion

        #region Propierties Actions
        public string Location
        {
            get { return _Location; }
            set { _Location = value; OnPropertyChanged(nameof(Location)); }
        }

        public string LocationTime
        {
            get { return _LocationTime; }
            set { _LocationTime = value; OnPropertyChanged(nameof(LocationTime)); }
        }

        public string DefaultSMS
        {
            // Returns null until a value has been saved.
            get { return Preferences.Get("DefaultSMS", null); }
            set 
            { 
                Preferences.Set("DefaultSMS", value);
                OnPropertyChanged(nameof(DefaultSMS)); 
            }
        }

        public int GpsInterval
        {
            // Falls back to App.DEFAULT_GPS_INTERVAL when no interval has been saved.
            get { return Preferences.Get("GpsInterval", App.DEFAULT_GPS_INTERVAL); }
            set
            {
                Preferences.Set("GpsInterval", value);
                OnPropertyChanged(nameof(GpsInterval));
            }
        }

        #endregion

        #region Actions
        /// <summary>
        /// Raises change notifications for the two computed counters. It then reads the location
        /// again, with the same formatting and the same fallback as the constructor.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(nameof(ConCounter));
            OnPropertyChanged(nameof(NfilesMedia));
            var loc = Xamarin.Forms.DependencyService.Get<ILocService>().GetLocation();
            if (loc != null)
            {
                Location = Math.Round(loc.Latitude, 3).ToString() + " " + Math.Round(loc.Longitude, 3).ToString();
                LocationTime = loc.Timestamp.ToLocalTime().ToString("HH:mm.ss");
            }
            else
            {
                Location = " no loc ";
                LocationTime = DateTime.Now.ToString("HH:mm.ss");
            }
        }

        /// <summary>
        /// GoBack, DeleteData and ResetBarcode only forward to the action presenter.
        /// </summary>
        public void GoBack()
        {
            _presenter.GoBack();
        }
        public void DeleteData()
        {
            _presenter.DeleteData();
        }
        public void ResetBarcode()
        {
            _presenter.ResetBarcode();
        }

        #endregion
    }
}
