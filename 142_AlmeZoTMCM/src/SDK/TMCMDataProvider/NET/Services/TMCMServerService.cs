/*
 * Caches the web console protocol, host name and port, the running mode and the install path in
 * static fields on first use. It serves that data as TMCMInfo and uses it to attach a web API
 * session id to outgoing requests. Both public methods call InitData first, and InitData loads
 * configuration only while the cached running mode is empty.
 */
using System;
using System.Net;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Web.Utilities;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    /// <summary>
    /// Service for RESTful API: TMCM server
    /// </summary>
    public class TMCMServerService
    {
        /// <summary>
        /// The running mode also serves as the loaded marker; if the configured value is empty,
        /// each call reloads the configuration.
        /// </summary>
        static string sm_strRunningMode = string.Empty;

        //---------------------------------------------------
        // TMCM web console protocol, ex: http or https
        //---------------------------------------------------
        private static string sm_strProtocol;

        //---------------------------------------------------
        // TMCM web console hostname 
        //---------------------------------------------------
        private static string sm_strHostName;

        //---------------------------------------------------
        // TMCM web console port
        //---------------------------------------------------
        private static int sm_iPort = 443;

        //---------------------------------------------------
        // TMCM install path 
        //---------------------------------------------------
        private static string sm_strInstallPath;

        /**********************************************************************/
        /* Construction functions
        /**********************************************************************/
        public TMCMServerService()
        {
        }

        /// <summary>
        /// Initinal data
        /// </summary>
        private static void InitData()
        {
            if (string.IsNullOrEmpty(sm_strRunningMode))
            {
                SystemConfigurationXmlWrapper sysConfigXmlWrapper = new SystemConfigurationXmlWrapper();
                sysConfigXmlWrapper.LoadFromFile("");

                sm_strRunningMode = sysConfigXmlWrapper.GetValueByParameterName("m_EnableSaaSMode");
                sm_strProtocol = sysConfigXmlWrapper.GetValueByParameterName("m_strProtocol");
                sm_strHostName = sysConfigXmlWrapper.GetValueByParameterName("m_strWebServer_HostName");
                sm_iPort = 443;

                // Only the exact string "https" selects the HTTPS port key; anything else reads
                // the HTTP port. Convert.ToInt32 gives 0 for a null value and throws
                // FormatException for non-numeric text.
                if (sm_strProtocol == "https") // HTTPS
                {
                    sm_iPort = Convert.ToInt32(sysConfigXmlWrapper.GetValueByParameterName("m_uiWebServer_Https_Port"));
                }
                else // HTTP
                {
                    sm_iPort = Convert.ToInt32(sysConfigXmlWrapper.GetValueByParameterName("m_uiWebServer_Port"));
                }

                sm_strInstallPath = CommonRegistry.GetCalledorInstallPath();
            }
        }

        /// <summary>
        /// Get TMCM server's setting info
        /// </summary>
        /// <returns></returns>
        public static TMCMInfo GetTMCMInfo()
        {
            InitData();

            TMCMInfo TmcmInfo = new TMCMInfo();
            // Example: "1" gives SAAS, while "0", empty or any other value gives ENTERPRISE.
            TmcmInfo.RunningMode = (string.IsNullOrEmpty(sm_strRunningMode) || sm_strRunningMode != "1") ? TMCM_SERVER_RUNNING_MODE.ENTERPRISE : TMCM_SERVER_RUNNING_MODE.SAAS;
            TmcmInfo.InstallPath = sm_strInstallPath;

            TmcmInfo.Web = new TMCMInfo.WebConsole();
            TmcmInfo.Web.Protocol = sm_strProtocol;
            TmcmInfo.Web.HostName = sm_strHostName;
            TmcmInfo.Web.Port = sm_iPort;

            return TmcmInfo;
        }

        /// <summary>
        /// Attach TMCM web api secure session id to request
        /// </summary>
        /// <param name="webReq"></param>
        public void AttachWebApiSessionID(ref HttpWebRequest webReq)
        {
            // A null request is ignored without attaching anything.
            if (webReq == null)
            {
                return;
            }

            InitData();

            WebApiSessionIDHelper helper = new WebApiSessionIDHelper();
            // Uses the cached protocol, host and port, with the port passed as a string.
            helper.AttachWebApiSessionID(sm_strProtocol, sm_strHostName, sm_iPort.ToString(), ref webReq);
        }
    }
}
