/*
 * Supplies the shared salt string that starts every request, and binds ntohl from Ws2_32.dll to
 * reverse the byte order of 32-bit values.
 */
namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    using System.Runtime.InteropServices;
    using System.Net.Sockets;

    public class Helper
    {
        private static string m_secret = "IPC_SECRET_PLACEHOLDER";
        public static string Secret { get { return m_secret; } }

        public Helper()
        {
        }
        
        [DllImport("Ws2_32.dll")]
        public static extern uint ntohl(uint netlong);
    }
}
