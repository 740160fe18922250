/*
 * Opens the channels used to forward log messages to a syslog server: plain UDP or TCP sockets,
 * the same sockets through a SOCKS proxy using the ProxySocket library, and a TLS stream layered
 * on an already open TcpClient. Proxy settings come from the system configuration XML:
 * loadProxySetting fills a TestConnectEntity, getProxyProtocol maps the stored protocol text to an
 * enum, and checkProxySPEC decides whether a given transport may use that proxy. During the TLS
 * handshake App_CertificateValidation reads two static fields, the bypass flag and the certificate
 * last decoded by tlsClient. Those fields are shared by every instance and by concurrent calls.
 * The connection methods log failures instead of throwing, so callers learn the outcome from
 * isActive, from a null result, or from checkConnectTCP and checkConnectTLS.
 */
using log4net;
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using Org.Mentalis.Network.ProxySocket;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    public class SysLogProtocol
    {
        /// <summary>
        /// getProxyProtocol and getIsProxyUsable do not load this wrapper themselves. They read
        /// whatever was last loaded into this instance, as loadProxySetting does before calling
        /// getProxyProtocol.
        /// </summary>
        private SystemConfigurationXmlWrapper m_sysConfig = new SystemConfigurationXmlWrapper(true);
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(SysLogProtocol));
        /// <summary>
        /// Starts false. App_CertificateValidation reads it only when chain errors are the sole
        /// remaining problem with the server certificate.
        /// </summary>
        private static bool _byPassRemoteCertificateChainErrors = false;
        /// <summary>
        /// Overwritten by every tlsClient call, either with the decoded certificate or with null.
        /// The static validation callback then compares against it, so the most recent tlsClient
        /// call in the process decides which certificate is pinned.
        /// </summary>
        private static X509Certificate2 UserImportedCert_forTestConnection;

        #region Connect to Syslog server and forward log message to target
        //build UDP communication channel with Syslog Server
        public Socket nonProxyUdpClient(string targetHost, int targetPort, ref bool isActive)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            // A UDP connect performs no handshake with the server. It only resolves the host and
            // fixes the default destination, so a successful connect does not prove the syslog
            // server is listening.
            Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            try
            {
                socket.Connect(targetHost, targetPort);
                if (socket.Connected)
                {
                    m_Logger.DebugFormat("__{0}__: {1}: UDP connected Success", GetType().Name, MethodBase.GetCurrentMethod().Name);
                    // isActive is written only inside this branch or a catch. If Connect returns
                    // while Connected is false, the caller's value is left unchanged.
                    isActive = true;
                }
            }
            catch (SocketException socExp)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: UDP connected Fail", GetType().Name, MethodBase.GetCurrentMethod().Name);
                m_Logger.ErrorFormat("__{0}__: {1}: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, socExp.ToString());
                isActive = false;
            }
            catch (Exception exp)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: UDP connected Fail", GetType().Name, MethodBase.GetCurrentMethod().Name);
                m_Logger.ErrorFormat("__{0}__: {1}: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exp.ToString());
                isActive = false;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);

            // The socket is returned even after a failed connect, so callers rely on isActive
            // rather than on a null check.
            return socket;
        }//End nonProxyUdpClient function

        //build UDP communication channel through Proxy Server
        public Socket proxyUdpClient(TestConnectEntity connParam, ref bool isActive)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            ProxySocket socket = null;
            string targetHost = connParam.Address;
            int targetPort = connParam.Port;
            // With the proxy disabled the method returns null and leaves isActive untouched, so
            // callers must handle a null socket.
            if (!connParam.EnableProxy)
            {
                m_Logger.DebugFormat("__{0}__: {1}: Leave Function. Not use the proxy setting.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                return socket;
            }
            try
            {
                // IPAddress.Parse below accepts only a literal address. A host name for the proxy
                // throws FormatException, which the general catch logs and turns into isActive =
                // false.
                socket = new ProxySocket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                //set proxy parameters
                socket.ProxyEndPoint = new IPEndPoint(IPAddress.Parse(connParam.ProxyServerAddress), connParam.ProxyPort);
                if (connParam.ProxyProtocol != ProxyTypes.Socks4) //socks 4 doesn't need user name and password
                {
                    socket.ProxyUser = connParam.ProxyUserName;
                    socket.ProxyPass = connParam.ProxyPassword;
                }
                socket.ProxyType = connParam.ProxyProtocol;

                //connect to target host
                socket.Connect(targetHost, targetPort);
                if (socket.Connected)
                {
                    m_Logger.DebugFormat("__{0}__: {1}: UDP connected Success", GetType().Name, MethodBase.GetCurrentMethod().Name);
                    isActive = true;
                }
            }
            catch (SocketException socExp)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: UDP connected Fail", GetType().Name, MethodBase.GetCurrentMethod().Name);
                m_Logger.ErrorFormat("__{0}__: {1}: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, socExp.ToString());
                isActive = false;
            }
            catch (Exception exp)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: UDP connected by Proxy connected Fail", GetType().Name, MethodBase.GetCurrentMethod().Name);
                m_Logger.ErrorFormat("__{0}__: {1}: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exp.ToString());
                isActive = false;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            // The result is null if construction or endpoint parsing threw. Otherwise it may be a
            // socket whose connect failed, with isActive telling the two cases apart.
            return socket;
        }//End proxyUdpClient function

        //build TCP communication channel with Syslog Server
        public TcpClient nonProxyTcpClient(string targetHost, int targetPort)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            // Unlike the UDP variants, this method has no status flag. The caller detects failure
            // through checkConnectTCP.
            Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            try
            {
                socket.Connect(targetHost, targetPort);
                m_Logger.DebugFormat("__{0}__: {1}: TCP connected Success", GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception exp)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: TCP connected Fail", GetType().Name, MethodBase.GetCurrentMethod().Name);
                m_Logger.ErrorFormat("__{0}__: {1}: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exp.ToString());
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            // The socket is wrapped whether or not Connect succeeded. After a failure the
            // TcpClient reports Connected as false, and checkConnectTCP then returns false.
            return new TcpClient { Client = socket };
        }
        
        //build TCP communication channel through Proxy Server Connected by HTTP/SOCKS4/SOCKS5 Protocol to target server
        public TcpClient proxyTcpClient(TestConnectEntity connParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_Logger.DebugFormat("syslogServer:{0},syslogServerPort:{1},proxy:{2},proxyport:{3}", 
                connParam.Address,connParam.Port,connParam.ProxyServerAddress,connParam.ProxyPort);
            string targetHost = connParam.Address;
            int targetPort = connParam.Port;
            try
            {
                ProxySocket socket = new ProxySocket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                socket.ProxyEndPoint = new IPEndPoint(IPAddress.Parse(connParam.ProxyServerAddress), connParam.ProxyPort);
                if (connParam.ProxyProtocol != ProxyTypes.Socks4) //socks 4 doesn't need user name and password
                {
                    socket.ProxyUser = connParam.ProxyUserName;
                    socket.ProxyPass = connParam.ProxyPassword;
                }
                socket.ProxyType = connParam.ProxyProtocol;
                socket.Connect(targetHost, targetPort);
                // Success returns here, so the trailing "Leave Function" debug line is logged only
                // on the failure path.
                return new TcpClient { Client = socket };
            }
            catch (Exception exp)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: TCP connected by Proxy connected Fail", GetType().Name, MethodBase.GetCurrentMethod().Name);
                m_Logger.ErrorFormat("__{0}__: {1}: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exp.ToString());
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            // After a failure, a new unconnected TcpClient is returned instead of null.
            // checkConnectTCP returns false for it without touching its stream.
            return new TcpClient();
        }
        
        //build TCP communication channel with TLS Syslog Server
        public SslStream tlsClient(TcpClient tcpClient, string targetHost, string certStr)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            SslStream sslStream = null;
            try
            {
                // Passing false for leaveInnerStreamOpen means that closing the SslStream also
                // closes the TcpClient's network stream. If the client is not connected, GetStream
                // throws, the general catch logs it, and sslStream stays null.
                sslStream = new SslStream(tcpClient.GetStream(), false, new RemoteCertificateValidationCallback(App_CertificateValidation), null);
                if (!String.IsNullOrEmpty(certStr))
                {
                    // certStr is expected to be Base64 text of certificate file bytes, as produced
                    // by GetCertStrEncodedByBase64FromFile. It must be stored in the static field
                    // before AuthenticateAsClient, because the validation callback reads it during
                    // the handshake.
                    UserImportedCert_forTestConnection = new X509Certificate2(Convert.FromBase64String(certStr));
                    m_Logger.DebugFormat("[TT] c.Issuer={0}", UserImportedCert_forTestConnection.Issuer);
                    m_Logger.DebugFormat("[TT] c.Subject={0}", UserImportedCert_forTestConnection.Subject);
                    // The Verify result is only logged. It does not affect whether the handshake
                    // proceeds.
                    m_Logger.DebugFormat("[TT] c.Verufy={0}", UserImportedCert_forTestConnection.Verify());
                }
                else
                {
                    m_Logger.DebugFormat("There is no the certificate user imported.");
                    UserImportedCert_forTestConnection = null;
                }
                // This collection is passed to the handshake as the client-certificate list, so
                // the imported certificate is offered to the server as well as used for pinning.
                X509Certificate2Collection certs = new X509Certificate2Collection();
                if (UserImportedCert_forTestConnection != null)
                {
                    certs.Add(UserImportedCert_forTestConnection);
                }
                // Only TLS 1.1 and 1.2 are allowed, and revocation checking is requested.
                // targetHost must match a name in the server certificate, or the callback sees
                // RemoteCertificateNameMismatch and rejects the connection.
                sslStream.AuthenticateAsClient(targetHost, certs, SslProtocols.Tls11 | SslProtocols.Tls12, true);
            }
            catch (AuthenticationException e)
            {
                if (e.InnerException != null)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Inner exception:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, e.InnerException.Message);
                }
                m_Logger.ErrorFormat("__{0}__: {1}: Authentication failed, {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
            }
            catch (Exception exp)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exp.Message);
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            // The stream is null if creating it failed. If the handshake threw, a non-null stream
            // that is not authenticated is returned, and checkConnectTLS reports false for it.
            return sslStream; ;
        }
        
        //Check if remote ceritificate is valid
        static bool App_CertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            LogForwarder.Logger.Instance.InfoFormat(string.Format("*** SslPolicyErrors: {0} , is bypass remote certificate error :{1}", sslPolicyErrors.ToString(), ByPassRemoteCertificateChainErrors));
            // Any error-free certificate is accepted before the bypass flag or the imported
            // certificate is consulted.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                LogForwarder.Logger.Instance.Debug("The certificate from remote server is valid.");
                return true;
            }
            // A name mismatch or a missing certificate is rejected even when chain errors are also
            // present, and regardless of ByPassRemoteCertificateChainErrors.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch ||
                (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                LogForwarder.Logger.Instance.Info("The certificate from remote server is invalid.");
                return false;
            }
            // SslPolicyErrors has three flags and two are handled above, so from here the only
            // non-empty case left is chain errors alone.
            bool isCertValid = false;
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                LogForwarder.Logger.Instance.Info("The certificate from remote server has erro=RemoteCertificateChainError. Check further...");
                if (ByPassRemoteCertificateChainErrors == true)
                {
                    LogForwarder.Logger.Instance.Debug("The validation of certificate from remote server is valid(bypassed) because the ByPassRemoteCertificateChainErrors is true.");
                    isCertValid = true;
                }
                else
                {
                    // Pinning: with a chain error, for example a self-signed server certificate,
                    // the handshake is accepted only if the server presents exactly the
                    // certificate the user imported.
                    X509Certificate2 restoredCert = UserImportedCert_forTestConnection;
                    if (restoredCert != null)
                    {
                        X509Certificate2 certNOW = new X509Certificate2(certificate);
                        // Thumbprints are compared as strings. The same certificate gives equal
                        // hashes, while a reissued certificate with the same subject gives a
                        // different thumbprint and is rejected.
                        isCertValid = restoredCert.Thumbprint == certNOW.Thumbprint;
                        {
                            if (isCertValid == true)
                            {
                                LogForwarder.Logger.Instance.Debug("The certificate from remote server is valid because it is the same as the certificate user provided.");
                            }
                            else
                            {
                                LogForwarder.Logger.Instance.Info("The certificate from remote server is invalid because it is not the same as the certificate user provided.");
                            }
                        }
                    }
                    else
                    {
                        LogForwarder.Logger.Instance.Info("The certificate from remote server is invalid because there is no user-imported certificate to verify again.");
                        isCertValid = false;
                    }
                }
            }
            return isCertValid;
        }
        
        #region setter/getter
        //to decide if the bypass procedure is needed when there is incomplete ceritificate chain problem.
        public static bool ByPassRemoteCertificateChainErrors
        {
            get
            {
                return _byPassRemoteCertificateChainErrors;
            }
            set
            {
                _byPassRemoteCertificateChainErrors = value;
            }
        }
        #endregion

        #region check connection
        //check TCP connection is Connect
        public bool checkConnectTCP(TcpClient tcpClient)
        {
            // Because && short-circuits, GetStream, which throws on an unconnected client, is
            // called only when Connected is true. Connected reflects the last socket operation,
            // not a live probe.
            if (tcpClient.Connected && tcpClient.GetStream().CanWrite)
            {
                m_Logger.DebugFormat("__{0}__: {1}: TCP connected can write.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                return true;
            }
            else
            {
                m_Logger.DebugFormat("__{0}__: {1}: TCP connected can not write.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                return false;
            }
        }

        //check TLS connection is Connect
        public bool checkConnectTLS(SslStream sslStream)
        {
            m_Logger.DebugFormat("__{0}__: {1}:  Can read: {2}, write {3}", GetType().Name, MethodBase.GetCurrentMethod().Name, sslStream.CanRead, sslStream.CanWrite);
            // SslStream.CanWrite is true only once the stream is authenticated and the inner
            // stream is writable, so a failed handshake yields false.
            if (sslStream.CanWrite)
            {
                m_Logger.DebugFormat("__{0}__: {1}: TLS connected can write.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                return true;
            }
            else
            {
                m_Logger.DebugFormat("__{0}__: {1}: TLS connected can not write.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                return false;
            }
        }
        #endregion
        #endregion

        #region common function
        //Load certificate for verifing and establishing TLS connection
        public string GetCertStrEncodedByBase64FromFile(string fileName)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            string ret = string.Empty;
            // This uses a separate configuration wrapper, not m_sysConfig, so the shared instance
            // state is not reloaded here.
            SystemConfigurationXmlWrapper xmlUtility = new SystemConfigurationXmlWrapper(true);
            xmlUtility.LoadFromFile("");
            // Example: with fileName "server.cer" the path becomes the configured install path
            // plus WebUI\WebApp\App_Data\LogForwarder\server.cer. If fileName is a rooted path,
            // Path.Combine returns it unchanged.
            string path = Path.Combine(Path.Combine(xmlUtility.GetValueByParameterName("m_strTMS_InstallPath"), @"WebUI\WebApp\App_Data\LogForwarder\"), fileName);
            try
            {
                // On any read failure ret stays empty. tlsClient treats an empty string as "no
                // imported certificate", so pinning is then unavailable.
                ret = Convert.ToBase64String(File.ReadAllBytes(path));
            }
            catch (Exception e)
            {
                m_Logger.Error("__" + GetType().Name + "__: " + MethodBase.GetCurrentMethod().Name + ": Failed to read the certificate file " + path + ". Exception: " + e.Message);
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function; cert={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ret);
            return ret;
        }

        //get ip address for syslog host
        public string getDestAddr(string Address)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            string Addr = "";
            // Dns.GetHostEntry is not wrapped in a try block, so lookup failures propagate to the
            // caller.
            IPAddress[] ips = Dns.GetHostEntry(Address).AddressList;
            foreach (IPAddress ip in ips)
            {
                // The loop keeps overwriting Addr, so the last IPv4 address in the list wins. A
                // host with only IPv6 addresses yields an empty string.
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    Addr = ip.ToString();
                }
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function; Address (IP)={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, Addr);
            return Addr;
        }

        /// <summary>
        /// Updates the entity passed by reference in place. Proxy fields are changed only when the
        /// entity enables a proxy and the stored configuration also enables one.
        /// </summary>
        public void loadProxySetting(ref TestConnectEntity sourceEntity)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            // The load happens before the early return, so m_sysConfig is fresh for
            // getIsProxyUsable and getProxyProtocol even when this entity does not use a proxy.
            m_sysConfig.LoadFromFile("");

            if (!sourceEntity.EnableProxy)
            {
                return;
            }
            try
            {
                // A stored value of exactly "0" leaves every proxy field of the entity as it was
                // and returns after logging the stored values. The password itself is masked in
                // that log entry.
                if (m_sysConfig.GetValueByParameterName("m_uiUseProxyToUpdate") == "0")
                {
                    m_Logger.DebugFormat("__{0}__: {1}: User Proxy setting,EnableProxy:{2},ProxyProtocol:{3},ProxyServerAddress:{4},ProxyPort:{5},ProxyUserName:{6},ProxyPassword:{7}.",
                        GetType().Name, MethodBase.GetCurrentMethod().Name
                        , m_sysConfig.GetValueByParameterName("m_uiUseProxyToUpdate")
                        , m_sysConfig.GetValueByParameterName("m_uiProxyProtocol")
                        , m_sysConfig.GetValueByParameterName("m_strProxyServer")
                        , m_sysConfig.GetValueByParameterName("m_strProxyPort")
                        , m_sysConfig.GetValueByParameterName("m_strProxyUserName")
                        , String.IsNullOrEmpty(m_sysConfig.GetValueByParameterName("m_strProxyPassword")) ? string.Empty : "******");
                    return;
                }
                // getProxyProtocol reads m_sysConfig, which was loaded at the top of this method.
                sourceEntity.ProxyProtocol = getProxyProtocol();
                sourceEntity.ProxyServerAddress = m_sysConfig.GetValueByParameterName("m_strProxyServer");
                // int.Parse throws on an empty or non-numeric port. The catch then leaves the
                // protocol and address already assigned, while the user name and password keep
                // their previous values.
                sourceEntity.ProxyPort = int.Parse(m_sysConfig.GetValueByParameterName("m_strProxyPort"));
                sourceEntity.ProxyUserName = m_sysConfig.GetValueByParameterName("m_strProxyUserName");
                // The stored password is decrypted only when it is non-empty. Otherwise
                // ProxyPassword keeps whatever the entity already held.
                if (!String.IsNullOrEmpty(m_sysConfig.GetValueByParameterName("m_strProxyPassword")))
                {
                    AlmeZo.CALLEDOR.Utilities.WebUtilities.EncryptDecrypt EDUtilityObj = new AlmeZo.CALLEDOR.Utilities.WebUtilities.EncryptDecrypt();
                    sourceEntity.ProxyPassword = EDUtilityObj.NewDecryptStr(m_sysConfig.GetValueByParameterName("m_strProxyPassword"));
                }

                m_Logger.DebugFormat("__{0}__: {1}: Proxy setting,EnableProxy:{2},ProxyProtocol:{3},ProxyServerAddress:{4},ProxyPort:{5},ProxyUserName:{6}.",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, m_sysConfig.GetValueByParameterName("m_uiUseProxyToUpdate"), sourceEntity.ProxyProtocol.ToString()
                    , sourceEntity.ProxyServerAddress, sourceEntity.ProxyPort, sourceEntity.ProxyUserName);
            }
            catch (System.Exception exp)
            {
                // The exception details are not logged, only the fact that reading the settings
                // failed.
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to get the Proxy setting.", GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        //resovle  protocol string to enum type
        public Org.Mentalis.Network.ProxySocket.ProxyTypes getProxyProtocol()
        {
            string m_uiProxyProtocolString = string.Empty;
            Org.Mentalis.Network.ProxySocket.ProxyTypes m_uiProxyProtocol = Org.Mentalis.Network.ProxySocket.ProxyTypes.None;
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_uiProxyProtocolString = m_sysConfig.GetValueByParameterName("m_uiProxyProtocol");
            // Matching is case-insensitive, so "SOCKS5" maps to Socks5. Any other text, including
            // "http" or an empty value, maps to ProxyTypes.None.
            if (m_uiProxyProtocolString.ToLower() == "socks4")
            {
                m_uiProxyProtocol = Org.Mentalis.Network.ProxySocket.ProxyTypes.Socks4;
            }
            else if (m_uiProxyProtocolString.ToLower() == "socks5")
            {
                m_uiProxyProtocol = Org.Mentalis.Network.ProxySocket.ProxyTypes.Socks5;
            }
            else
            {
                m_uiProxyProtocol = Org.Mentalis.Network.ProxySocket.ProxyTypes.None;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function. m_uiProxyProtocol:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, m_uiProxyProtocol);
            return m_uiProxyProtocol;
        }

        //check whether use proxy settings
        public bool getIsProxyUsable()
        {
            bool isUseProxySetting = false;
            // Only the exact text "0" turns the proxy off. Any other value, including an empty
            // string, counts as enabled.
            if (m_sysConfig.GetValueByParameterName("m_uiUseProxyToUpdate") == "0")
            {
                isUseProxySetting = false;
            }
            else
            {
                isUseProxySetting = true;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Is use proxy:{2}.", GetType().Name, MethodBase.GetCurrentMethod().Name, isUseProxySetting);
            return isUseProxySetting;
        }

        //check protocol type(UDP/TCP/TLS) with proxy type(HTTP/SOCKS4/SOCKS5)
        public bool checkProxySPEC(SyslogServreConnectProtocol protocalType, Org.Mentalis.Network.ProxySocket.ProxyTypes proxyType)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_Logger.DebugFormat("protocalType:{0}; proxyType:{1}", protocalType, proxyType);
            bool isUseProxyNow = false;

            // UDP never goes through the proxy. TCP and SecureTCP do so only with SOCKS4 or
            // SOCKS5, so None or any other proxy type, and any other protocol value, give false.
            if (protocalType == SyslogServreConnectProtocol.UDP) //UDP is not support
            {
                isUseProxyNow = false;
            }
            else if (protocalType == SyslogServreConnectProtocol.SecureTCP || protocalType == SyslogServreConnectProtocol.TCP)
            {
                if (proxyType == ProxyTypes.Socks4 || proxyType == ProxyTypes.Socks5)
                {
                    isUseProxyNow = true;
                }
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function, resault:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, isUseProxyNow);
            return isUseProxyNow;
        }

        //check network connection
        public bool IsConnectedToInternet(string ip)
        {
            bool isIP = false;
            Ping pingSender = new Ping();
            try
            {
                // Send uses Ping's default timeout. A status other than Success falls through to
                // false, and exceptions such as an unresolvable host are logged at debug level and
                // also give false.
                if (pingSender.Send(ip).Status == IPStatus.Success)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                m_Logger.DebugFormat("__{0}__: {1}: Can not ping to {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ip);
            }
            return isIP;
        }
        #endregion
    }
}
