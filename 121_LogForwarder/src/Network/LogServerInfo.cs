/*
 * Settings holder describing one syslog destination, read by Client. StrDestIp and Port give the
 * endpoint, Protocol picks UDP, TCP or STCP, ByPassRemoteCertificateChainErrors relaxes STCP chain
 * checks, and SyslogEnableProxy routes the connection through the configured proxy.
 */
using System;

// +++ Mentalis.org Proxy Socket Library +++
//
using Org.Mentalis.Network.ProxySocket;

namespace LogForwarder.Network
{
    public class LogServerInfo
    {
        public LogServerInfo()
        {
            
        }

        string _host;
        string _strBindIp;
        String _strDestIp;
        int _port;

        ConnectionType _protocol;

        bool _byPassRemoteCertificateChainErrors;

        bool _syslogEnableProxy;

        /// <summary>
        /// Host and StrBindIp are read here only by DebugDump; Client connects using StrDestIp.
        /// </summary>
        public string Host { get { return _host; } set { _host = value; } }
        public string StrBindIp { get { return _strBindIp; } set { _strBindIp = value; } }
        public string StrDestIp { get { return _strDestIp; } set { _strDestIp = value; } }
        public int Port { get { return _port; } set { _port = value; } }
        public ConnectionType Protocol { get { return _protocol; } set { _protocol = value; } }
        public bool ByPassRemoteCertificateChainErrors { get { return _byPassRemoteCertificateChainErrors; } set { _byPassRemoteCertificateChainErrors = value; } }
        public bool SyslogEnableProxy { get { return _syslogEnableProxy; } set { _syslogEnableProxy = value; } }

        /// <summary>
        /// Writes the settings to the debug log; SyslogEnableProxy is not included, and StrBindIp
        /// is labelled as the CM server IP.
        /// </summary>
        public void DebugDump()
        {
            Logger.Instance.DebugFormat("Syslog Server : {0}", Host);
            Logger.Instance.DebugFormat("Syslog server IP : {0}", StrDestIp);
            Logger.Instance.DebugFormat("connection port : {0}", Port);
            Logger.Instance.DebugFormat("ptotocol : {0}", Protocol);
            Logger.Instance.DebugFormat("CM server IP : {0}", StrBindIp);
            Logger.Instance.DebugFormat("ByPassRemoteCertificate : {0}", ByPassRemoteCertificateChainErrors);
        }
    }
}
