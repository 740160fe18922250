/*
 * TcpClient subclass that exposes the protected Active flag as IsActive, which Client uses to test
 * whether a connection was made through Connect. Active is not set when a socket is assigned
 * through the Client property, as Client does for proxy connections.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.TMCM.Utilities;

// +++ Mentalis.org Proxy Socket Library +++
//
using Org.Mentalis.Network.ProxySocket;

namespace LogForwarder.Network
{
    public class TcpClientEx : TcpClient
    {
        #region constructor
        public TcpClientEx() : base() { }
        public TcpClientEx(IPEndPoint ipe) : base(ipe) { }

        #endregion

        #region property

        public bool IsActive
        {
            get { return base.Active; }
        }
        #endregion
    }
}
