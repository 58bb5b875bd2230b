/*
 * Turns scanner broadcasts into scanDataReceived events carrying the barcode text and its label
 * type. The extra key names it reads are static fields. BarcodeScanService.Init overwrites them
 * from its table before it creates and registers the receiver. Disposing any instance also stops
 * and unregisters the shared scanner.
 */
using Android.Content;
using System;
using System.ComponentModel;

namespace GalvaTia.Droid
{
	[BroadcastReceiver]
	public class BarcodeScanReceiver : BroadcastReceiver
	{
        public event EventHandler<StatusEventArgs> OnScanDataCollected;
        public event EventHandler<string> OnStatusChanged;

        public static string SOURCE_TAG = "";
        public static string LABEL_TYPE_TAG = "";
        public static string DATA_STRING_TAG = "";
        public static string IntentAction = "barcodescanner.RECVR";
        public static string IntentCategory = Intent.CategoryDefault;
        public static string SCAN_STATE = null;

        /// <summary>
        /// This static event sits behind an instance property, so all instances share one handler
        /// list, and assigning the property replaces that list instead of adding to it.
        /// </summary>
        public static event PropertyChangedEventHandler _ScanDataCollected;
        public PropertyChangedEventHandler ScanDataCollected
        {
            get { return _ScanDataCollected; }
            set { _ScanDataCollected = value; }
        }

        public event EventHandler<StatusEventArgs> scanDataReceived;

        public override void OnReceive(Context context, Intent i)
		{
			try
			{
                // A null action throws here and ends in the catch, which forwards DataString just
                // as the non-matching branch does.
                if (i.Action.Equals(IntentAction))
                {
                    string data = "";
                    string labelType = "";
                    string source_tag = i.GetStringExtra(SOURCE_TAG);

                    // A missing source extra counts as the scanner, so table entries without a
                    // source key still deliver data.
                    if (source_tag == null)
                        source_tag = "scanner";

                    var scan_label = i.GetStringExtra(DATA_STRING_TAG);
                    int nLen = 0;

                    if (scan_label != null)
                        nLen = scan_label.Length;

                    string scan_state = SCAN_STATE != null ? i.GetStringExtra(SCAN_STATE) : "ok";

                    // Otherwise data and label type stay empty strings, yet the event below still
                    // fires.
                    if (source_tag.Equals("scanner") && scan_label != null && scan_label.Length > 0)
                    {
                        labelType = i.GetStringExtra(LABEL_TYPE_TAG);

                        if (labelType != null && labelType.Length > 0)
                        {
                            //If you customize the type you need to take this into account.
                            if (App.MANUFACTORER == EN_MANUFACTORER.ZEBRA && labelType.Length > 10)
                                labelType = labelType.Substring(11);
                        }
                        else
                            labelType = "Unknown";

                        data = scan_label;
                    }

                    scanDataReceived?.Invoke(this, new StatusEventArgs(dataIn: data, barcodeTypeIn: labelType));
                }
                else
                    scanDataReceived?.Invoke(this, new StatusEventArgs(dataIn: i.DataString, barcodeTypeIn: null));
            }
			catch (Exception ex)
			{
                scanDataReceived?.Invoke(this, new StatusEventArgs(dataIn: i.DataString, barcodeTypeIn: null));
				App.TrackError(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // This is a static call, so disposing any receiver stops and unregisters
            // BarcodeScanService.SCANNER.
            BarcodeScanService.DisposeScanner();

            base.Dispose(disposing);
        }
    }
}
