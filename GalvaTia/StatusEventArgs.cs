/*
 * Event data carrying a barcode's text and its type name, both fixed at construction and exposed
 * read-only.
 */
using System;

namespace GalvaTia
{
    public class StatusEventArgs : EventArgs
    {
        private string barcodeData;
        private string barcodeType;

        public StatusEventArgs(string dataIn, string barcodeTypeIn)
        {
            this.barcodeData = dataIn;
            this.barcodeType = barcodeTypeIn;
        }

        public string Data
        {
            get { return barcodeData; }
        }

        public string BarcodeType
        {
            get { return barcodeType; }
        }
    }
}
