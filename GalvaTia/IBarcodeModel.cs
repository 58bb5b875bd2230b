/*
 * Contract for one scanned barcode: decoded text, symbology code and name, and scan time.
 */
using System;

namespace GalvaTia
{
    public interface IBarcodeModel
    {
        string Data { get; set; }
        uint SymbologyType { get; set; }
        string SymbologyName { get; set; }
        DateTime TimeStamp { get; set; }
    }
}
