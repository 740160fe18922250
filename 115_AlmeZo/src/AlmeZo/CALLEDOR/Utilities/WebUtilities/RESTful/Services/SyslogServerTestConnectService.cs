/*
 * Tests whether a syslog server can be reached with the settings posted from the page, returning
 * true only when a connection check succeeds. The JSON is read into a TestConnectEntity, and the
 * host is checked for reachability. The stored proxy setting is then loaded into the entity and
 * compared with the request. Next, a UDP, TCP or TLS client is built through SysLogProtocol,
 * either directly or via the proxy. For TLS, the static
 * SysLogProtocol.ByPassRemoteCertificateChainErrors flag is set to the request's choice and
 * restored in a finally block.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services
{
    public class SyslogServerTestConnectService
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(SyslogServerTestConnectService));

        public bool TestConnectionToServer(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            // If the JSON is unreadable part way through, the fields not yet read keep their
            // defaults.
            var testParameter = GetTestConnectionParam(httpRequestParam);

            var protocol = new SysLogProtocol();
            var isSent = false;
           // An unreachable host returns false before any proxy or socket work.
           if (!protocol.IsConnectedToInternet(testParameter.Address))
            {
                m_Logger.Debug("Unable to ping to the server " + testParameter.Address + ".");
                return isSent;
            }
            bool CheckProxy;
          CheckProxy = protocol.getIsProxyUsable();
            // Passed by ref so SysLogProtocol can fill the entity's proxy fields, such as
            // ProxyProtocol used below.
            protocol.loadProxySetting(ref testParameter);
            // Asking to go through the proxy while the proxy setting is disabled fails without
            // connecting. A request without a proxy skips both proxy checks.
            if (testParameter.EnableProxy && !CheckProxy)
            {
                m_Logger.DebugFormat("User want to sent log via proxy, but not enable proxy on proxy setting page");
                m_Logger.DebugFormat("__{0}__: {1}: Leave Function. isActive ={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, isSent);
                return isSent;
            }

            // The same protocol-to-proxy compatibility check that SysLogInputDataValidate applies.
            if (testParameter.EnableProxy && !protocol.checkProxySPEC(testParameter.ConnectProtocol, testParameter.ProxyProtocol))
            {
                m_Logger.DebugFormat("__{0}__: {1}: Leave Function. isActive ={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, isSent);
                return isSent;
            }
            // For UDP the result comes back through the ref isSent set by the client builder.
            // Every other protocol value takes the TCP branch.
            if (testParameter.ConnectProtocol == SyslogServreConnectProtocol.UDP )
            {
                m_Logger.DebugFormat("syslog address:{0}, syslog port:{1} ", testParameter.Address, testParameter.Port);
                m_Logger.DebugFormat("syslog address to IP address:{0} ", testParameter.Address, testParameter.Port);

                Socket s = null;
                if (testParameter.EnableProxy)
                {
                    s = protocol.proxyUdpClient(testParameter, ref isSent);
                }
                else
                {
                    s = protocol.nonProxyUdpClient(testParameter.Address, testParameter.Port, ref isSent);
                }

                s.Close();
            }
            else
            {
                TcpClient tms_client = null;

                m_Logger.DebugFormat("syslog address:{0}, syslog port:{1} ", testParameter.Address, testParameter.Port);
                if (testParameter.EnableProxy)
                {
                    tms_client = protocol.proxyTcpClient(testParameter);
                }
                else
                {
                    tms_client = protocol.nonProxyTcpClient(testParameter.Address, testParameter.Port);
                }

                // SecureTCP wraps the TCP client in TLS; any other non-UDP value gets the plain
                // TCP check.
                if (testParameter.ConnectProtocol == SyslogServreConnectProtocol.SecureTCP)  // TLS
                {
                    // When the remote certificate is not bypassed and none was posted, the content
                    // is read from RemoteServer.cer.
                    if (!testParameter.ByPassRemoteCert && string.IsNullOrEmpty(testParameter.CertificateContent))
                    {
                        testParameter.CertificateContent =
                            protocol.GetCertStrEncodedByBase64FromFile("RemoteServer.cer");
                    }
                    // The flag is static and shared by every user of SysLogProtocol. It is saved
                    // here and restored in finally, so this test's bypass choice ends with the
                    // call even if tlsClient throws.
                    var previousByPass = SysLogProtocol.ByPassRemoteCertificateChainErrors;
                    SysLogProtocol.ByPassRemoteCertificateChainErrors = testParameter.ByPassRemoteCert;
                    try
                    {
                        SslStream tms_sslStream = protocol.tlsClient(tms_client, testParameter.Address,
                            testParameter.CertificateContent);
                        isSent = protocol.checkConnectTLS(tms_sslStream);
                        tms_sslStream.Close();
                    }
                    finally
                    {
                        SysLogProtocol.ByPassRemoteCertificateChainErrors = previousByPass;
                    }
                }
                else // TCP 
                {
                    isSent = protocol.checkConnectTCP(tms_client);
                }

                // The TCP client is closed after either the TLS or the plain check.
                tms_client.Close();

            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function. isActive ={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, isSent);
            return isSent;

        }

        /// <summary>
        /// Fields are assigned in order from ServerID to CertificateContent. A conversion failure,
        /// such as a missing Port cast to int, stops at that field, leaves the later fields at
        /// their defaults and is only logged. Invalid JSON throws from the deserialize call, which
        /// sits outside the try.
        /// </summary>
        public TestConnectEntity GetTestConnectionParam(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            var testParameter = new TestConnectEntity();
            JObject jObject = JsonConvert.DeserializeObject<JObject>(httpRequestParam);
            try
            {
                if (jObject != null)

                {
                    testParameter.ServerID = (string) jObject["ServerID"];
                    testParameter.Address = (string)jObject["Address"];
                    testParameter.Port = (int)jObject["Port"];
                    testParameter.ConnectProtocol = (SyslogServreConnectProtocol)(int)jObject["ConnectProtocol"];
                    testParameter.EnableProxy = (bool)jObject["EnableProxy"];
                    testParameter.ByPassRemoteCert = (bool)jObject["ByPassRemoteCert"];
                    testParameter.CertificateContent = (string)jObject["CertificateContent"];
                }
            }
            catch (Exception e)
            {
                m_Logger.DebugFormat("__{0}__: {1}: Format not match.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                m_Logger.DebugFormat("__{0}__: {1}: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return testParameter;
        }

    }
}
