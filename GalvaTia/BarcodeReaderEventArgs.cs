/*
 * Carries one barcode read to event handlers.
 */
using System;

namespace GalvaTia
{
    public class BarcodeReaderEventArgs : EventArgs
    {
        public BarcodeModel BC;
        /// <summary>
        /// False when BC is null, sparing handlers a null check.
        /// </summary>
        public bool Success
        {
            get
            {
                return (BC != null) && (BC.Success);
            }
        }

        public BarcodeReaderEventArgs(BarcodeModel bc)
        {
            BC = bc;
        }
    }
}
