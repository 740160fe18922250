namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    using System.IO;
    using System;
    using System.Net;
    using System.Net.Sockets;


    /// <summary>
    /// Class IPC Client
    /// </summary>
    public class IPCClient
    {
        private string m_server = "127.0.0.1";
        public string Server { get { return m_server; } set { m_server = value; } }
        private int m_port;
        public int Port { get { return m_port; } set { m_port = value; } }

        private int m_RetryTimes = 3;

        private string m_ProcessorName = "";

        /// <summary>
        /// Constructor: IPCClient
        /// </summary>
        /// <param name="port"></param>
        public IPCClient(int port)
        {
            m_port = port;
        }

        /// <summary>
        /// Constructor: IPCClient
        /// </summary>
        /// <param name="server"></param>
        /// <param name="port"></param>
        public IPCClient(string server, int port)
        {
            m_server = server;
            m_port = port;
        }

        /// <summary>
        /// Constructor: IPCClient
        /// </summary>
        /// <param name="server"></param>
        /// <param name="port"></param>
        public IPCClient(string server, string strProcessorName, int port)
        {
            m_server = server;
            m_port = port;
            m_ProcessorName = strProcessorName;
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        /// <returns></returns>
        protected Socket Connect()
        {
            Socket sock = null;

            int i = 0;
            // Up to m_RetryTimes (3) attempts. Only SocketException causes a retry, and the last
            // one is rethrown; any other exception propagates at once.
            while( i < m_RetryTimes )
            {
				try
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(m_server);
					
                    // An IPv4 address is taken first, as IPCServer listens on IPv4 only.
                    IPAddress ipAddr = ( m_server == "127.0.0.1" ) ? IPAddress.Loopback
                        : Array.Find(hostEntry.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? hostEntry.AddressList[0];
                    IPEndPoint endpoint = new IPEndPoint(ipAddr, m_port);
                    sock = new Socket(ipAddr.AddressFamily,
                        SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    sock.Connect(endpoint);
                    // A socket that is not connected is dropped, and the break below ends the loop
                    // without a retry, so null is returned.
                    if (!sock.Connected)
                    {
                        // if not connected close this socket to prevent other operations
                        sock.Close();
                        sock = null;
                    }
                }
                catch (SocketException)
                {
                    sock = null;
                    if ( m_RetryTimes == (i+1) )
                        throw;
					else
					{
						i++;
						continue;
					}
                }
                break;            
            }

            return sock;
        }

        /// <summary>
        /// _sendAll
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="sock"></param>
        private void _sendAll(ref byte[] buffer, Socket sock)
        {
            int n = buffer.Length;
            while (n > 0)
            {
                // Send may take fewer bytes than asked; each pass continues from offset Length -
                // n.
                int k = sock.Send(buffer, buffer.Length - n, n,
                    SocketFlags.None);
                n -= k;
            }
        }

        /// <summary>
        /// _recvAll
        /// </summary>
        /// <param name="sock"></param>
        /// <returns></returns>
        private byte[] _recvAll(Socket sock)
        {
            // Reads until the peer closes its side (Receive returns 0), so the server must end the
            // reply that way. If nothing arrives, null is returned.
            byte[] result = null;
            int recv_c = 0;
            int n = 0;
            do
            {
                byte[] buf = new byte[64];
                n = sock.Receive(buf);
                if (n == 0)
                {
                    break;
                }
                recv_c += n;
                // The array grows by each chunk; reads of 64 and 10 bytes give 74.
                Array.Resize<byte>(ref result, recv_c);
                Array.Copy(buf, 0, result, recv_c - n, n);
            }
            while (n > 0);
            return result;
        }

        /// <summary>
        /// Send IPC cmd to target port
        /// </summary>
        /// <param name="buffer">buffer sent to target process</param>
        /// <returns>The return buffer from target process</returns>
        public byte[] Send(StreamBuffer buffer)
        {
            // using also accepts a null socket, and disposes a connected one after the exchange.
            using (Socket sock = Connect())
            {
				if ( sock != null )
				{
					// The full packet, length prefix included, is built before anything is sent.
					byte[] packet = buffer.MemStream.ToArray();
					_sendAll(ref packet, sock);

					byte[] retVal = _recvAll(sock);
					sock.Shutdown(SocketShutdown.Both);
					return retVal;
				}
				else
					return null;
            }
        }
    }
}
