/*
 * Abstract base for a proxy authentication step: it keeps the server socket, a buffer and a
 * received-byte count for subclasses, plus the callback passed to BeginAuthenticate.
 */
using System;
using System.Net.Sockets;
namespace Org.Mentalis.Network.ProxySocket.Authentication {
    internal abstract class AuthMethod {
        private byte[] m_Buffer;
        private System.Net.Sockets.Socket m_Server;
        protected HandShakeComplete CallBack;
        private int m_Received;
        public abstract void Authenticate();
        public abstract void BeginAuthenticate(HandShakeComplete callback);
        public AuthMethod(System.Net.Sockets.Socket server) {
            // Assigned through the property, so a null socket throws ArgumentNullException at
            // construction.
            Server = server;
        }
        protected System.Net.Sockets.Socket Server {
            get { return m_Server; }
            set {
                if (value == null) throw new ArgumentNullException();
                m_Server = value;
            }
        }
        protected byte[] Buffer {
            get { return m_Buffer; }
            set { m_Buffer = value; }
        }
        protected int Received {
            get { return m_Received; }
            set { m_Received = value; }
        }
    }
}
