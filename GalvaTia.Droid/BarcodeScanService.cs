/*
 * Connects the app to hardware barcode scanners through broadcast intents. Init(Context) stores
 * the context and creates the shared SCANNER instance. Its Init picks the table entry for
 * App.MANUFACTORER, copies that entry's action and extra keys into the receiver's static fields,
 * subscribes to the receiver and calls Enable to register it and send any device configuration.
 * Each decoded scan arrives through the receiver's scanDataReceived event, releases the scan
 * trigger, is stored in static fields and raises ScanDataCollected. DisposeScanner, reached from
 * the receiver's Dispose, stops scanning and unregisters. Most state is static, so every instance
 * reads the same context, receiver and last scan.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(GalvaTia.Droid.BarcodeScanService))]
namespace GalvaTia.Droid
{
	class BarcodeScanService : IBarcodeScanService
	{
        /// <summary>
        /// This is set only by the static Init, and every method that registers or sends broadcasts
        /// uses it, so Init(Context) must have run first.
        /// </summary>
        static Context _context = null;
        /// <summary>
        /// This flag is per instance and guards UnregisterScan, so UnregisterReceiver is called
        /// only after RegisterReceiver succeeded.
        /// </summary>
        bool _bRegistered = false;

        /// <summary>
        /// A single receiver shared across instances, created in Init and passed to both
        /// RegisterReceiver and UnregisterReceiver.
        /// </summary>
        static BarcodeScanReceiver _broadcastReceiver = null;
       
        /// <summary>
        /// The instance built by the static Init; DisposeScanner and ScanDataReceived always go
        /// through it.
        /// </summary>
        public static BarcodeScanService SCANNER;

        /// <summary>
        /// One entry per scanner type, keyed by App.MANUFACTORER. Only the NEWLAND entry has
        /// non-empty start, stop and config actions and numeric settings. Only ZEBRA has a
        /// non-empty BASENAME, which Init and the DW methods put in front of each key.
        /// </summary>
        static readonly Dictionary<EN_MANUFACTORER, IntentClass>
            //BrodacastReceiver Barcode Services Parameters
            IntentDefs = new Dictionary<EN_MANUFACTORER, IntentClass>()
            {
               //Newland (nlscan) Scanning Service Intent Configuration
                { 
                    EN_MANUFACTORER.NEWLAND, new IntentClass()
                    {
                         INTENT_CATEGORY = Intent.CategoryDefault
                       , INTENT_REGISTER_SCAN = "nlscan.action.SCANNER_RESULT"
                       , DATA_STRING_TAG1 = "SCAN_BARCODE1"
                       , DATA_STRING_TAG2 = "SCAN_BARCODE2"
                       , LABEL_TYPE_TAG = "SCAN_BARCODE_TYPE"

                       , INTENT_START_SCAN = "nlscan.action.SCANNER_TRIG"
                       , INTENT_STOP_SCAN = "nlscan.action.STOP_SCAN"
                       , INTENT_CONFIG_SCAN = "ACTION_BAR_SCANCFG"
                       , SCAN_TIMEOUT = 3
                       , EXTRA_SCAN_MODE = 3
                       , EXTRA_SCAN_NOTY_SND = 1

                     }
                },


                //Motorola Scanning Service Intent Configuration
                {
                    EN_MANUFACTORER.ZEBRA, new IntentClass()
                    {
                        BASENAME  =  "com.motorolasolutions.emdk.datawedge"
                       , INTENT_CATEGORY = Intent.CategoryDefault
                       , INTENT_REGISTER_SCAN = "barcodescanner.RECVR"
                       , SOURCE_TAG = ".source" //=> This should be taken care of with intent_output_enabled in the ProfileConfiguration
                       , DATA_STRING_TAG1 = ".data_string"
                       , LABEL_TYPE_TAG = ".label_type"
                       , INTENT_START_SCAN = ""
                       , INTENT_STOP_SCAN = ""
                       , INTENT_CONFIG_SCAN = ""
                     }
                },

                //Honeywell VM Scanning Service Intent Configuration
                {
                    EN_MANUFACTORER.HONEYWELL, new IntentClass()
                    {
                        BASENAME = ""
                      , INTENT_CATEGORY = "com.sf.barcode.category"
                      , INTENT_REGISTER_SCAN = "com.android.server.scannerservice.broadcast"
                      , SOURCE_TAG = ""
                      , DATA_STRING_TAG1 = "m3scannerdata"
                      , LABEL_TYPE_TAG = "m3scanner_code_type"
                      , INTENT_START_SCAN = ""
                      , INTENT_STOP_SCAN = ""
                      , INTENT_CONFIG_SCAN = ""
                    }
                  },

                //Honeywell DC Scanning Service Intent Configuration
                {
                     EN_MANUFACTORER.M3MOBILE, new IntentClass()
                     {
                         BASENAME = "",
                         INTENT_CATEGORY = "com.sf.barcode.category"
                       , INTENT_REGISTER_SCAN = "com.android.server.scannerservice.broadcast"
                       , SOURCE_TAG = ""
                       , DATA_STRING_TAG1 = "m3scannerdata"
                       , LABEL_TYPE_TAG = "m3scanner_code_type"
                       , INTENT_START_SCAN = ""
                       , INTENT_STOP_SCAN = ""
                       , INTENT_CONFIG_SCAN = ""
                     }
                },

                //Unitech Scanning Service Intent Configuration
                {
                    EN_MANUFACTORER.UNITECH, new IntentClass()
                    {      
                         BASENAME = ""
                       , INTENT_REGISTER_SCAN = "com.android.server.scannerservice.broadcast"
                       , SOURCE_TAG = ".source"
                       , DATA_STRING_TAG1 = ".data_string"
                       , LABEL_TYPE_TAG = ".label_type"
                       , INTENT_START_SCAN = ""
                       , INTENT_STOP_SCAN = ""
                       , INTENT_CONFIG_SCAN = ""
                     }
                },

                {
                    EN_MANUFACTORER.UROVO, new IntentClass()
                    {

                        BASENAME = ""
                        , INTENT_REGISTER_SCAN = "android.intent.ACTION_DECODE_DATA"
                        , SOURCE_TAG = ""
                        , DATA_STRING_TAG1 = "barcode_string"
                        , LABEL_TYPE_TAG = ".label_type"
                        , INTENT_START_SCAN = ""
                        , INTENT_STOP_SCAN = ""
                        , INTENT_CONFIG_SCAN = ""
                    } }
            };

        /// <summary>
        /// Returns null when the current manufacturer has no entry in the table.
        /// </summary>
        public String ScanIntentCategory
        {
            get {
                return IntentDefs.ContainsKey(App.MANUFACTORER) ? IntentDefs[App.MANUFACTORER].INTENT_CATEGORY : null;       
            }
        }

        private String PackageName
        {
            get { 
                return _context.PackageName; 
            }
        }

        /// <summary>
        /// The last scan's text and type and the ready flag live in static fields, so every
        /// instance reports the same values.
        /// </summary>
        static string _DataReceived = null;
        public string DataReceived
        {
            get { return _DataReceived; }
            set { _DataReceived = value; }
        }
        static bool _IsReaderReady = false;
        public bool IsReaderReady
        {
            get { return _IsReaderReady; }
            set { _IsReaderReady = value; }
        }

        static string _BarcodeType = null;
        public string BarcodeType
        {
            get { return _BarcodeType; }
            set { _BarcodeType = value; }
        }

        /// <summary>
        /// Assigning the property replaces all subscribers instead of adding one; the event fires
        /// with the property name "Data" after each scan.
        /// </summary>
        public static event PropertyChangedEventHandler _ScanDataCollected;
        public PropertyChangedEventHandler ScanDataCollected
        {
            get { return _ScanDataCollected; }
            set { _ScanDataCollected = value; }
        }

        /// <summary>
        /// This must run before anything else here: it stores the context used by every broadcast,
        /// builds the SCANNER singleton and runs that instance's setup.
        /// </summary>
        public static void Init(Context context)
        {
            _context = context;
            BarcodeScanService.SCANNER = new BarcodeScanService();
            BarcodeScanService.SCANNER.Init();
        }

        /// <summary>
        /// The scan is stored on the shared instance before the event is raised, so handlers that
        /// read DataReceived and BarcodeType see the new values.
        /// </summary>
        void ScanDataReceived(StatusEventArgs data)
        {
            BarcodeScanService.SCANNER.DataReceived = data.Data;
            BarcodeScanService.SCANNER.BarcodeType = data.BarcodeType;

            _ScanDataCollected?.Invoke(this, new PropertyChangedEventArgs("Data"));
        }

        public void Init()
        {
            try
            {
                SetDeviceScanConfigType();

                // Without an entry no receiver is created and Enable is not called, so
                // IsReaderReady keeps its previous value.
                if (!BarcodeScanService.IntentDefs.ContainsKey(App.MANUFACTORER))
                    return;

                IntentClass oIntDef = BarcodeScanService.IntentDefs[App.MANUFACTORER];

                // The receiver reads these static keys on every intent, so they are set before the
                // receiver exists. Example: for ZEBRA, DATA_STRING_TAG becomes BASENAME followed
                // by .data_string.
                BarcodeScanReceiver.IntentAction = oIntDef.INTENT_REGISTER_SCAN;
                BarcodeScanReceiver.SCAN_STATE = oIntDef.SCAN_STATE;
                BarcodeScanReceiver.DATA_STRING_TAG = oIntDef.BASENAME + oIntDef.DATA_STRING_TAG1;
                BarcodeScanReceiver.LABEL_TYPE_TAG = oIntDef.BASENAME + oIntDef.LABEL_TYPE_TAG;
                BarcodeScanReceiver.SOURCE_TAG = oIntDef.BASENAME + oIntDef.SOURCE_TAG;

                BarcodeScanService._broadcastReceiver = new BarcodeScanReceiver();
                // StopScan runs first so the trigger is released as soon as data arrives; it only
                // broadcasts for entries that have a stop action.
                BarcodeScanService._broadcastReceiver.scanDataReceived += (object s, StatusEventArgs scanData) =>
                {
                    StopScan();
                    ScanDataReceived(scanData);
                };

                Enable();
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        public void SetDeviceScanConfigType()
        {
            return;
        }

        public void Enable()
        {
            try
            {
                // Enable needs both the receiver from Init and the context from Init(Context);
                // without them nothing is registered or configured.
                if (_broadcastReceiver != null && _context != null)
                {
                    RegisterScan();
                    ConfigScan();
                }

                _IsReaderReady = true;
            }
            catch (Exception ex)
            {
                _IsReaderReady = false;
                App.TrackError(ex);
            }
        }

        void RegisterScan()
        {
            try
            {
                // A missing table entry throws here; the catch only tracks the error, and
                // _bRegistered stays false.
                var filter = new IntentFilter(IntentDefs[App.MANUFACTORER].INTENT_REGISTER_SCAN); //=> Used when you want to handle the scan data

                // App.ManualScanCat wins when it is set and differs from the entry's category;
                // otherwise the entry's own category is added when present. Example: the UNITECH
                // and UROVO entries define no category, so with no manual category nothing is
                // added.
                if (!String.IsNullOrWhiteSpace(App.ManualScanCat) && !App.ManualScanCat.Equals(IntentDefs[App.MANUFACTORER].INTENT_CATEGORY))
                    filter.AddCategory(App.ManualScanCat);
                else if (!String.IsNullOrWhiteSpace(IntentDefs[App.MANUFACTORER].INTENT_CATEGORY))
                    filter.AddCategory(IntentDefs[App.MANUFACTORER].INTENT_CATEGORY);

                _context.RegisterReceiver(_broadcastReceiver, filter);

                _bRegistered = true;
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        /// <summary>
        /// Called from the receiver's Dispose; it does nothing until Init(Context) has created
        /// SCANNER.
        /// </summary>
        public static void DisposeScanner()
        {
            try
            {
                if (SCANNER != null)
                {
                    SCANNER.StopScan();
                    SCANNER.UnregisterScan();
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }
        void UnregisterScan()
        {
            // The flags are cleared even when nothing was registered, so a second call skips
            // UnregisterReceiver.
            if (_bRegistered)
                _context.UnregisterReceiver(_broadcastReceiver);
            _bRegistered = false;
            _IsReaderReady = false;
        }
        void ConfigScan() {

            try
            {
                // Only the NEWLAND entry has a config action, so only it gets the settings
                // broadcast. Each numeric extra is added only when its table value is set, and ??
                // 0 just unwraps the nullable.
                var oIntDef = BarcodeScanService.IntentDefs[App.MANUFACTORER];

                //Handset Barcode Services' Settings for Scanner
                if (!String.IsNullOrWhiteSpace(oIntDef.INTENT_CONFIG_SCAN))
                {
                    var intent = new Intent(oIntDef.INTENT_CONFIG_SCAN);

                    if (oIntDef.EXTRA_SCAN_MODE != null)
                        intent.PutExtra("EXTRA_SCAN_MODE", oIntDef.EXTRA_SCAN_MODE ?? 0);

                    if (oIntDef.EXTRA_SCAN_NOTY_SND != null)
                        intent.PutExtra("EXTRA_SCAN_NOTY_SND", oIntDef.EXTRA_SCAN_NOTY_SND ?? 0);

                    if (oIntDef.SCAN_TIMEOUT != null)
                        intent.PutExtra("SCAN_TIMEOUT", oIntDef.SCAN_TIMEOUT ?? 0);

                    _context.SendBroadcast(intent);
                }
 
                // The service is enabled and the profile created before the configuration is sent.
                // The switch comes last, so the profile it activates is the configured one.
                if (App.MANUFACTORER == EN_MANUFACTORER.ZEBRA) {
                    EnableDW();

                    bool updated = Preferences.Get("datawedge_updated", false);

                    CreateDWProfile();
                    UpdateDWProfile();

                    // Records that the profile configuration was sent; the value is written again
                    // on every ZEBRA run.
                    Preferences.Set("datawedge_updated", true);

                    SwitchToDWProfile();
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        /// <summary>
        /// Does nothing for entries whose start action is blank, which in the table is every entry
        /// except NEWLAND. A missing entry throws and is only tracked.
        /// </summary>
        public void StartScan()
        {
            try
            {
                if (String.IsNullOrWhiteSpace(IntentDefs[App.MANUFACTORER].INTENT_START_SCAN))
                    return;

                var intent = new Intent(IntentDefs[App.MANUFACTORER].INTENT_START_SCAN);
                _context.SendBroadcast(intent);
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        /// <summary>
        /// Besides direct calls, this runs after every scan through the receiver subscription and
        /// during DisposeScanner.
        /// </summary>
        public void StopScan()
        {
            try
            {
                if (String.IsNullOrWhiteSpace(IntentDefs[App.MANUFACTORER].INTENT_STOP_SCAN))
                    return;

                var intent = new Intent(IntentDefs[App.MANUFACTORER].INTENT_STOP_SCAN);
                _context.SendBroadcast(intent);
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        /// <summary>
        /// Each DW action and extra name is BASENAME followed by a fixed .api suffix, so these
        /// methods depend on the ZEBRA entry's BASENAME.
        /// </summary>
        private void EnableDW()
        {
            Intent i = new Intent();
            i.SetAction($"{IntentDefs[App.MANUFACTORER].BASENAME}.api.ACTION");
            i.PutExtra($"{IntentDefs[App.MANUFACTORER].BASENAME}.api.ENABLE_DATAWEDGE", true);
            _context.SendBroadcast(i);
        }

        private void CreateDWProfile()
        {
            Intent i = new Intent();
            i.SetAction($"{IntentDefs[App.MANUFACTORER].BASENAME}.api.ACTION");
            // This profile name must match the one used in UpdateDWProfile and SwitchToDWProfile.
            i.PutExtra($"{IntentDefs[App.MANUFACTORER].BASENAME}.api.CREATE_PROFILE", "GalvaTia");
            _context.SendBroadcast(i);
        }

        /// <summary>
        /// /!\ UPDATE FUNCTION /!\
        /// Questa funzione imposta il comportamento dello scanner
        /// * Abilita lo scanner sul profilo specificato (PROFILE_ENABLED)
        /// * Associa il profilo a questa applicazione
        /// * Configura il comportamento dei barcode supportati (Mediante il plugin "BARCODE")
        /// * Configura il comportamento tramite intent (Mediante il plugin "INTENT")
        /// </summary>
        private void UpdateDWProfile()
        {
            string action = $"{IntentDefs[App.MANUFACTORER].BASENAME}.api.ACTION";
            string setConfigExtra = $"{IntentDefs[App.MANUFACTORER].BASENAME}.api.SET_CONFIG";

            // Set the new configuration
            Bundle profileConfig = new Bundle();
            profileConfig.PutString("PROFILE_NAME", "GalvaTia");

            //-> Enabling the profile to which this config bundle is passed <-
            profileConfig.PutString("PROFILE_ENABLED", "true");

            //tell dw to also modify other settings which are not in this bundle
            //IMP!!! Pass this as a string as a boolean is not being accepted by some devices
            profileConfig.PutString("CONFIG_MODE", "UPDATE");

            //Settings of BARCODE plugin
            Bundle barConfig = new Bundle();
            barConfig.PutString("PLUGIN_NAME", "BARCODE");
            barConfig.PutString("RESET_CONFIG", "true");

            Bundle propBar = new Bundle();
            /*** Barcode ON,  Laser scanner input enabled ***/
            propBar.PutString("scanner_input_enabled", "true");

            /*** Auto Laser/CCD/Linear?? (selection laser scanner decoder) ***/
            propBar.PutString("scanner_selection", "auto");

            /*** Decoders ON ***/
            propBar.PutString("decoder_ean8", "true");        //EAN8_8
            propBar.PutString("decoder_ean13", "true");        //EAN13_13
            propBar.PutString("decoder_code39", "true");       //CODE39_39
            propBar.PutString("decoder_code128", "true");      //CODE128_128
            propBar.PutString("decoder_upca", "true");         //UPCA_UPCA
            propBar.PutString("decoder_upce0", "true");        //UPCE0
            propBar.PutString("decoder_upce1", "true");        //UPCE1
            propBar.PutString("decoder_d2of5", "true");        //D2OF5_IND
            propBar.PutString("decoder_i2of5", "true");        //I2OF5_ITF
            propBar.PutString("decoder_aztec", "true");        //AZTEC_AZTEC (QR CODE)
            propBar.PutString("decoder_pdf417", "true");       //PDF417_PDF417
            propBar.PutString("decoder_qrcode", "true");       //QRCODE_QRCODE (2DSTD MATRIX)

            barConfig.PutBundle("PARAM_LIST", propBar);

            //Configurazione dei campi per decoder
            profileConfig.PutBundle("PLUGIN_CONFIG", barConfig);

            Bundle appConfig = new Bundle();
            appConfig.PutString("PACKAGE_NAME", PackageName);      //Associate the profile with third party application package name
            appConfig.PutStringArray("ACTIVITY_LIST", new string[] { "*" }); //Associate the profile with third party application activity list
            profileConfig.PutParcelableArray("APP_LIST", new Bundle[] { appConfig });

            // The first SET_CONFIG send carries the BARCODE plugin and the app association; each
            // send holds the configuration of one plugin.
            SendDataWedgeIntentWithExtra(action, setConfigExtra, profileConfig);

            //Enabling Inent Plugin
            profileConfig.Remove("PLUGIN_CONFIG");
            // The same bundle is reused for the second send with only PLUGIN_CONFIG swapped, so
            // the profile name, mode and APP_LIST are sent again together with the INTENT plugin.
            Bundle intentConfig = new Bundle();
            intentConfig.PutString("PLUGIN_NAME", "INTENT");
            intentConfig.PutString("RESET_CONFIG", "true");
            Bundle intentProps = new Bundle();
            intentProps.PutString("intent_output_enabled", "true");

            // This output action is the one RegisterScan filters on and the receiver compares
            // against, so decoded data reaches OnReceive.
            intentProps.PutString("intent_action", IntentDefs[App.MANUFACTORER].INTENT_REGISTER_SCAN);

            intentProps.PutString("intent_delivery", "2");
            intentConfig.PutBundle("PARAM_LIST", intentProps);
            profileConfig.PutBundle("PLUGIN_CONFIG", intentConfig);

            SendDataWedgeIntentWithExtra(action, setConfigExtra, profileConfig);
        }

        private void SwitchToDWProfile() {
            string action = $"{IntentDefs[App.MANUFACTORER].BASENAME}.api.ACTION";

            Intent i = new Intent();
            i.SetAction(action);
            i.PutExtra($"{IntentDefs[App.MANUFACTORER].BASENAME}.api.SWITCH_TO_PROFILE", "GalvaTia");
            _context.SendBroadcast(i);
        }

        /// <summary>
        /// Puts the whole bundle under one extra name and broadcasts it with the given action.
        /// </summary>
        private void SendDataWedgeIntentWithExtra(string action, string extra, Bundle cfg) {
                Intent i = new Intent();
                i.SetAction(action);
                i.PutExtra(extra, cfg);
                _context.SendBroadcast(i);
        }
	}
}
