/*
 * Accepts TCP connections on the loopback address at a given port and gives each one to an
 * IPCSession, passing OnMessage as its message callback. OnMessage forwards each request to the
 * handlers subscribed through the IPCResponseHandler event, which can set the response. Accepting
 * starts in the constructor and re-arms after every accepted connection until Stop or Dispose
 * closes the listening socket.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    /// <summary>
    /// A handler gets the parsed request and a ref response buffer, so it can fill or replace the
    /// response.
    /// </summary>
    public delegate void IPCResponseHandler(IPCBufferReader request, ref StreamBuffer response);

    public class IPCServer : IDisposable
    {
        const int BACKLOG = 100;

        public event IPCResponseHandler IPCResponseHandler
        {
            add
            {
                // The lock keeps concurrent subscribe and unsubscribe calls from losing a handler
                // during the delegate combine or remove.
                lock (this)
                    m_responseHandler += value;
            }

            remove
            {
                lock (this)
                    m_responseHandler -= value;
            }
        }

        Socket m_socket = null;
        IPCResponseHandler m_responseHandler = null;
        bool m_stop = false;
        
        public IPCServer(int port)
        {
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            IPEndPoint ep = new IPEndPoint(IPAddress.Loopback, port);
            m_socket.Bind(ep);
            m_socket.Listen(BACKLOG);
            m_socket.BeginAccept(new AsyncCallback(AcceptCallback), m_socket);
        }
        
        public void Stop()
        {
            Dispose();
        }
        
        public void Dispose()
        {
            // m_stop keeps Close from running twice. It also tells AcceptCallback to stop posting
            // new accepts.
            if (m_socket != null && m_stop == false)
            {
                m_socket.Close();
                m_stop = true;
            }
        }
        
        protected virtual void OnMessage(IPCBufferReader request, ref StreamBuffer response)
        {
            if (m_responseHandler != null)
                m_responseHandler(request, ref response);
        }

        public void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                try
                {
                    IPCSession session = new IPCSession(ar, new IPCResponseHandler(this.OnMessage));
                }
                catch (System.Net.Sockets.SocketException)
                {
                    // This client connection failed; keep accepting other connections
                }
                
                // Re-arming here keeps exactly one accept pending. Once the socket is closed, the
                // pending accept's callback ends in the ObjectDisposedException or SocketException
                // caught below.
                if (!m_stop)
                { // to accept next connection
                    m_socket.BeginAccept(new AsyncCallback(AcceptCallback), m_socket);
                }
            }
            catch (System.ObjectDisposedException)
            {
                // The ipc server socket closed, ignore
            }
            catch (System.Net.Sockets.SocketException)
            {
                // The ipc server socket closed, ignore
            }
        }
    }
    
    
}
