/*
 * Reachability check that pings the given host once and returns true only on a success reply; any
 * exception, such as an unknown host, is swallowed and reported as false.
 */
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace LogForwarder.Network
{
    class Network
    {
        public static bool IsConnectedToInternet(string ip)
        {
            bool result = false;

            Ping p = new Ping();
            try
            {
                PingReply reply = p.Send(ip);
                if (reply.Status == IPStatus.Success)
                    return true;
            }
            catch
            {
            }

            return result;
        }
    }
}
