/*
 * Holds one barcode read: decoded text, symbology, timestamp and an error message.
 */
using System;

namespace GalvaTia
{
    public class BarcodeModel : IBarcodeModel
    {
        public string Data { get; set; }
        public uint SymbologyType { get; set; }
        public string SymbologyName { get; set; }
        public DateTime TimeStamp { get; set; }

        public string ErrorMessage { get; set; }
        /// <summary>
        /// True only when Data has a non-whitespace character; ErrorMessage is not consulted.
        /// </summary>
        public bool Success
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Data);
            }
        }
    }
}
