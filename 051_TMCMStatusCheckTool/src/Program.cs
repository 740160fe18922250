/*
 * Runs a status check of the TMCM services and turns its result into the process exit code. Main
 * sets the TLS versions allowed for outgoing .NET web requests, calls
 * ServicesUtility.CheckTMCMServicesStatus, and logs the numeric code and the name of the returned
 * value. Any exception from the check is logged and reported as the General error code.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using ReturnCode = AlmeZo.CALLEDOR.SaaSUtility.ReturnCode;
using AlmeZo.CALLEDOR.SaaSUtility.Utilities;
using log4net;
using log4net.Core;

namespace TMCMStatusCheckTool
{
    class Program
    {
        private const string TMCM_REG_ROOT = @"SOFTWARE\AlmeZo\TVCS";
        private const string TMCM_REG_KEY_INSTALL_PATH = "HomeDirectory";
        private const string TMCM_REG_KEY_WEB_ADDRESS = "WebAddress";
        private const string TEMP_ODBC_DSN_NAME = "EPAS_TMCMTemp_Database";
        private const string ODBC_INI_REG_ROOT = @"SOFTWARE\ODBC\ODBC.INI";
        private const string ODBCINST_INI_REG_ROOT = @"SOFTWARE\ODBC\ODBCINST.INI";
        private const string ODBC_DRIVER_REG_KEY = @"ODBC Driver 13 for SQL Server";
        private const string SYSTEM_CONFIG_KEY_HOST_NAME = "m_strWebServer_HostName";
        private const int SQL_RETRY_TIMES = 3;
        /// <summary>
        /// The logger is named after the declaring type, Program, so log4net settings for that name
        /// control its output.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        static int Main(string[] args)
        {
            m_log.InfoFormat("======================================== Log Start ==========================================");
            // The result starts as General, so any path that fails before the check returns still
            // reports a general error.
            var ret = ReturnCode.SAAS_ERROR_CODE.General;
            try
            {
                // This must run before the check, because it limits outgoing requests made through
                // ServicePointManager to TLS 1.0, 1.1 or 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ret = new ServicesUtility().CheckTMCMServicesStatus();
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("Exception = {0}", ex.ToString());
                // Every exception is reduced to General, so the caller sees only the code, and the
                // details appear only in the log.
                ret = ReturnCode.SAAS_ERROR_CODE.General;
            }
            m_log.InfoFormat("Return code = {0} ({1})", (int)ret, ret.ToString());
            // The exit code is the enum's integer value, the same number logged just above.
            return (int)ret;
        }
    }
}
