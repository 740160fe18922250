/*
 * Checks whether the product's web console answers over HTTP or HTTPS. CALLEDORRegistry supplies
 * the install folder, SysConfig reads the protocol, port and host name from it, and the liveness
 * check builds the login-page URL from those values and sends a GET. Both methods log any
 * exception and return false instead of throwing.
 */
using log4net;
using System;
using System.Net;

namespace AlmeZo.CALLEDOR.SaaSUtility.Utilities
{
    public class WebUtility
    {
        private ILog m_log = LogManager.GetLogger(typeof(WebUtility));

        public bool GetCALLEDORConnectInfo(ref string strProtocol, ref string strHostName, ref string strPort)
        {
            m_log.DebugFormat("GetCALLEDORConnectInfo: GetCALLEDORConnectInfo() >>>");

            bool bResult = false;
            try
            {
                CALLEDORRegistry calledorReg = new CALLEDORRegistry();
                string calledorPath = calledorReg.GetCALLEDORInstallPath();
                SysConfig sysConfig = new SysConfig(calledorPath);
                strProtocol = sysConfig.GetValueByName("m_strProtocol");
                string strPortKey = "m_uiWebServer_Https_Port";
                // Only the exact string "http" selects m_uiWebServer_Port. Anything else,
                // including "https" or "HTTP", selects the HTTPS port key.
                if (strProtocol == "http")
                {
                    strPortKey = "m_uiWebServer_Port";
                }
                strPort = sysConfig.GetValueByName(strPortKey);
                strHostName = sysConfig.GetValueByName("m_strWebServer_HostName");

                // When an exception is thrown partway through, the ref outputs may already be
                // partly set even though false is returned.
                bResult = true;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("GetCALLEDORConnectInfo: Exception={0}", ex.ToString());
                bResult = false;
            }
            m_log.DebugFormat("GetCALLEDORConnectInfo: GetCALLEDORConnectInfo() <<<");

            return bResult;
        }
        public bool IsCALLEDORWebConsoleAlive()
        {
            bool bResult = false;
            try
            {
                string strHostName = string.Empty;
                string strPort = string.Empty;
                string strProtocol = string.Empty;
                if (GetCALLEDORConnectInfo(ref strProtocol, ref strHostName, ref strPort))
                {
                    string calledorURL = $"{strProtocol}://{strHostName}:{strPort}/WebApp/Login.html";
                    m_log.DebugFormat("IsCALLEDORWebConsoleAlive: calledorURL = {0}", calledorURL);
                    HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(calledorURL);
                    httpRequest.Method = "GET";
                    httpRequest.ContentType = "application/x-www-form-urlencoded";
                    // The timeout is 60000 ms, which is 60 seconds. GetResponse throws
                    // WebException on error statuses such as 404 or 500, and the catch turns that
                    // into false, so only a 200 response sets true.
                    httpRequest.Timeout = 60000;

                    using (WebResponse response = httpRequest.GetResponse() as HttpWebResponse)
                    {
                        if (((HttpWebResponse)response).StatusCode == HttpStatusCode.OK)
                        {
                            m_log.DebugFormat("IsCALLEDORWebConsoleAlive: The CALLEDOR web console is alive.");
                            bResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("IsCALLEDORWebConsoleAlive: Exception = {0}", ex.ToString());
                bResult = false;
            }

            return bResult;
        }


    }
}
