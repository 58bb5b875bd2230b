/*
 * Contract for a barcode reader that starts and stops scans, exposes the last data and type, and
 * raises ScanDataCollected.
 */
using System.ComponentModel;

namespace GalvaTia
{
    public interface IBarcodeScanService
    {
        PropertyChangedEventHandler ScanDataCollected { get; set; }
        string DataReceived { get; set; }
        string BarcodeType { get; set; }
        bool IsReaderReady { get; }
        void StartScan();
        void StopScan();
        string ScanIntentCategory { get; }
    }
}
