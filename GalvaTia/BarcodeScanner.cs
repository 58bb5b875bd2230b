/*
 * Connects the platform barcode service obtained from Xamarin.Forms DependencyService to the
 * EventDataRead event. The constructor subscribes once to ScanDataCollected; on each notification
 * the handler reads the received text and type from the service and raises EventDataRead with a
 * new BarcodeModel. StartScan and StopScan only forward to the service.
 */
using System;


namespace GalvaTia
{
    public class BarcodeScanner
    {
        public event EventHandler<BarcodeReaderEventArgs> EventDataRead;
        public bool IsReaderInitialized { get; private set; }


        public BarcodeScanner()
        {
            try
            {
                // Barcode Reader
                //  Init underlying Barcode Reader
                var scanService = Xamarin.Forms.DependencyService.Get<IBarcodeScanService>();
                scanService.ScanDataCollected += (sender, e) =>
                {
                    var barcode = Xamarin.Forms.DependencyService.Get<IBarcodeScanService>().DataReceived;
                    var symbologyName = Xamarin.Forms.DependencyService.Get<IBarcodeScanService>().BarcodeType;

                    // TimeStamp and SymbologyType keep default values; Success follows from
                    // whether the text is blank.
                    var DecodeInfo = new BarcodeModel()
                    {
                        Data = barcode,
                        SymbologyName = symbologyName
                    };

                    EventDataRead?.Invoke(this, new BarcodeReaderEventArgs(DecodeInfo));
                };
                IsReaderInitialized = true;
            }
            catch (Exception ex)
            {
                // Failures are reported rather than rethrown, so construction completes with
                // IsReaderInitialized left false.
                App.TrackError(ex);
            }
        }

        public void StartScan()
        {
            Xamarin.Forms.DependencyService.Get<IBarcodeScanService>().StartScan();
        }

        public void StopScan()
        {
            Xamarin.Forms.DependencyService.Get<IBarcodeScanService>().StopScan();
        }

        private void scanService_OnStatusChanged(object sender, string e)
        {
        }

        private void scanService_OnScanDataCollected(object sender, StatusEventArgs e)
        {
        }
    }
}
