/*
 * Probes whether a TCP endpoint accepts a connection in time, and finds this device's first IPv4
 * address.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace GalvaTia
{
    public static class Networking
    {
        public static async Task<Outcome<bool, Exception>> CheckSocketConnection(IPAddress ip, int port, int mSecTimeOut = 5000)
        {
            TcpClient _tcpClient = new TcpClient();
            try
            {
                // Wait returns true if the connect finishes within mSecTimeOut (5000 ms by
                // default) and false on timeout; a refused connection makes Wait throw into the
                // catches below.
                return await Task.Run(() =>
                    new Outcome<bool, Exception>(_tcpClient.ConnectAsync(ip, port).Wait(mSecTimeOut)));

            }
            catch (RemoteException ex)
            {
                return new Outcome<bool, Exception>(new Exception(ex.Message));
            }
            catch (Exception ex)
            {
                return new Outcome<bool, Exception>(new Exception(ex.Message));
            }
            finally
            {
                // This runs on every path, so the client is closed even when the connect timed out
                // and is still pending.
                if (_tcpClient != null)
                    _tcpClient.Close();
            }
        }


        public static async Task<IPAddress> GetNetworkIP()
        {
            try
            {
                var host = await Dns.GetHostAddressesAsync(Dns.GetHostName());
                if (host != null)
                {
                    foreach (var ip in host)
                    {
                        // Returns the first IPv4 entry among the host's addresses; null comes back
                        // when there is none or the lookup throws.
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return ip;
                        }
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                App.TrackError(e);
                return null;
            }
        }
    }
}
