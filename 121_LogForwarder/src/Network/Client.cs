/*
 * Sends syslog messages to one server over UDP, plain TCP or TLS-wrapped TCP (STCP), optionally
 * through a SOCKS proxy. The constructor picks a UdpClientEx or TcpClientEx from
 * LogServerInfo.Protocol. Each Send formats "<PRI>text", calls CheckClientStatus to connect or
 * reconnect, encodes the string and passes the bytes to SendToSysLogServer. In proxy mode,
 * loadProxySetting and getProxyProtocol read the system configuration, and UseProxySocket builds a
 * ProxySocket. That socket is connected and installed as the Client of a new UdpClientEx or
 * TcpClientEx. For STCP, an SslStream is created lazily on the first write and checked by
 * App_CertificateValidation; the error path of CheckClientStatus discards it when it rebuilds the
 * TCP client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Reflection;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities;
using log4net;

// +++ Mentalis.org Proxy Socket Library +++
//
using Org.Mentalis.Network.ProxySocket;

namespace LogForwarder.Network
{
    public class Client : IDisposable
    {
        #region static fields
        /// <summary>
        /// Shared log4net logger; within this class only the STCP branch of SendToSysLogServer
        /// writes to it, and all other messages go through Logger.Instance.
        /// </summary>
        public static readonly ILog _log = LogManager.GetLogger(typeof(Client));
        public static bool _byPassRemoteCertificateChainErrors = false;
        /// <summary>
        /// Copied from LogServerInfo.SyslogEnableProxy in the constructor. It selects the proxy
        /// branch in CheckClientStatus and the extra connection check in both Send overloads. Later
        /// changes to LogServer do not update it.
        /// </summary>
        private bool _syslogEnableProxy;

        /// <summary>
        /// Read through LogServer on every access, so LogServer must be assigned before any member
        /// that switches on the connection type runs; the constructor assigns it first.
        /// </summary>
        public ConnectionType ConnectType
        {
            get { return LogServer.Protocol; }
        }

        LogServerInfo logServer;
        public LogServerInfo LogServer
        {
            get { return logServer; }
            set { logServer = value; }
        }

        /// <summary>
        /// Builds a new ProxySocket for the current connection type from the proxy settings and
        /// stores it in _socket without connecting it; callers connect it to the syslog server. UDP
        /// gets a datagram/UDP socket and every other type a stream/TCP socket. When configuration
        /// reports the proxy as disabled, no socket is built and whatever _socket already holds is
        /// returned, which is null if no proxy socket was built earlier.
        /// </summary>
        public ProxySocket UseProxySocket()
        {

            #region 设置代理信息
            ProxyInfo proxyInfo = new ProxyInfo();

            // loadProxySetting mutates proxyInfo in place; after a read failure it can leave
            // EnableProxy true with later fields still at their defaults, such as ProxyPort 0.
            loadProxySetting(ref proxyInfo);

            //如果启用,则必须先配置代理服务器地址和端口等信息
            if (proxyInfo.EnableProxy == true)
            {
                String strProxyServer = proxyInfo.ProxyServerAddress;
                int iProxyPort = proxyInfo.ProxyPort;
                if (ConnectType == ConnectionType.UDP)
                {
                _socket = new ProxySocket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // IPAddress.Parse accepts only a literal IP address, so a host name in the proxy
                // setting throws FormatException here.
                _socket.ProxyEndPoint = new IPEndPoint(IPAddress.Parse(strProxyServer), iProxyPort);
                // Credentials are skipped only for Socks4; for Socks5 or None they are copied even
                // when empty.
                if (proxyInfo.ProxyProtocol != ProxyTypes.Socks4)
                {
                    _socket.ProxyUser = proxyInfo.ProxyUserName;
                    _socket.ProxyPass = proxyInfo.ProxyPassword;
                }
                _socket.ProxyType = proxyInfo.ProxyProtocol;
                }
                else
                {
                    _socket = new ProxySocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    _socket.ProxyEndPoint = new IPEndPoint(IPAddress.Parse(strProxyServer), iProxyPort);
                    if (proxyInfo.ProxyProtocol != ProxyTypes.Socks4)
                    {
                        _socket.ProxyUser = proxyInfo.ProxyUserName;
                        _socket.ProxyPass = proxyInfo.ProxyPassword;
                    }
                    _socket.ProxyType = proxyInfo.ProxyProtocol;
                }

                Logger.Instance.DebugFormat("Proxy info EnableProxy:{0}, ProxyProtocol:{1}", proxyInfo.EnableProxy, proxyInfo.ProxyProtocol);
                // Only the user name is logged; the password is not written out.
                Logger.Instance.DebugFormat("ProxyUserName:{0}", proxyInfo.ProxyUserName);

            }
            else
            {
                Logger.Instance.Error("User want to sent log via proxy, but not enable proxy on proxy setting page.");
                return _socket;
            }
            #endregion

            return _socket;
        }
        /// <summary>
        /// Most recently built proxy socket; it is overwritten on each proxy reconnect and also
        /// becomes the Client of the current udpClient or tcpClient.
        /// </summary>
        ProxySocket _socket;

        #endregion

        #region fields
        /// <summary>
        /// The constructor creates exactly one of udpClient and tcpClient, chosen by ConnectType.
        /// The other stays null, and every path that touches a client first checks ConnectType.
        /// </summary>
        UdpClientEx udpClient = null;
        TcpClientEx tcpClient = null;
        /// <summary>
        /// Created on the first STCP write over tcpClient's stream and reused until the error path
        /// of CheckClientStatus or Dispose releases it.
        /// </summary>
        SslStream sslStream = null;
        bool isSecure = false;
        /// <summary>
        /// Configuration reader shared by loadProxySetting and getProxyProtocol; loadProxySetting
        /// reloads it from file on every call.
        /// </summary>
        SystemConfigurationXmlWrapper m_sysConfig = new AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper(true);

        #endregion

        #region constructor
        /// <summary>
        /// Stores the server description and creates the client matching its protocol; STCP gets a
        /// plain TcpClientEx here, and TLS is layered on at send time. An unrecognized protocol
        /// value also gets a TcpClientEx, but SendToSysLogServer writes nothing for it and returns
        /// 0.
        /// </summary>
        public Client(LogServerInfo logServerInfo)
        {
            LogServer = logServerInfo;

            switch (ConnectType)
            {
                case ConnectionType.UDP:
                    udpClient = new UdpClientEx();
                    break;
                case ConnectionType.TCP:
                    tcpClient = new TcpClientEx();
                    break;
                case ConnectionType.STCP:
                    tcpClient = new TcpClientEx();
                    isSecure = true;
                    break;
                default:
                    tcpClient = new TcpClientEx();
                    break;
            }
            _syslogEnableProxy = logServerInfo.SyslogEnableProxy;
        }


        #endregion

        #region property
        /// <summary>
        /// Reports the Active flag, which is set by the clients' own Connect calls and not by
        /// assigning a socket to Client. In proxy mode the Send overloads replace this value with
        /// Socket.Connected or the stream's CanWrite.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (ConnectType == ConnectionType.UDP)
                    return udpClient.IsActive;
                else
                    return tcpClient.IsActive;
            }
        }

        public int Port
        {
            get { return LogServer.Port; }

        }

        public string SysLogServerIp
        {
            get { return LogServer.StrDestIp; }
        }

        /// <summary>
        /// Read from LogServer each time App_CertificateValidation runs, so it follows the current
        /// LogServer object.
        /// </summary>
        public bool ByPassRemoteCertificateChainErrors
        {
            get { return LogServer.ByPassRemoteCertificateChainErrors; }
        }

        #endregion

        #region methods

        /// <summary>
        /// 检查Client是否已经连接到SysLog Server
        /// </summary>
        private void CheckClientStatus()
        {
            // Makes sure the current client is connected, creating or reconnecting it as needed.
            // Direct mode calls Connect only when Active is false. Proxy mode builds a fresh proxy
            // socket when the UDP socket reports not connected or the TCP stream is not writable.
            try
            {
                if (_syslogEnableProxy)
                {
                    // A newly constructed UdpClientEx owns an unconnected socket, so the first
                    // proxy-mode call for UDP takes this branch.
                    if (ConnectType == ConnectionType.UDP && !udpClient.Client.Connected)
                    {
                        _socket = UseProxySocket();
                        _socket.Connect(SysLogServerIp, Port);
                        Logger.Instance.DebugFormat("Use udp client,ProxyEndPoint:{0}, Is socket connected?{1}", _socket.ProxyEndPoint, _socket.Connected);

                        udpClient = new UdpClientEx()
                        {
                            Client = _socket
                        };
                    }

                        // On a TcpClientEx that has never connected, GetStream throws
                        // InvalidOperationException. The first proxy-mode TCP send therefore
                        // reaches its proxy connection through the catch block below rather than
                        // this branch.
                        if (ConnectType != ConnectionType.UDP && !tcpClient.GetStream().CanWrite)
                        {
                            _socket = UseProxySocket();
                            _socket.Connect(SysLogServerIp, Port);
                            Logger.Instance.DebugFormat("Use TCP/SSL/TLS client,ProxyEndPoint:{0}, Is socket connected?{1}", _socket.ProxyEndPoint, _socket.Connected);

                            tcpClient = new TcpClientEx()
                            {
                                Client = _socket
                            };
                        }
                }
                else
                {
                    // UdpClient.Connect only fixes the default remote endpoint for later Send
                    // calls and exchanges no packets, so success does not prove the server is
                    // reachable.
                    if (ConnectType == ConnectionType.UDP && !udpClient.IsActive)
                    {
                        udpClient.Connect(SysLogServerIp, Port);
                    }

                    if (ConnectType != ConnectionType.UDP && !tcpClient.IsActive)
                    {
                        // TcpClient.Connect blocks until the TCP handshake completes or throws
                        // SocketException, which the catch below handles.
                        tcpClient.Connect(SysLogServerIp, Port);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the checks or connects above discards the current client and
                // builds a new one once. An exception thrown while reconnecting here propagates to
                // Send, which logs and rethrows it.
                Logger.Instance.DebugFormat("CheckClientStatus failed: {0}", e.Message);
                Logger.Instance.DebugFormat("Connection Type = {0}, Server - {1}:{2}", ConnectType, SysLogServerIp, Port);

                if (ConnectType == ConnectionType.UDP)
                {
                    udpClient.Dispose();

                    if (_syslogEnableProxy)
                    {
                        _socket = UseProxySocket();
                        _socket.Connect(SysLogServerIp, Port);
                        udpClient = new UdpClientEx()
                        {
                            Client = _socket
                        };
                    }
                    else
                    {
                        udpClient = new UdpClientEx();
                        udpClient.Connect(SysLogServerIp, Port);
                    }

                }
                else
                {
                    // The SslStream wraps the old client's network stream, so it is disposed and
                    // nulled before that client goes away; the next STCP write then creates a new
                    // one and repeats the TLS handshake.
                    if (ConnectType == ConnectionType.STCP && sslStream != null)
                    {
                        sslStream.Dispose();
                        sslStream = null;
                    }
                    // A disposed TcpClient cannot connect again, so a fresh TcpClientEx is created
                    // below instead of reusing this one.
                    tcpClient.Dispose();

                    if (_syslogEnableProxy)
                    {
                        _socket = UseProxySocket();
                        _socket.Connect(SysLogServerIp, Port);

                        tcpClient = new TcpClientEx()
                        {
                            Client = _socket
                        };
                    }
                    else
                    {
                        tcpClient = new TcpClientEx();
                        tcpClient.Connect(SysLogServerIp, Port);
                    }

                }
            }
        }

        /// <summary>
        /// 发送Log到SysLog Server
        /// </summary>
        /// <param name="bytes">要发送的内容</param>
        /// <returns>发送成功的byte数</returns>
        private int SendToSysLogServer(ref byte[] bytes,int iLength)
        {
            // Writes the whole array on the transport chosen by ConnectType and returns the byte
            // count. That is UdpClient.Send's result for UDP, or bytes.Length after a write for
            // TCP and STCP. A stream reporting CanWrite false is skipped and 0 returned, as for
            // any other connection type.
            int iSentByte = 0;
            switch (ConnectType)
            {
                case ConnectionType.UDP:
                    iSentByte = udpClient.Send(bytes, bytes.Length);
                    break;
                case ConnectionType.TCP:
                    var stream = tcpClient.GetStream();
                    if (stream.CanWrite)
                    {
                        stream.Write(bytes, 0, bytes.Length);
                        iSentByte = bytes.Length;
                    }
                    break;
                case ConnectionType.STCP:
                    if (sslStream == null)
                    {
                        // leaveInnerStreamOpen is false, so disposing sslStream also closes
                        // tcpClient's network stream.
                        sslStream = new SslStream(tcpClient.GetStream(), false, new RemoteCertificateValidationCallback(App_CertificateValidation));
                        // SysLogServerIp is the expected host name, so a certificate issued for
                        // another name yields RemoteCertificateNameMismatch, which
                        // App_CertificateValidation rejects. No client certificates are offered,
                        // only TLS 1.1 and 1.2 are allowed, and revocation is checked.
                        sslStream.AuthenticateAsClient(SysLogServerIp, null, SslProtocols.Tls11 | SslProtocols.Tls12, true);
                    }
                    if (sslStream.CanWrite)
                    {
                        _log.DebugFormat("Sending Secure TCP Log");
                        sslStream.Write(bytes);
                        iSentByte = bytes.Length;

                        // Flushes after every message so it is pushed to the network stream before
                        // the method returns.
                        sslStream.Flush();
                    }
                    break;
            }

            return iSentByte;
        }
        /// <summary>
        /// Loads the certificate the user imported for the remote server from RemoteServer.cer in
        /// the LogForwarder App_Data folder under the install path read from system configuration.
        /// It uses its own configuration instance, so m_sysConfig is left untouched. A failure to
        /// load the file is logged and yields null, which the caller treats as no trusted
        /// certificate.
        /// </summary>
        private static X509Certificate2 GetUserImportCert()
        {
            SystemConfigurationXmlWrapper m_sysConfig = new SystemConfigurationXmlWrapper(true);
            m_sysConfig.LoadFromFile(string.Empty);
            string installDir = m_sysConfig.GetValueByParameterName("m_strTMS_InstallPath");
            string certPath = System.IO.Path.Combine(installDir, "WebUI\\WebApp\\App_Data\\LogForwarder\\");
            string certFilePath = System.IO.Path.Combine(certPath, "RemoteServer.cer");

            try
            {
                X509Certificate2 userImportCert = new X509Certificate2(certFilePath);
                return userImportCert;
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("Unable to read the default cert file {0}. Exception: {1}", certFilePath, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Accepts a certificate with no policy errors and rejects any result that includes a name
        /// mismatch or a missing certificate. For chain errors alone it accepts when
        /// ByPassRemoteCertificateChainErrors is set, and otherwise only when the SHA-1 thumbprint
        /// equals that of the imported RemoteServer.cer. For example, RemoteCertificateChainErrors
        /// together with RemoteCertificateNameMismatch is rejected even with the bypass on, because
        /// the mismatch test runs first.
        /// </summary>
        private bool App_CertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Logger.Instance.DebugFormat("*** SslPolicyErrors: {0} , is bypass remote certificate error :{1}", sslPolicyErrors.ToString(), ByPassRemoteCertificateChainErrors);

            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                // If a cert is fine - connection to hostname, time validity, and signing chain are all just fine
                Logger.Instance.Debug("The certificate from remote server is valid.");
                return true;
            }
            else if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch ||
                     (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                // This means connection to the address or something else is done - don't connect
                Logger.Instance.Info("The certificate from remote server is invalid.");
                return false;
            }
            else
            {
                // SslPolicyErrors defines only three flags, so reaching here means chain errors
                // alone; this false is returned if the chain test below is not met.
                bool validationResult = false;
                // Okay, now we are down to only cert chain is bad or cert expired

                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    // If a cert is self-signed, the chain status is going to say there is an unexpected root CA error
                    //  Most self-signed certs probably will fail on this
                    Logger.Instance.InfoFormat("The certificate from remote server has erro=RemoteCertificateChainError. Check further...");

                    if (ByPassRemoteCertificateChainErrors)
                    {
                        Logger.Instance.InfoFormat("The validation of certificate from remote server is valid(bypassed) because the ByPassRemoteCertificateChainErrors is true.");
                        validationResult = true;
                    }
                    else
                    {

                        // This is for self-signed cases - since it is self signed, not the same certificate object,
                        //  so we have to compare the Certificate (I prefer thumbprint compare, rather than compare bytes)
                        // We compare to the certificate you should have loaded (all apps to the same trust chain) and if they match, it's valid
                        X509Certificate2 userImportCert = GetUserImportCert();
                        // A thumbprint is a hash of the whole encoded certificate, so only the
                        // exact imported certificate matches, not merely one with the same
                        // subject.
                        if (userImportCert != null)
                        {
                            // Wraps the callback's X509Certificate so its Thumbprint can be
                            // compared in the same format as the imported one.
                            X509Certificate2 serverCert = new X509Certificate2(certificate);

                            validationResult = (userImportCert.Thumbprint == serverCert.Thumbprint);

                            if (validationResult)
                                Logger.Instance.DebugFormat("The certificate from remote server is valid because it is the same as the certificate user provided.");
                            else
                                Logger.Instance.InfoFormat("The certificate from remote server is invalid because it is not the same as the certificate user provided.");
                        }
                        else
                        {
                            Logger.Instance.Info("The certificate from remote server is invalid because there is no user-imported certificate to verify again.");
                            validationResult = false;
                        }
                    }
                }
                return validationResult;
            }
        }

        /// <summary>
        /// Formats the message as "&lt;PRI&gt;text", adding Environment.NewLine for TCP and STCP.
        /// It then connects if needed, encodes with the daemon-wide EnvironmentInfo encoding and
        /// sends. For Facility 1 and Level 5 over TCP the text becomes "&lt;13&gt;text" plus a line
        /// break. When the connection check fails, nothing is sent and the result carries 0 bytes
        /// with the formatted string.
        /// </summary>
        public syslogResultMsg Send(Message message)
        {
            int iSentByte = 0;
            EnvironmentInfo info = LogForwarderDaemon.ENVIRONMENT_INFO;
            Encoding c = info.EnCode;
            bool bIsConnect = false;
            // bIsConnect is still false at this point; the line only records the encoding and
            // connection type before connecting.
            Logger.Instance.DebugFormat("Syslog server connection status: {0} - encode : {1}, connection type : {2}", bIsConnect.ToString(), c.EncodingName, ConnectType.ToString());

            String strMsg = string.Format("<{0}>{1}", message.GetPRI(), message.Text);
            if (ConnectType != ConnectionType.UDP)
                strMsg += Environment.NewLine;
            Logger.Instance.DebugFormat("Syslog server msg: {0}", strMsg);

            try
            {
                CheckClientStatus();
                if (ConnectType == ConnectionType.UDP)
                    bIsConnect = udpClient.IsActive;
                else
                    bIsConnect = tcpClient.IsActive;

                Logger.Instance.DebugFormat("Syslog server connection status(again): {0}", bIsConnect.ToString());

                // In proxy mode the Active-based status is replaced by the socket's Connected flag
                // for UDP or the stream's CanWrite for TCP. GetStream throws if the TCP client is
                // not connected, which lands in the catch below.
                if (_syslogEnableProxy)
                {
                    if (ConnectType == ConnectionType.UDP)
                        bIsConnect = udpClient.Client.Connected;
                    else
                        bIsConnect = tcpClient.GetStream().CanWrite;

                    Logger.Instance.DebugFormat("Using proxy, Syslog server connection status(again): {0}", bIsConnect.ToString());
                }

                if (bIsConnect)
                {
                    byte[] bUtf8 = null;

                    //===Encoding
                    //1=gb2312
                    //2=utf8
                    //3=utf8wobom
                    //4=ascii
                    bUtf8 = c.GetBytes(strMsg);

                    Logger.Instance.DebugFormat("Sending Message Length : {0}", bUtf8.Length);
                    iSentByte = SendToSysLogServer(ref bUtf8, bUtf8.Length);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.DebugFormat("Syslog client Socket is not connected: {0}", e.Message);
                // The exception is logged at debug level and rethrown; the client keeps whatever
                // state the failed call left, and the next Send retries through CheckClientStatus.
                throw e;
            }

            Logger.Instance.DebugFormat("Return Sending Message Length : {0}", iSentByte);
            syslogResultMsg result = new syslogResultMsg(iSentByte,strMsg);
            return result;
        }

        /// <summary>
        /// Same flow as Send(Message), but the caller picks the encoding by number, and the line
        /// break for TCP and STCP is always "\r\n". Value 1 uses code page 936, 2 and 3 both use
        /// UTF-8 without a BOM, and any other value uses ASCII. ASCII turns each non-ASCII
        /// character into '?', so "é" is sent as the single byte 0x3F.
        /// </summary>
        public syslogResultMsg Send(Message message, int encodeMethod)
        {
            int iSentByte = 0;
            bool bIsConnect = false;
            Logger.Instance.DebugFormat("Syslog server connection status: {0} - encode : {1}, connection type : {2}", bIsConnect.ToString(), encodeMethod, ConnectType.ToString());

            String strMsg = ConnectType == ConnectionType.UDP
                ? string.Format("<{0}>{1}", message.GetPRI(), message.Text)
                : string.Format("<{0}>{1}\r\n", message.GetPRI(), message.Text);
            
            Logger.Instance.DebugFormat("Syslog server msg: {0}", strMsg);

            try
            {
                CheckClientStatus();
                if(ConnectType == ConnectionType.UDP)
                    bIsConnect = udpClient.IsActive;
                else
                    bIsConnect = tcpClient.IsActive;

                
                Logger.Instance.DebugFormat("Syslog server connection status(again): {0}", bIsConnect.ToString());

                if (_syslogEnableProxy)
                {
                    if (ConnectType == ConnectionType.UDP)
                        bIsConnect = udpClient.Client.Connected;
                    else
                        bIsConnect = tcpClient.GetStream().CanWrite;

                    Logger.Instance.DebugFormat("Using proxy, Syslog server connection status(again): {0}", bIsConnect.ToString());
                }

                if (bIsConnect)
                {
                    byte[] bUtf8 = null;

                    //===Encoding
                    //1=gb2312
                    //2=utf8
                    //3=utf8wobom
                    //4=ascii
                    if (encodeMethod == 1)
                    {
                        bUtf8 = Encoding.GetEncoding(936).GetBytes(strMsg);
                    }
                    else if (encodeMethod == 2)
                    {
                        var encUTF8 = Encoding.UTF8;
                        var gb2312 = Encoding.GetEncoding(936);

                        var bytesUTF8 = encUTF8.GetBytes(strMsg);
                        bUtf8 = bytesUTF8;
                    }
                    else if (encodeMethod == 3)
                    {
                        // UTF-8 - without BOM
                        bUtf8 = Encoding.UTF8.GetBytes(strMsg);

                        Logger.Instance.DebugFormat("Sending Message Length : {0}", bUtf8.Length);
                    }
                    else
                    {
                        bUtf8 = Encoding.ASCII.GetBytes(strMsg);
                    }

                    iSentByte = SendToSysLogServer(ref bUtf8, bUtf8.Length);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.DebugFormat("Syslog client Socket is not connected: {0}", e.Message);
                throw e;
            }

            Logger.Instance.DebugFormat("Return Sending Message Length : {0}", iSentByte);

            syslogResultMsg result = new syslogResultMsg(iSentByte, strMsg);

            return result;
        }

        /// <summary>
        /// Reloads system configuration, then fills sourceEntity. If the use-proxy value is "0",
        /// only EnableProxy is set false. Otherwise EnableProxy is set true before protocol,
        /// address, port, user and decrypted password are read. An exception during that reading is
        /// logged and swallowed, so EnableProxy stays true while fields after the failing one keep
        /// their ProxyInfo defaults. A non-numeric port, for example, leaves ProxyPort 0 and no
        /// user name or password.
        /// </summary>
        public void loadProxySetting(ref ProxyInfo sourceEntity)
        {
            Logger.Instance.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);

            m_sysConfig.LoadFromFile("");

            try
            {
                // When proxy is not enabled, treat it as no proxy instead of failing.
                if (m_sysConfig.GetValueByParameterName("m_uiUseProxyToUpdate") == "0")
                {
                    Logger.Instance.ErrorFormat("__{0}__: {1}: User want to use proxy server, but proxy setting is disable. EnableProxy:{2},ProxyProtocol:{3},ProxyServerAddress:{4},ProxyPort:{5},ProxyUserName:{6}.",
                        GetType().Name, MethodBase.GetCurrentMethod().Name, m_sysConfig.GetValueByParameterName("m_uiUseProxyToUpdate"),
                        m_sysConfig.GetValueByParameterName("m_uiProxyProtocol"), m_sysConfig.GetValueByParameterName("m_strProxyServer"), m_sysConfig.GetValueByParameterName("m_strProxyPort"), m_sysConfig.GetValueByParameterName("m_strProxyUserName"));
                    sourceEntity.EnableProxy = false;
                    return;
                }

                sourceEntity.EnableProxy = true;
                sourceEntity.ProxyProtocol = getProxyProtocol();
                sourceEntity.ProxyServerAddress = m_sysConfig.GetValueByParameterName("m_strProxyServer");
                // Int32.Parse throws on empty or non-numeric text; the catch below absorbs it.
                sourceEntity.ProxyPort = Int32.Parse(m_sysConfig.GetValueByParameterName("m_strProxyPort"));
                sourceEntity.ProxyUserName = m_sysConfig.GetValueByParameterName("m_strProxyUserName");

                // Only a non-empty stored password is decrypted; otherwise ProxyPassword keeps its
                // empty default.
                if (!string.IsNullOrEmpty(m_sysConfig.GetValueByParameterName("m_strProxyPassword")))
                {
                    EncryptDecrypt encryptDecrypt = new EncryptDecrypt();
                    sourceEntity.ProxyPassword = encryptDecrypt.NewDecryptStr(m_sysConfig.GetValueByParameterName("m_strProxyPassword"));
                }

                Logger.Instance.DebugFormat("__{0}__: {1}: Proxy setting,EnableProxy:{2},ProxyProtocol:{3},ProxyServerAddress:{4},ProxyPort:{5},ProxyUserName:{6}.",
                        GetType().Name, MethodBase.GetCurrentMethod().Name, m_sysConfig.GetValueByParameterName("m_uiUseProxyToUpdate"),
                        sourceEntity.ProxyProtocol.ToString(), sourceEntity.ProxyServerAddress, sourceEntity.ProxyPort, sourceEntity.ProxyUserName);
            }
            catch (Exception ee)
            {
                Logger.Instance.ErrorFormat("__{0}__: {1}: Unable to get the Proxy setting. Error:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ee.ToString());
            }

            Logger.Instance.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Maps m_uiProxyProtocol to a ProxyTypes value ignoring case: "SOCKS5" gives Socks5,
        /// "socks4" gives Socks4 and any other text gives None. It reads m_sysConfig without
        /// loading it, so it relies on loadProxySetting having loaded the file first.
        /// </summary>
        public ProxyTypes getProxyProtocol()
        {
            String strProtocol = string.Empty;
            ProxyTypes outValue = ProxyTypes.None;

            Logger.Instance.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);

            strProtocol = m_sysConfig.GetValueByParameterName("m_uiProxyProtocol");
            if (strProtocol.ToLower() == "socks4")
            {
                outValue = ProxyTypes.Socks4;
            }
            else if (strProtocol.ToLower() == "socks5")
            {
                outValue = ProxyTypes.Socks5;
            }
            else
            {
                outValue = ProxyTypes.None;
            }

            Logger.Instance.DebugFormat("__{0}__: {1}: Leave Function. m_uiProxyProtocol:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, outValue); 
            return outValue;
        }

        #endregion

        #region override

        /// <summary>
        /// Releases the client for the current connection type. For TCP and STCP the SslStream is
        /// disposed first because it wraps the TCP client's stream.
        /// </summary>
        public void Dispose()
        {
            if (ConnectType == ConnectionType.UDP)
            {
                if (udpClient != null)
                {
                    udpClient.Dispose();
                }
            }
            else
            {
                if (sslStream != null)
                {
                    sslStream.Dispose();
                }

                if (tcpClient != null)
                {
                    tcpClient.Dispose();
                }
            }
        }
        #endregion
    }
}
