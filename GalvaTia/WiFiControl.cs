/*
 * Label that shows ONLINE in light green only when Xamarin.Essentials reports internet access, and
 * OFFLINE in red for every other state, including local or constrained access. It is set at
 * construction and again on each connectivity change.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalvaTia
{
    /// <summary>
    /// Shows in the top bar whether the device is online, following the connectivity changes.
    /// </summary>
    public class WiFiControl : ContentView
    {
        readonly Label _label = new Label
        {
            FontSize = 10,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center
        };

        public WiFiControl()
        {
            Content = _label;
            Refresh(Connectivity.NetworkAccess);
            // The event can fire off the UI thread, so the label update runs on the main thread.
            Connectivity.ConnectivityChanged += (s, e) => Device.BeginInvokeOnMainThread(() => Refresh(e.NetworkAccess));
        }

        void Refresh(NetworkAccess access)
        {
            var online = access == NetworkAccess.Internet;
            _label.Text = online ? "ONLINE" : "OFFLINE";
            _label.TextColor = online ? Color.LightGreen : Color.Red;
        }
    }
}
