/*
 * UdpClient subclass that exposes the protected Active flag as IsActive. After Connect the flag is
 * true once a default remote endpoint is set, which does not mean the server answered.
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
    public class UdpClientEx : UdpClient
    {
        #region constructor
        public UdpClientEx() : base() { }
        public UdpClientEx(IPEndPoint ipe) : base(ipe) { }

        #endregion

        #region property

        public bool IsActive
        {
            get { return base.Active; }
        }
        #endregion
    }
}
