/*
 * Reads network details: IP, SSID, IP address and a DevWifiInfo summary.
 */
using GalvaTia.Models;

namespace GalvaTia
{
    public interface INetworkService
    {
        string GetIP();
        string GetSSID();
        string GetIPAddress();
        DevWifiInfo GetWifiInfo();
    }
}
