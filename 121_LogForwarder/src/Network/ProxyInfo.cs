/*
 * Proxy settings passed from Client.loadProxySetting, which fills them from configuration, to
 * Client.UseProxySocket, which builds the socket. The constructor's defaults (disabled, no
 * protocol, empty strings, port 0) remain for any field loadProxySetting does not reach.
 */
using System;

// +++ Mentalis.org Proxy Socket Library +++
//
using Org.Mentalis.Network.ProxySocket;

namespace LogForwarder.Network
{
    public class ProxyInfo
    {
        public ProxyInfo()
        {
            EnableProxy = false;
            ProxyProtocol = ProxyTypes.None;
            ProxyServerAddress = string.Empty;
            ProxyPort = 0;
            ProxyUserName = string.Empty;
            ProxyPassword = string.Empty;
        }

        public bool EnableProxy{get;set;}
        public ProxyTypes ProxyProtocol { get; set; }
        public String ProxyServerAddress { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
    }
}
