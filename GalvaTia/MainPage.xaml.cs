/*
 * Code-behind for the main page. Its two buttons start and stop scanning through App, and the
 * barcode handler only reads the success flag.
 */
using System;
using Xamarin.Forms;

namespace GalvaTia
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();

        }

        void BCREADER_EventDataRead(object sender, BarcodeReaderEventArgs e)
        {
            var success = e.Success;
        }

        private void StopButton_Clicked(object sender, EventArgs e)
        {
            App.StopScan();
        }

        private void ScanButton_Clicked(object sender, EventArgs e)
        {
            App.StartScan();
        }
    }
}
