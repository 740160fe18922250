/*
 * Sends one scheduled task as an HTTP form POST to a web controller. CommonProxyTask.ProxyTask
 * takes the first row of a schedule table and copies each column into a TaskDispatcher as
 * URL-encoded pairs. Along the way it decrypts and may rewrite the Parameters column and works out
 * the server type. When the type is valid and connection details are found, it calls Send. Send
 * joins the pairs, posts them to sco_controller.php for OfficeScan or task_controller.php
 * otherwise, and returns the response body. On failure it returns "-1" and records the message in
 * a static field. When the server type is Invalid, ProxyTask deletes the schedule and resets the
 * task status.
 */
#define _INNODE_VA_SCOUT
using System;
using System.Data;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.Specialized;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web;

using log4net;

using AlmeZo.CALLEDOR.sCloudProcessor.CommandInternalTask;

using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Web.Utilities;

using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using GenericScheduleTask = AlmeZo.CALLEDOR.Utilities.GenericScheduleTask;

namespace AlmeZo.CALLEDOR.sCloudProcessor.CommonSender
{
    /// <summary>
    /// Each instance holds the pairs for one request; the error message and the timeout are static
    /// and shared by all instances.
    /// </summary>
    internal class TaskDispatcher
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TaskDispatcher));
        private const string SYSCONFIG_m_TaskModuleIssueTimeoutInSecs = "m_TaskModuleIssueTimeoutInSecs";
        /// <summary>
        /// Returns the static value, which reflects the most recent failure of any instance and is
        /// not cleared when a later send succeeds.
        /// </summary>
        public string getLastErrorMsg() { return lastErrorMsg; }
        static string lastErrorMsg = String.Empty;
        const string WEBAPISESSION = "CALLEDORWebApiSession";
        const int DEFAULT_TaskModuleIssueTimeoutInSecs = 480;
        /// <summary>
        /// Zero means the setting has not been loaded yet.
        /// </summary>
        static int TaskModuleIssueTimeoutInSecs = 0;

        private void setLastErrorMsg(string errMsg) {
            lastErrorMsg = errMsg;
        }

        /// <summary>
        /// A missing or non-numeric setting is caught and replaced by 480. A configured 0 leaves
        /// the field at zero, so the file is read again on every call.
        /// </summary>
        private static int GetTaskModuleIssueTimeoutInSecs()
        {
            if (TaskModuleIssueTimeoutInSecs == 0)
            {
                try
                {
                    SystemConfigurationXmlWrapper oXml = new SystemConfigurationXmlWrapper();
                    oXml.LoadFromFile();
                    TaskModuleIssueTimeoutInSecs = Int32.Parse(oXml.GetValueByParameterName(SYSCONFIG_m_TaskModuleIssueTimeoutInSecs));
                }
                catch(Exception e) {
                    Logger.Error(e.Message);
                    TaskModuleIssueTimeoutInSecs = DEFAULT_TaskModuleIssueTimeoutInSecs;
                }
                Logger.DebugFormat("{0}: m_TaskModuleIssueTimeoutInSecs({1})", MethodBase.GetCurrentMethod().Name,
                    TaskModuleIssueTimeoutInSecs);
            }
            return TaskModuleIssueTimeoutInSecs;
        }
        /// <summary>
        /// Maps each key to a ready-made "key=encodedValue" string; only the value is encoded.
        /// </summary>
        Dictionary<string, string> kvs_ = new Dictionary<string, string>();
        public TaskDispatcher() {
        }

        public TaskDispatcher AddOrUpdate(string key, string value)
        {
            // For example, AddOrUpdate("Name", "a b&c") stores "Name=a+b%26c"; adding the same key
            // again replaces the earlier entry.
            kvs_[key] = String.Format("{0}={1}", key, System.Web.HttpUtility.UrlEncode(value));
            return this;
        }
        /// <summary>
        /// Clears only the pairs; the static error message is left as it is.
        /// </summary>
        public void Reset() {
            kvs_ = new Dictionary<string,string>();
        }   

        /// <summary>
        /// Returns true for every certificate, so handshakes never fail on certificate validation,
        /// whatever errors are reported.
        /// </summary>
        public static bool TrustAllCertificatesCallback(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            return true;
        }

        /// <summary>
        /// Loads the timeout once, before any instance is used.
        /// </summary>
        static TaskDispatcher()
        {
            GetTaskModuleIssueTimeoutInSecs();
        }

        public string Send(string sCloudProtocol, string sCloudServer, string sCloudPort, int iServerType)
        {
            try
            {
                // Pairs are joined in dictionary enumeration order, giving a body such as
                // "ScheduleTaskIDNumber=5&Name=x".
                List<string> p = new List<string>(kvs_.Values);
                string urlEncodedString = String.Join("&", p.ToArray());
                // UrlEncode output is plain ASCII, so the byte count equals the string length used
                // for ContentLength.
                byte[] rawData = Encoding.ASCII.GetBytes(urlEncodedString);
                
                string toUrl = "";
                if (iServerType == (int)ProdoctServerType.OfficeScan)
                {
                    toUrl = String.Format("{0}://{1}:{2}/WebApp/widget/sco_controller.php", sCloudProtocol, sCloudServer, sCloudPort);
                }
                else
                {
                    //Task Module
                    toUrl = String.Format("{0}://{1}:{2}/WebApp/widget/task_controller.php", sCloudProtocol, sCloudServer, sCloudPort);
                }
                HttpWebRequest httpWebRequest_;

                // Builds a separate copy only for logging, with the nested Parameters string
                // expanded and password keys removed; the request body itself is unchanged.
                if (Logger.IsInfoEnabled)
                {
                    NameValueCollection logParams = HttpUtility.ParseQueryString(urlEncodedString);
                    if (!String.IsNullOrEmpty(logParams.Get("Parameters")))
                    {
                        logParams.Add(HttpUtility.ParseQueryString(HttpUtility.UrlDecode(logParams.Get("Parameters"))));
                        logParams.Remove("Parameters");
                    }
                    logParams.Remove("ProxyPassword");
                    logParams.Remove("Password");
                    Logger.InfoFormat("[{0}]: TaskURI({1}) : TaskParams({2})", MethodBase.GetCurrentMethod().Name, toUrl, logParams.ToString());
                }

                httpWebRequest_ = (HttpWebRequest)WebRequest.Create(toUrl);
                httpWebRequest_.Method = "POST";
                httpWebRequest_.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest_.ContentLength = rawData.Length;
                // Converts seconds to milliseconds, so the default of 480 becomes 480000.
                httpWebRequest_.Timeout = (GetTaskModuleIssueTimeoutInSecs() * 1000);
                // A null proxy makes the request connect directly, without any proxy.
                httpWebRequest_.Proxy = null;
                //without this we will get exception : The underlying connection was closed: Could not establish trust relationship for the SSL/TLS secure channel.
                httpWebRequest_.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(TaskDispatcher.TrustAllCertificatesCallback);

                WebApiSessionIDHelper webApiHelp_ = new WebApiSessionIDHelper();
                // Headers are attached before GetRequestStream is called, because HttpWebRequest
                // does not allow header changes once the body stream is open.
                webApiHelp_.AttachWebApiSessionID(sCloudProtocol, sCloudServer, sCloudPort, ref httpWebRequest_);
                webApiHelp_.AttachWGFValidationItem(null, sCloudProtocol, sCloudServer, sCloudPort, ref httpWebRequest_);

                using (Stream str = httpWebRequest_.GetRequestStream())
                {
                    str.Write(rawData, 0, rawData.Length);
                }

                // get response
                using (HttpWebResponse httpWebResponse_ = (HttpWebResponse)httpWebRequest_.GetResponse())
                {
                    using (Stream s = httpWebResponse_.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(s))
                        {
                            // The whole response body is returned as-is and is not parsed.
                            string result = reader.ReadToEnd();
                            Logger.DebugFormat("{0}, To({1}), Result({2})", MethodBase.GetCurrentMethod().Name, toUrl, result);
                            return result;
                        }
                    }

                }
            }
            catch (System.Data.SqlClient.SqlException gs)
            {
                // Returns the same "-1" as other failures but does not update lastErrorMsg.
                Logger.ErrorFormat("[{0}] : DB Exception", MethodBase.GetCurrentMethod().Name, gs.Message);
                return "-1";
            }
            catch (System.Exception b)
            {
                Logger.ErrorFormat("[{0}] TaskDispatcher SendRequest Exception: {1}", MethodBase.GetCurrentMethod().Name, b.Message, b.ToString());
                setLastErrorMsg(b.Message);
                
                string requestParams = string.Empty; 
                // Logs the stored Parameters entry, decoded and with password keys removed, to
                // help trace the failed request.
                if (kvs_.TryGetValue("Parameters", out requestParams))
                {
                    NameValueCollection logParams = HttpUtility.ParseQueryString(HttpUtility.UrlDecode(requestParams));
                    logParams.Remove("ProxyPassword");
                    logParams.Remove("Password");
                    Logger.ErrorFormat("[{0}] TaskDispatcher SendRequest Exception. Parameters: {1}", MethodBase.GetCurrentMethod().Name, logParams.ToString());
                }
                return "-1";
            }
        }
    }

    internal class CommonProxyTask
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CommonProxyTask));
        /// <summary>
        /// Uses only the first row, which must have ScheduleID and ScheduleName columns; casting
        /// ScheduleName to string throws if the value is DBNull.
        /// </summary>
        public static void ProxyTask(string connString, DataTable scheTask, string scheID)
        {
            DataRow dataRow = scheTask.Rows[0];
            Logger.DebugFormat("[{0}]: Generic Schedule Task {1}", MethodBase.GetCurrentMethod().Name, dataRow["ScheduleID"].ToString());
            TaskDispatcher dispatcher = new TaskDispatcher();
            int iServerType = -1;
            string strParam = string.Empty;
            NameValueCollection nvc = new NameValueCollection();
            
            // Each column becomes a form field in table order; the ID column is sent under the
            // name ScheduleTaskIDNumber.
            foreach (DataColumn dc in scheTask.Columns)
            {
                Logger.DebugFormat("[{0}] From ScheduleTask: {1},{2}", MethodBase.GetCurrentMethod().Name, dc.ColumnName, dataRow[dc.ColumnName].ToString());
                if (dc.ColumnName == "ID")
                {
                    dispatcher.AddOrUpdate("ScheduleTaskIDNumber", dataRow[dc.ColumnName].ToString());
                }
                else if (dc.ColumnName == "Parameters")
                {
                    // If ScheduleName is empty, strParam stays empty and the server type is looked
                    // up with an empty string.
                    if ((string)scheTask.Rows[0]["ScheduleName"] != string.Empty)
                    {
                        strParam = GenericScheduleTask.GenericScheduleTask.DescryptSchedulerParameter(dataRow["Parameters"].ToString());
                        // nvc is used only in log messages, so passwords are removed from it while
                        // strParam still carries them.
                        nvc = HttpUtility.ParseQueryString(strParam);
                        nvc.Remove("ProxyPassword");
                        nvc.Remove("Password");
                    }
                    iServerType = GenericScheduleTask.GenericScheduleTask.GetServerTypeByParameter(connString, strParam);
                    if (iServerType == (int)ProdoctServerType.Invalid)
                    {
                        //Server has been deleted or server's parameter dose not contain valid serverType.
                        Logger.DebugFormat("[{0}]: delete Scheduler while server deleting from tb_server_list {1} : {2}", 
                            MethodBase.GetCurrentMethod().Name, dataRow["ScheduleID"].ToString(), nvc.ToString());
                        GenericScheduleTask.GenericScheduleTask.WSIDeleteScheduleTaskWithRetryTime(connString, dataRow["ScheduleID"].ToString());
                        int retValue = GenericScheduleTask.GenericScheduleTask.WSISetScheduleTaskStatus(connString, scheID, (short)PoliciyTaskStatus.NORMAL);
                        Logger.DebugFormat("{0}: ScheID({1}) SET TASK to Normal <-- : {2}", MethodBase.GetCurrentMethod().Name, scheID, retValue.ToString());
                        // Stops reading columns, so no column after Parameters is added for this
                        // row.
                        break;
                    }

                    // Every type except HOSTED_EP has its proxy settings rewritten, and the
                    // parameter string is parsed again for logging.
                    if (iServerType != (int)ProdoctServerType.HOSTED_EP)
                    {
                        Logger.DebugFormat("[{0}]: Modify ProxyParameter for web proxy setting: {1}", MethodBase.GetCurrentMethod().Name, nvc.ToString());
                        strParam = GenericScheduleTask.GenericScheduleTask.ModifyProxyParameterByParameter(connString, strParam, iServerType);
                        nvc = HttpUtility.ParseQueryString(strParam);
                        nvc.Remove("ProxyPassword");
                        nvc.Remove("Password");
                    }
                    else
                    {
                        Logger.DebugFormat("[{0}]: ServerVisibility Will handle the internal proxy setting : {1} : ServerType : {2}", 
                            MethodBase.GetCurrentMethod().Name, nvc.ToString(), ((ProdoctServerType)iServerType).ToString());
                    }

                    // The decrypted and possibly rewritten string is URL-encoded once more by
                    // AddOrUpdate.
                    dispatcher.AddOrUpdate(dc.ColumnName, strParam);
                }
                else if (dc.ColumnName == "LastUpdateUTCTime") {
                    // The value is marked as UTC and written in round-trip "o" format, ending in
                    // "Z"; a DBNull value makes the cast throw.
                    dispatcher.AddOrUpdate(dc.ColumnName, DateTime.SpecifyKind((DateTime)dataRow[dc.ColumnName], DateTimeKind.Utc).ToString("o"));
                } else {
                    dispatcher.AddOrUpdate(dc.ColumnName, dataRow[dc.ColumnName].ToString());
                }
           }

            // Still -1 when the table has no Parameters column, in which case nothing is sent.
            if (iServerType != -1)
            {
                string sCloudProtocol = "", sCloudServer = "", sCloudPort = "";

                // Fills protocol, server and port through ref parameters; when it returns false,
                // the only trace is a debug log line.
                if (GenericScheduleTask.GenericScheduleTask.GetProxyIPCConnectionInformation(connString, ref sCloudProtocol, ref sCloudServer, ref sCloudPort))
                {
                    Logger.DebugFormat("{0}: ScheID({1}) schedule task dispatcher.Send : strParameter: {2} ", MethodBase.GetCurrentMethod().Name, scheID, nvc.ToString());
                    // The result of Send is ignored, so a failure shows only in the logs and in
                    // the static lastErrorMsg.
                    dispatcher.Send(sCloudProtocol, sCloudServer, sCloudPort, iServerType);
                }
                else
                    Logger.DebugFormat("{0}: ScheID({1}) GetProxyIPCConnectionInformation NULL", MethodBase.GetCurrentMethod().Name, scheID);
            }
        }
    }
}
