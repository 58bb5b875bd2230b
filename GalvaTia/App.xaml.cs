/*
 * Sets up and runs the Xamarin.Forms application, and provides static helpers that the rest of the
 * app shares. The constructor runs these steps in order: it loads theme resources, detects the
 * device manufacturer, restores the saved server and session, prepares the media folder, and then
 * picks the Home or Login root page. OnStart starts App Center and creates the barcode scanner.
 * Each read from the scanner goes through GoDelivery and ParseBarcode, which check the login and
 * the delivery group in DataManager before they open or refresh a DeliveryPage. The helpers all
 * work through Application.Current.MainPage and the SessionManager and DataManager singletons.
 * Most of them catch their own exceptions, report them with TrackError, and return false, null or
 * an error Outcome instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GalvaTia.Helpers;
using GalvaTia.Models;
using GalvaTia.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Essentials;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace GalvaTia
{
    public partial class App : Application
    {
        /// <summary>
        /// Reasons a delivery could not be completed. NONE has no entry in DeliveryWarnings, so
        /// looking it up there misses.
        /// </summary>
        public enum EN_DEL_WARCODE
        {
            NONE,
            TC, //Trovato chiuso
            RF, //Rifiutato
            DR, // Destinazione non raggiungibile
            IS, //Indirizzo sbagliato
            AL, //Altro
            CA //cliente assente
        }


        /// <summary>
        /// Master switches checked first in every TrackError overload and in TrackActivity. When
        /// one is false, those methods return without sending anything.
        /// </summary>
        private static bool TRACK_ERROR = true;
        private static bool TRACK_ACTIVITY = true;

        /// <summary>
        /// Maps each warning code except NONE to the Italian label shown for it.
        /// </summary>
        public static Dictionary<EN_DEL_WARCODE, string> DeliveryWarnings = new Dictionary<EN_DEL_WARCODE, string>
        {
            {EN_DEL_WARCODE.TC, "Trovato chiuso"},
            {EN_DEL_WARCODE.RF, "Rifiutato" },
            {EN_DEL_WARCODE.DR, "Destinazione non raggiungibile" },
            {EN_DEL_WARCODE.IS, "Indirizzo sbagliato" },
            {EN_DEL_WARCODE.AL, "Altro"},
            {EN_DEL_WARCODE.CA, "Cliente Assente"}
        };







        /// <summary>
        /// Passed as the animate flag to every PushPopupAsync call in the popup helpers below.
        /// </summary>
        public static bool ANIMATE_NAV = true;
        public static bool ASK_PACK_CONFIRM = false;
        /// <summary>
        /// Folder name that CheckMedia hands to the platform file manager at startup.
        /// </summary>
        public static readonly string MediaFolder = "ZalvavoMedia";
        public static readonly int DEFAULT_GPS_INTERVAL = 30;
        /// <summary>
        /// Created and subscribed in OnStart and null before that, so StartScan, StopScan and
        /// OnSleep depend on OnStart having run.
        /// </summary>
        public static BarcodeScanner BC;

        /// <summary>
        /// Cached manufacturer; the value NULL means no device match has been stored yet.
        /// </summary>
        private static EN_MANUFACTORER _MANUFACTORER = EN_MANUFACTORER.NULL;
        /// <summary>
        /// Kept in platform Preferences, so it survives restarts. It reads as null until something
        /// sets it.
        /// </summary>
        public static string ManualScanCat { get => Preferences.Get("ManualScanCat", null); set => Preferences.Set("ManualScanCat", value); }

        /// <summary>
        /// Manufacturer names that GetManufactorer compares with DeviceInfo.Manufacturer, ignoring
        /// case.
        /// </summary>
        public const string ZebraManufactorer = "Zebra Technologies";
        public const string NewlandManufactorer = "Alps";
        public const string HoneywellManufactorer = "Honeywell";
        public const string ArchosManufactorer = "Archos";
        public const string OpticonManufactorer = "Opticon";
        public const string EmdoorManufactorer = "emdoor";
        public const string M3MobileManufactorer = "M3MOBILE";
        public const string UrovoManufactorer = "Urovo";

        //check manufactorer on start
        public static EN_MANUFACTORER MANUFACTORER
        {
            // Detects lazily. On a device that matches no known name, detection returns NULL
            // again, so every read repeats the lookup.
            get
            {
                if (_MANUFACTORER == EN_MANUFACTORER.NULL)
                    _MANUFACTORER = GetManufactorer();
                return _MANUFACTORER;
            }
            // The setter overwrites the cache with no check; setting NULL makes the next read
            // detect again.
            set => _MANUFACTORER = value;
        }

        /// <summary>
        /// Order matters here. Resources are filled before any page is built, so the pages can find
        /// their keys. The session is restored before IsUserLogged picks the root page.
        /// </summary>
        public App()
        {
            InitializeComponent();

            InitializeTheme();

            // Detects eagerly so the cache is already filled for later reads of MANUFACTORER.
            MANUFACTORER = GetManufactorer();

            RestoreLastSessionIfAvailable();

            CheckMedia();

            if (SessionManager.Instance.IsUserLogged)
                MainPage = new NavigationPage(new HomePage());
            else
                MainPage = new NavigationPage(new LoginPage());
        }

        /// <summary>
        /// App Center starts here with both Analytics and Crashes, which TrackActivity and
        /// TrackError report through. The scanner is created only now, and each read it makes is
        /// routed to BCREADER_EventDataRead.
        /// </summary>
        protected override void OnStart()
        {
            AppCenter.Start("android=00000000-0000-0000-0000-000000000000;",
                  typeof(Analytics), typeof(Crashes));
            BC = new BarcodeScanner();
            BC.EventDataRead += BCREADER_EventDataRead;
        }




        /// <summary>
        /// Scanning stops when the app goes to the background. OnResume does not restart it, so the
        /// scanner stays idle until StartScan is called again.
        /// </summary>
        protected override void OnSleep()
        {
            BC.StopScan();
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// When DeliveryPage is already on top, this handler drops the read. Otherwise it starts
        /// GoDelivery without awaiting it, so the handler returns at once and any error is caught
        /// and reported inside GoDelivery.
        /// </summary>
        private void BCREADER_EventDataRead(object sender, BarcodeReaderEventArgs e)
        {
            if (MainPage.Navigation.IsTheLastPage(typeof(DeliveryPage)))
                return;

            GoDelivery(e.BC.Data).ConfigureAwait(false);
        }

        /// <summary>
        /// Tests the device manufacturer against the known names in a fixed order, using
        /// culture-aware comparisons that ignore case. A name that only contains the upper-case
        /// substring checked below is still mapped to ZEBRA, and that test runs before the last
        /// exact match. An unknown name returns NULL. An exception is reported and also returns
        /// NULL.
        /// </summary>
        private static EN_MANUFACTORER GetManufactorer()
        {
            try
            {
                var manufacturer = DeviceInfo.Manufacturer;
                if (manufacturer.Equals(NewlandManufactorer, StringComparison.CurrentCultureIgnoreCase))
                    return EN_MANUFACTORER.NEWLAND;
                if (manufacturer.Equals(ZebraManufactorer, StringComparison.CurrentCultureIgnoreCase))
                    return EN_MANUFACTORER.ZEBRA;
                if (manufacturer.Equals(HoneywellManufactorer, StringComparison.CurrentCultureIgnoreCase))
                    return EN_MANUFACTORER.HONEYWELL;
                if (manufacturer.Equals(ArchosManufactorer, StringComparison.CurrentCultureIgnoreCase))
                    return EN_MANUFACTORER.ARCHOS;
                if (manufacturer.Equals(OpticonManufactorer, StringComparison.CurrentCultureIgnoreCase))
                    return EN_MANUFACTORER.OPTICON;
                if (manufacturer.Equals(EmdoorManufactorer, StringComparison.CurrentCultureIgnoreCase))
                    return EN_MANUFACTORER.EMDOOR;
                if (manufacturer.Equals(M3MobileManufactorer, StringComparison.CurrentCultureIgnoreCase))
                    return EN_MANUFACTORER.M3MOBILE;
                if (manufacturer.ToUpper().Contains("ZEBRA"))
                    return EN_MANUFACTORER.ZEBRA;
                if (manufacturer.Equals(UrovoManufactorer, StringComparison.CurrentCultureIgnoreCase))
                    return EN_MANUFACTORER.UROVO;
                return EN_MANUFACTORER.NULL;
            }
            catch (Exception e)
            {
                TrackError(e);
                return EN_MANUFACTORER.NULL;
            }
        }

        /// <summary>
        /// Fills Application.Resources under fixed keys: color hex strings from ColorUtility plus
        /// four styles. Any page that looks up these keys depends on this running before it is
        /// created. Renaming a key here breaks every lookup that still uses the old name.
        /// </summary>
        protected void InitializeTheme()
        {
            Resources["primaryTextColor"] = ColorUtility.PrimaryTextColorHex;
            Resources["primaryBackgroundColor"] = ColorUtility.PrimaryBackgroundColorHexString;

            Resources["PrimaryTitleColorHexString"] = ColorUtility.PrimaryTitleColorHexString;
            Resources["PrimaryTitleBackgroundColorHexString"] = ColorUtility.PrimaryTitleBackgroundColorHexString;

            Resources["secondaryTextColor"] = ColorUtility.SecondaryTextColorHex;
            Resources["secondaryBackgroundColor"] = ColorUtility.SecondaryBackgroundColorHexString;

            Resources["topBarTextColor"] = ColorUtility.TopBarTextColorHex;
            Resources["topBarBackgroundColor"] = ColorUtility.TopBarBackgroundColorHexString;

            Resources["popUpBackgroundColorHex"] = ColorUtility.PopUpBackgroundColorHex;

            Resources["deliveredColorHex"] = ColorUtility.DeliveredColorHex;
            Resources["notDeliveredColorHex"] = ColorUtility.NotDeliveredColorHex;
            Resources["toDeliverColorHex"] = ColorUtility.ToDeliverColorHex;
            Resources["deliveredDarkColorHex"] = ColorUtility.DeliveredDarkColorHex;
            Resources["notDeliveredDarkColorHex"] = ColorUtility.NotDeliveredDarkColorHex;
            Resources["toDeliverDarkColorHex"] = ColorUtility.ToDeliverDarkColorHex;

            Resources["smsColorHex"] = ColorUtility.SMSColorHex;
            Resources["signatureColorHex"] = ColorUtility.SignatureColorHex;
            Resources["noteColorHex"] = ColorUtility.NoteColorHex;
            Resources["mapColorHex"] = ColorUtility.MapColorHex;

            // Base button look: 60 units high, font size 12, corner radius 5, a 1-unit border,
            // black text, centered and expanding on both axes.
            var buttonBaseStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter {Property = Button.BorderColorProperty, Value = Color.FromHex(ColorUtility.ButtonBorderColorHex) },
                    new Setter {Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex(ColorUtility.ButtonBackgroundColorHex) },
                    new Setter {Property = Button.TextColorProperty, Value =  Color.Black},
                    new Setter {Property = Button.FontSizeProperty, Value = 12},
                    new Setter {Property = Button.CornerRadiusProperty, Value = 5},
                    new Setter{Property= VisualElement.HeightRequestProperty, Value=60 },
                    new Setter {Property = Button.BorderWidthProperty, Value = 1d},
                    new Setter {Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand},
                    new Setter {Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
                }
            };

            Resources["buttonBaseStyle"] = buttonBaseStyle;

            // Image buttons get a transparent background and border and 1 unit of padding, and
            // fill the space they are given.
            var imageButtonStyle = new Style(typeof(ImageButton))
            {
                Setters =
                {
                    new Setter {Property = ImageButton.BorderColorProperty, Value = Color.Transparent},
                    new Setter {Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent},
                    new Setter {Property = ImageButton.CornerRadiusProperty, Value = 5d},
                    new Setter {Property = ImageButton.BorderWidthProperty, Value = 0d},
                    new Setter {Property = ImageButton.PaddingProperty, Value = 1d},
                    new Setter {Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                    new Setter {Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand }
                }
            };

            Resources["imageButtonStyle"] = imageButtonStyle;

            // Frames have no shadow, a transparent border, corner radius 20 and padding 10. Their
            // background is taken from the secondary background color string.
            var frameStyle = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter {Property = Frame.HasShadowProperty, Value = false},
                    new Setter {Property = Frame.BorderColorProperty, Value = Color.Transparent},
                    new Setter {Property = VisualElement.BackgroundColorProperty, Value = ColorUtility.SecondaryBackgroundColorHexString},
                    new Setter {Property = Frame.CornerRadiusProperty, Value = 20},
                    new Setter {Property = Frame.PaddingProperty, Value = 10}
                }
            };
            Resources["frameStyle"] = frameStyle;

            var labelListStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value=14 }
                }
            };

            Resources["labelListStyle"] = labelListStyle;
        }

        /// <summary>
        /// Every step sits inside one try block. If any step throws, the error is reported and the
        /// constructor carries on with whatever state had been set up by then.
        /// </summary>
        public void RestoreLastSessionIfAvailable()
        {
            try
            {
                // The saved server choice is applied before the last session is loaded against it;
                // with no choice saved, the production server is used.
                if (SessionManager.Instance.IsSrvTest == true)
                {
                    ClientConstants.SetSrvTest();
                }
                else
                {
                    ClientConstants.SetSrvProd();
                }

                // The session must be loaded before DataManager is created, so the new DataManager
                // instance is built on top of the restored session.
                SessionManager.Instance.GetLastSession();
                DataManager.NewIstance();
            }
            catch (Exception e)
            {
                TrackError(e);
            }
        }

        /// <summary>
        /// Asks the platform file manager to recreate the folder named by MediaFolder, passing the
        /// number 14 through unchanged.
        /// </summary>
        private void CheckMedia()
        {
            DependencyService.Get<IFileManager>().RecreateMediaFolder(MediaFolder, 14);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and it never throws to them; every
        /// exception is caught and reported here. If deliveries are still queued to send
        /// (TotDeliveryToSend &gt; 0), a stronger warning is shown. If the user confirms, the user
        /// data is cleared and GoHome rebuilds the root page from the new login state.
        /// </summary>
        public static async void Logout()
        {
            try
            {
                if (!SessionManager.Instance.IsUserLogged)
                    return;

                if (DataManager.Instance.TotDeliveryToSend > 0)
                {
                    if (!await PopUpOkCancelMsg("Attenzione! Ci sono ancora consegne in coda. Continuare con il logout?"))
                        return;
                }
                else
                {
                    if (!await PopUpOkCancelMsg("Continuare con il logout?"))
                        return;
                }

                SessionManager.Instance.CleanUserData();
                GoHome();
            }
            catch (Exception e)
            {
                TrackError(e);
            }
        }

        /// <summary>
        /// Replaces MainPage with a new NavigationPage, which drops the whole current navigation
        /// stack. MainPage must already be a NavigationPage; if the cast fails, the error is
        /// reported and nothing changes.
        /// </summary>
        public static void GoHome()
        {
            try
            {
                var c = ((NavigationPage)Current.MainPage).RootPage;
                if (SessionManager.Instance.IsUserLogged)
                    Current.MainPage = new NavigationPage(new HomePage());
                else
                    Current.MainPage = new NavigationPage(new LoginPage());
            }
            catch (Exception e)
            {
                TrackError(e);
            }
        }

        /// <summary>
        /// Returns false with no popup when there is no model or no photo path. The second
        /// constructor argument is true only when ComState is NULL. The result is the popup page's
        /// Result, awaited after it is pushed.
        /// </summary>
        public static async Task<bool> PopUpImage(PackingViewModel pm, string description = null)
        {
            try
            {
                if (pm == null || string.IsNullOrWhiteSpace(pm.PhotoPath))
                    return false;
                var page = new PopUpImage(pm, pm.ComState == EN_COM_STATE.NULL, description);
                await PopupNavigation.Instance.PushAsync(page);
                return await page.Result;
            }
            catch (Exception e)
            {
                TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Result contract: null for a blank barcode. Otherwise an Outcome that carries either the
        /// parsed array, where [0] is the group key and [1] is the delivery code, or an error of
        /// type invalidUser, notFound, anotherGroup or generic. When showpopup is false, the error
        /// messages are not shown. Example: the current group is "G1" and the barcode parses to
        /// ["G2","D5"]. That gives an anotherGroup error. With no group selected, "G2" becomes the
        /// current group and the call succeeds.
        /// </summary>
        public static async Task<Outcome<string[], BarcodeException>> ParseBarcode(string barcode, bool showpopup = true)
        {
            if (string.IsNullOrWhiteSpace(barcode))
                return null;

            try
            {
                if (!SessionManager.Instance.IsUserLogged)
                {
                    if (showpopup)
                        await PopUpErrMsg("Impossibile aprire! Effettuare il login!");
                    return new Outcome<string[], BarcodeException>(new BarcodeException(BarcodeException.Types.invalidUser));
                }
                var parse = DataManager.Instance.GetGroupAndDelivery(barcode);
                if (parse == null)
                {
                    if (showpopup)
                        await PopUpErrMsg("Non trovato!");
                    return new Outcome<string[], BarcodeException>(new BarcodeException(BarcodeException.Types.notFound));
                }


                // An empty array skips this block and comes back as a success with no elements. A
                // code from the current group also skips it and succeeds.
                if (parse == null || (parse.Length > 0 && parse[0] != DataManager.Instance.CurrentDeliveryGroupKey))
                {
                    if (DataManager.Instance.CurrentDeliveryGroupKey == null)
                    {
                        // Selecting a group happens only when none is current. If
                        // SetCurrentDeliveryGroup returns false, the result is a generic error
                        // with no popup.
                        if (DataManager.Instance.SetCurrentDeliveryGroup(parse[0]))
                            return new Outcome<string[], BarcodeException>(parse);
                        else
                            return new Outcome<string[], BarcodeException>(new BarcodeException(BarcodeException.Types.generic));

                    }
                    else
                    {
                        if (showpopup)
                            await PopUpErrMsg("Attenzione! Il pacco appartiene al giro: " + parse[0]);
                        return new Outcome<string[], BarcodeException>(new BarcodeException(BarcodeException.Types.anotherGroup));
                    }
                }


                return new Outcome<string[], BarcodeException>(parse);
            }
            catch (Exception e)
            {
                TrackError(e);
                return new Outcome<string[], BarcodeException>(new BarcodeException(BarcodeException.Types.generic, e.Message));
            }
        }

        /// <summary>
        /// Entry point for a scanned package code. A DeliveryPage is opened or refreshed only when
        /// parsing succeeds with at least two elements. Any other outcome ends here quietly, apart
        /// from the popups ParseBarcode may already have shown. Those popups are turned off while a
        /// DeliveryPage is on top.
        /// </summary>
        public static async Task GoDelivery(string codCollo)
        {
            try
            {
                bool bDeliveryPage = Current.MainPage.Navigation.IsTheLastPage(typeof(DeliveryPage));
                bool bDeliveryListPage = Current.MainPage.Navigation.IsTheLastPage(typeof(DeliveryListPage));

                var parse = await ParseBarcode(codCollo, !bDeliveryPage);

                if (parse != null && parse.Event == OutcomeEvents.success && parse.Element != null && parse.Element.Length > 1)
                {
                    //se sono dentro la pagina, chiamo il metodo aggiorna
                    if (bDeliveryPage)
                    {
                        // On an open DeliveryPage, the package must belong to the delivery being
                        // shown. If it does not, this error popup appears even though
                        // ParseBarcode's own popups were turned off.
                        if (!DataManager.Instance.CurrentDeliveryCode.Equals(parse.Element[1]))
                        {
                            await PopUpErrMsg("ATTENZIONE: Collo non appartenente a questa consegna");
                            return;
                        }

                        (Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 1] as DeliveryPage).LoadDeliveryForConfirmation(parse.Element[0], parse.Element[1], codCollo);
                    }
                    //altrimenti apro una nuova pagina
                    else
                    {
                        // When no DeliveryPage is on top, a new one is built for the group and
                        // delivery and pushed with PushSingleAsync.
                        var dp = new DeliveryPage(parse.Element[0], parse.Element[1]);
                        await Current.MainPage.Navigation.PushSingleAsync(dp);
                    }
                }
            }
            catch (Exception e)
            {
                TrackError(e);
            }
        }

        /// <summary>
        /// Every popup helper follows the same pattern: build a page, push it as a popup on
        /// MainPage's navigation, then await the page's Result. The helpers differ only in the
        /// arguments passed to PopUpMsg.
        /// </summary>
        public static async Task<bool> PopUpMsg(string message)
        {
            var nav = Application.Current.MainPage.Navigation;
            var page = new PopUpMsg(message, false);
            await nav.PushPopupAsync(page, ANIMATE_NAV);
            return await page.Result;
        }

        /// <summary>
        /// Returns the user's choice. Logout and CheckGps use it as their confirmation step, and
        /// the warning flag is passed straight through to the page.
        /// </summary>
        public static async Task<bool> PopUpOkCancelMsg(string message, bool warning = false)
        {
            var nav = Application.Current.MainPage.Navigation;
            var page = new PopUpMsg(message, true, warning, true);
            await nav.PushPopupAsync(page, ANIMATE_NAV);
            return await page.Result;
        }

        /// <summary>
        /// Same as the single-argument error popup, but it also passes a title.
        /// </summary>
        public static async Task<bool> PopUpErrMsg(string title, string message)
        {
            var nav = Application.Current.MainPage.Navigation;
            var page = new PopUpMsg(message, false, true, title: title);
            await nav.PushPopupAsync(page, ANIMATE_NAV);
            return await page.Result;
        }

        public static async Task<bool> PopUpErrMsg(string message)
        {
            var nav = Application.Current.MainPage.Navigation;
            var page = new PopUpMsg(message, false, true);
            await nav.PushPopupAsync(page, ANIMATE_NAV);
            return await page.Result;
        }

        /// <summary>
        /// The login popup opens with the username of the current session filled in. The awaited
        /// result tells whether the login went through.
        /// </summary>
        public static async Task<bool> OpenPopUpLogin(string message)
        {
            var nav = Application.Current.MainPage.Navigation;
            var page = new PopUpLogin(message, SessionManager.Instance.Username, true);
            await nav.PushPopupAsync(page, ANIMATE_NAV);
            return await page.Result;
        }

        /// <summary>
        /// With no network access, this returns a nointernet error without calling the server. If a
        /// login popup is already open, it returns false so that no second popup opens. Only a
        /// successful response whose element reports Success false counts as an expired token.
        /// Every other response returns true.
        /// </summary>
        public static async Task<Outcome<bool, LoginException>> CheckToken(bool logoutIfExpired)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                return new Outcome<bool, LoginException>(new LoginException(LoginException.Types.nointernet));

            try
            {
                var response = await RemoteDataManager.Instance.LoginDataService.CheckToken();

                if (PopUpLogin.IsOpen)
                    return new Outcome<bool, LoginException>(false);

                if (response.Event == OutcomeEvents.success && response.Element != null && !response.Element.Success)
                {
                    // When the user does not log in again through the popup and logoutIfExpired is
                    // set, the session is cleared and the root page is rebuilt. Either way the
                    // method returns false.
                    if (!await OpenPopUpLogin("Token scaduto!") && logoutIfExpired)
                    {
                        SessionManager.Instance.CleanUserData();
                        GoHome();
                    }

                    return new Outcome<bool, LoginException>(false);
                }
                else
                    return new Outcome<bool, LoginException>(true);
            }
            catch (Exception e)
            {
                TrackError(e);
                return new Outcome<bool, LoginException>(new LoginException(LoginException.Types.generic, e.Message));
            }
        }

        /// <summary>
        /// Passes straight through to the scanner created in OnStart.
        /// </summary>
        public static void StartScan()
        {
            BC.StartScan();
        }

        public static void StopScan()
        {
            BC.StopScan();
        }

        #region gps

        /// <summary>
        /// Asks the platform location service whether GPS hardware is available. Any exception is
        /// reported and counted as unavailable.
        /// </summary>
        public static bool IsGpsEnabled()
        {
            try
            {
                return DependencyService.Get<ILocService>().IsGpsAvailable();
            }
            catch (Exception e)
            {
                TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Any exception during the permission check is reported and returns false.
        /// </summary>
        public static async Task<bool> IsGpsPermissionsEnabled()
        {
            try
            {
                return await DevicePermissions.GpsPermissionsGranted();
            }
            catch (Exception e)
            {
                TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// The GPS hardware check comes before the permission check. When GPS is off, the settings
        /// screen opens only if the courier confirms, or always when skipAlert is set, because
        /// openSettings then stays true.
        /// </summary>
        public static async Task<bool> CheckGps(bool skipAlert = false)
        {
            // Stays false on any exception, so callers should treat only true as a usable GPS.
            bool gpsOk = false;
            try
            {
                //on some devices (android) if you try to access to gps provider without checking permission
                //the system will reject the request silently and the app will crash

                //search hardware device
                if (!IsGpsEnabled())
                {
                    var openSettings = true;
                    if (!skipAlert)
                        openSettings = await PopUpOkCancelMsg("Attenzione GPS disabilitato! Abilitare?", true);
                    // Opening the settings screen does not wait for the user. The permission check
                    // below runs right away, whatever the user does in settings.
                    if (openSettings)
                        DependencyService.Get<ILocService>().OpenSettings();
                }

                //search permission
                gpsOk = await DevicePermissions.CheckGpsPermissionsGranted();
                // With skipAlert set, a missing permission gives no popup and only the false
                // result.
                if (gpsOk == false && !skipAlert)
                    await PopUpErrMsg("Attenzione non si dispone dei permessi per rilevare la posizione!");

                return gpsOk;
            }
            catch (Exception e)
            {
                TrackError(e);
                return false;
            }
        }

        #endregion

        #region Sounds

        public static void PlaySuccess()
        {
            //scan and save success
            DependencyService.Get<IPlaySoundService>().PlaySuccess();
        }

        public static void PlayAlarm()
        {
            //incorrect code
            DependencyService.Get<IPlaySoundService>().PlayAlarm();
        }

        public static void PlayNotification()
        {
            //send ok
            DependencyService.Get<IPlaySoundService>().PlayNotification();
        }

        #endregion


        #region Track Errors
        /// <summary>
        /// The caller method, file and line are filled in at the call site by the caller-info
        /// attributes. The current vector, group and delivery codes are added from DataManager and
        /// may be null when none are selected. The whole body sits inside a catch that ignores
        /// failures, so reporting never throws into the caller; when anything fails, the report is
        /// simply lost.
        /// </summary>
        public static void TrackError(Exception e, [CallerMemberName] string callerMethod = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = -1)
        {
            try
            {
                if (!TRACK_ERROR || e == null)
                    return;

                Dictionary<string, string> dataErr = new Dictionary<string, string>
                {
                    { "CallerMethod", callerMethod },
                    { "CallerFilePath", filePath },
                    { "CallerLineNumber",  lineNumber.ToString() },
                    { "CurrentVectorCode",   DataManager.Instance.CurrentVectorCode},
                    { "CurrentDeliveryGroupKey", DataManager.Instance.CurrentDeliveryGroupKey},
                    { "CurrentDeliveryCode", DataManager.Instance.CurrentDeliveryCode }
                };

                Crashes.TrackError(e, dataErr);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The keys in data are added after the six fixed keys. A key that repeats one of them
        /// makes Add throw, and the whole report is dropped silently. A null data dictionary is
        /// allowed and adds nothing.
        /// </summary>
        public static void TrackError(Exception e, Dictionary<string, string> data, [CallerMemberName] string callerMethod = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = -1)
        {
            try
            {
                if (!TRACK_ERROR || e == null)
                    return;

                Dictionary<string, string> dataErr = new Dictionary<string, string>();
                dataErr.Add("CallerMethod", callerMethod);
                dataErr.Add("CallerFilePath", filePath);
                dataErr.Add("CallerLineNumber", lineNumber.ToString());


                dataErr.Add("CurrentVectorCode", DataManager.Instance.CurrentVectorCode);
                dataErr.Add("CurrentDeliveryGroupKey", DataManager.Instance.CurrentDeliveryGroupKey);
                dataErr.Add("CurrentDeliveryCode", DataManager.Instance.CurrentDeliveryCode);


                if (data != null)
                    data.ToList().ForEach(x => dataErr.Add(x.Key, x.Value));

                Crashes.TrackError(e, dataErr);

            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Same six fixed keys as the first overload, plus one caller-supplied pair whose value is
        /// stored through ToString.
        /// </summary>
        public static void TrackError(Exception e, string dataKey, object dataValue, [CallerMemberName] string callerMethod = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = -1)
        {
            try
            {
                if (!TRACK_ERROR || e == null)
                    return;

                var dataErr = new Dictionary<string, string>
                {
                    { "CallerMethod", callerMethod },
                    { "CallerFilePath", filePath },
                    { "CallerLineNumber",  lineNumber.ToString() },
                    { "CurrentVectorCode",   DataManager.Instance.CurrentVectorCode},
                    { "CurrentDeliveryGroupKey", DataManager.Instance.CurrentDeliveryGroupKey},
                    { "CurrentDeliveryCode", DataManager.Instance.CurrentDeliveryCode }
                };

                // A null dataValue throws here and the report is dropped. dataKey must also differ from
                // the fixed keys.
                dataErr.Add(dataKey, dataValue.ToString());

                Crashes.TrackError(e, dataErr);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends an Analytics event rather than a crash report, and has its own TRACK_ACTIVITY
        /// switch. The event carries the message, the active connection profiles joined with
        /// commas, the username or a "User not logged." placeholder, the current delivery codes and
        /// the device ID. Failures are ignored so that tracking never breaks the caller.
        /// </summary>
        public static void TrackActivity(string eventName, string message, [CallerMemberName] string callerMethod = null)
        {

            try
            {
                if (!TRACK_ACTIVITY)
                    return;

                // Joins the current connection profiles into one text value, for example
                // "WiFi,Cellular" when both are active.
                var currentConnectivityProfiles = string.Join(",", Connectivity.ConnectionProfiles.ToArray());

                var dataErr = new Dictionary<string, string>
                {
                    { "CallerMethod", callerMethod },
                    { "Message", message },
                    { "Active Connections", currentConnectivityProfiles},
                    { "Username", (SessionManager.Instance.UserData != null) ? SessionManager.Instance.UserData.Username : "User not logged."},
                    { "CurrentVectorCode",   DataManager.Instance.CurrentVectorCode},
                    { "CurrentDeliveryGroupKey", DataManager.Instance.CurrentDeliveryGroupKey},
                    { "CurrentDeliveryCode", DataManager.Instance.CurrentDeliveryCode },
                    { "User Guid",  SessionManager.DeviceID}
                };

                Analytics.TrackEvent(eventName, dataErr);

            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
