/*
 * Keeps the local web application and its database settings in step. SyncIISKeepAliveSetting reads
 * the keep-alive switch and interval from the system configuration and passes them to a stored
 * procedure. KeepAlive first moves retry zip archives from an error folder back into the
 * direct-insert folder, then sends a GET to the local login page and logs the status. Both methods
 * read from one static configuration wrapper that the constructor loads, so an instance must be
 * built before either method is called.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Xml.XPath;
using System.Threading;
using System.Data.SqlClient;
using System.Data;
using log4net;
using log4net.Config;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using System.Net.Security;

using CALLEDORRegistry = AlmeZo.TMCM.sCloudProcessor.TMCMRegistry;
namespace AlmeZo.CALLEDOR.sCloudProcessor.InternalTask
{
    public class IISKeepAliveScheduleTask
    {
        static readonly ILog m_log = LogManager.GetLogger(typeof(IISKeepAliveScheduleTask));

        /// <summary>
        /// Shared by every instance. The null check in the constructor means the first instance
        /// loads it and later instances reuse the loaded copy.
        /// </summary>
        private static SystemConfigurationXmlWrapper m_sSysCfg = null;

        public IISKeepAliveScheduleTask()
        {
            if (m_sSysCfg == null)
            {
                m_sSysCfg = new SystemConfigurationXmlWrapper();
                m_sSysCfg.LoadFromFile(string.Empty);
            }
        }

        /// <summary>
        /// Never throws: SQL errors and all other errors, including a setting that int.Parse
        /// rejects, are logged and the method returns without calling the procedure.
        /// </summary>
        public void SyncIISKeepAliveSetting(string strConn)
        {
            m_log.DebugFormat("__SyncIISKeepAliveSetting__: Enter SyncIISKeepAliveSetting >>>");

            // Defaults that are used when a setting is missing or empty. For example, an empty
            // enable value with a time value of "120" sends IsEnable=1 and TimeInterval=120.
            int intEnable = 1;
            int intTimeInterval = 300;
            try
            {
                string strEnable = m_sSysCfg.GetValueByParameterName("m_IIS_KeepAlive_Enabled");
                string strTimeInterval = m_sSysCfg.GetValueByParameterName("m_IIS_KeepAlive_TimeoutInSec");
                m_log.DebugFormat("__SyncIISKeepAliveSetting__: strEnable={0}, strTimeInterval={1}", strEnable, strTimeInterval);

                if (!string.IsNullOrEmpty(strEnable))
                {
                    intEnable = int.Parse(strEnable);
                }

                if (!string.IsNullOrEmpty(strTimeInterval))
                {
                    intTimeInterval = int.Parse(strTimeInterval);
                }

                m_log.DebugFormat("__SyncIISKeepAliveSetting__: Ready to exectue sp_SyncIISKeepAliveSetting");
                // The using block disposes the connection even when ExecuteNonQuery throws, and
                // disposal closes it.
                using (SqlConnection conn = new SqlConnection(strConn))
                {
                    m_log.DebugFormat("__SyncIISKeepAliveSetting__: IsEnable={0}, TimeInterval={1}", intEnable, intTimeInterval);

                    SqlCommand cmd = new SqlCommand("sp_SyncIISKeepAliveSetting", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@IsEnable", System.Data.SqlDbType.Int).Value = intEnable;
                    cmd.Parameters.Add("@TimeInterval", System.Data.SqlDbType.Int).Value = intTimeInterval;

                    // The connection is opened only after both parameters are bound, so a failed
                    // Open leaves nothing half-sent.
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                m_log.ErrorFormat("__SyncIISKeepAliveSetting__: SQL Exception={0}", ex.Message);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__SyncIISKeepAliveSetting__: Exception={0}", ex.Message);
            }

            m_log.DebugFormat("__SyncIISKeepAliveSetting__: Leave SyncIISKeepAliveSetting <<<");
        }

        /// <summary>
        /// Nothing here is caught, so a missing source folder, a failing move or a WebException
        /// from GetResponse ends the method with an exception. When it does return, it returns
        /// true.
        /// </summary>
        public bool KeepAlive()
        {
            // When HomeDirectory is empty, the file move is skipped and only the HTTP request
            // runs.
            var HomeDirectory = CALLEDORRegistry.GetValue("\\", "HomeDirectory", "").ToString();
            m_log.DebugFormat("[Cascading error log retry], HomeDirectory:{0}", HomeDirectory);

            if (HomeDirectory.Length > 0)
            {
                string sourceDirectory = HomeDirectory + "\\TempLogReceived\\Error\\DirectInsert";
                string targetDirectory = HomeDirectory + "\\TempLogReceived\\DirectInsert";

                // Only *.zip files at the top level of the source folder are moved. If a file with
                // the same name already exists in the target, File.Move throws and the remaining
                // files stay where they are.
                foreach (string fileName in Directory.GetFiles(sourceDirectory, "*.zip"))
                {
                    m_log.DebugFormat("[Cascading error log retry] FileName:{0}", fileName);
                    File.Move(fileName, Path.Combine(targetDirectory, Path.GetFileName(fileName)));
                }
            }

            m_log.InfoFormat("IISKeepAliveScheduleTask: Enter function 'KeepAlive' >>>");
            string strHostIP = string.Empty;
            // The configuration reads below always replace these initial protocol and port values.
            string strPort = "443";
            string strProtocol = "https";
            int iTimeoutInSeconds = 600;
            StringBuilder strBuilder = new StringBuilder(""); 
            strHostIP = m_sSysCfg.GetValueByParameterName("m_strLoopBackIP");
            strProtocol = m_sSysCfg.GetValueByParameterName("m_strProtocol");
            // Only the exact string "https" selects the HTTPS port. Any other value, including
            // "HTTPS" or an empty string, takes the plain port.
            if (strProtocol == "https")
            {
                strPort = m_sSysCfg.GetValueByParameterName("m_uiWebServer_Https_Port");
            }
            else
            {
                strPort = m_sSysCfg.GetValueByParameterName("m_uiWebServer_Port");
            }
            m_log.InfoFormat("IISKeepAliveScheduleTask: strCMHost = {0}, strCMProtocol = {1}, strCMPort = {2}", strHostIP, strProtocol, strPort);

            string strUrl = string.Format(@"{0}://{1}:{2}/WebApp/Login.aspx", strProtocol, strHostIP, strPort);

            m_log.InfoFormat("IISKeepAliveScheduleTask: strUrl = {0}", strUrl);

            HttpWebRequest request = WebRequest.Create(strUrl) as HttpWebRequest;
            Uri url = new Uri(strUrl);

            //SSL certification verification
            request.ServerCertificateValidationCallback =
                new RemoteCertificateValidationCallback(
                    delegate { return true; }
                );

            request.Method = "GET";
            // 600 seconds × 1000 gives 600000 milliseconds, which is the unit
            // HttpWebRequest.Timeout uses.
            request.Timeout = iTimeoutInSeconds * 1000;
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = 0;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                m_log.InfoFormat("IISKeepAliveScheduleTask: StatusCode = {0} from server {1}.", response.StatusCode, response.Server);
                // This branch is reached only for statuses that GetResponse does not turn into a
                // WebException. Error statuses throw before reaching it.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    m_log.DebugFormat("IISKeepAliveScheduleTask: Start to retrieve page content.");
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // The page body is read only so it can be logged. It is not returned,
                            // and the return value does not depend on it.
                            strBuilder.Append(reader.ReadToEnd());
                            m_log.DebugFormat("IISKeepAliveScheduleTask: strResult = \n{0}", strBuilder.ToString());
                        }
                    }
                }
                else
                {
                    m_log.InfoFormat("IISKeepAliveScheduleTask: Cannot get response from server {0} - status code {1}", strUrl, response.StatusCode);
                }
            }
            m_log.InfoFormat("IISKeepAliveScheduleTask: Leave function 'KeepAlive' <<<");
            return true;
        }
    }
}
