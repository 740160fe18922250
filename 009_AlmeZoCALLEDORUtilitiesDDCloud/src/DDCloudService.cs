/*
 * Keeps a locally stored DDCloud sandbox account in step with the license activation codes, and
 * pulls suspicious-object analysis results from the DDCloud service so they can be forwarded on.
 * SyncDDCloudServerStatus reads the license codes and the stored settings.
 * GetOpCodeToDDCloudServer then picks an OpCode, and the matching method registers, updates,
 * deletes and registers again, or drops the local settings. DDCloudSOSync runs under a
 * machine-wide named mutex. It pulls the analysis list since the last sample time, downloads each
 * stored task's zip, takes its blacklist.xml, fetches summaries, merges summary fields into the
 * XML and sends each merged document through McpBlackListUtility. Between these steps the methods
 * share instance state: three dictionaries keyed by task ID, the tracking entity ctentity with its
 * CommandTracking manager command, and syncFrom. Most failures are logged and turned into false
 * results rather than thrown.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.SuspiciousObjectsModule;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

using AlmeZo.TMCM.Utilities.WebUtilities;
namespace AlmeZo.CALLEDOR.Utilities.DDCloud
{
    public class DDCloudService
    {
        /// <summary>
        /// Static logger shared by every instance; each method logs its entry and exit with the
        /// method name.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(DDCloudService));
        /// <summary>
        /// Connection string passed to every manager, license module and tracking object this class
        /// creates; it is set once in the constructor.
        /// </summary>
        private string m_conn;
        private StringTableXmlWrapper m_stringTable;
        /// <summary>
        /// Tracking record for the current sync run, rebuilt by initialCommandTracking. Items are
        /// found by Parameters equal to a task ID. It stays null until pullAnalysisList fails or
        /// getUnPulledAnalysisList finds stored tasks.
        /// </summary>
        public CommandTrackingEntity ctentity;
        /// <summary>
        /// Manager that created the current tracking record. DDCloudSOSync later calls
        /// UpdateCommandTracking on it, so it must have been assigned earlier in the same run.
        /// </summary>
        private CommandTracking command;
        /// <summary>
        /// Language read from configuration. It selects the string table language, and the value
        /// "fr_FR" switches the AnalyzeTime date format to day-first.
        /// </summary>
        private readonly string strCALLEDORLanguage;
        private readonly string m_strResourcePath;
        /// <summary>
        /// Static, so every instance shares it; analyzeXmlandForwardToCgiDelegate replaces it with
        /// a fresh, initialised utility on each call.
        /// </summary>
        private static McpBlackListUtility m_mcpBlackList;
        /// <summary>
        /// Set only by the DDCloudSOSync overload that takes a user; initialCommandTracking copies
        /// its UserName into UserAccessID, or uses an empty string when it is null.
        /// </summary>
        private CALLEDOR_MembershipUser m_objUser;
        private readonly string m_strLoopBackIP;
        private System.Threading.Mutex mutex;

        /// <summary>
        /// Keys passed to m_stringTable.GetDisplayNameByID. DDCLOUDSYNCSOUIString is the section
        /// name, and the ID_ strings below are the entry IDs for the submitted, failed and
        /// succeeded messages of each task.
        /// </summary>
        public readonly string DDCLOUDSYNCSOUIString = "DDCLOUDSYNCSOUIString";
        public string ID_DDCLOUD_Submit_SYNCSO = "ID_DDCLOUD_Submit_SYNCSO";
        public string ID_DDCLOUD_Failure_SYNCSO = "ID_DDCLOUD_Failure_SYNCSO";
        public string ID_DDCLOUD_Success_SYNCSO = "ID_DDCLOUD_Success_SYNCSO";
        private string ID_DDCLOUD_Failure_PULLSO = "ID_DDCLOUD_Failure_PULLSO";
        private string ID_DDCLOUD_Failure_SYNCSO_ByDDCloud = "ID_DDCLOUD_Failure_SYNCSO_ByDDCloud";
        /// <summary>
        /// Overwritten by DDCloudSOSync with its from argument. The value "SyncNowButton" selects
        /// message IDs 11015 and 11014; any other value selects 11011 and 11010.
        /// </summary>
        private string syncFrom = "sCloudProcessor";
        /// <summary>
        /// Loaded in the constructor and read again later for the zip password, the product GUID
        /// and the default scan actions.
        /// </summary>
        SystemConfigurationXmlWrapper syscfgWrapper = new SystemConfigurationXmlWrapper();

        /// <summary>
        /// Task ID to raw blacklist XML, filled from stored row content or from freshly downloaded
        /// packages. Dictionary.Add throws on a task ID already present in this instance.
        /// </summary>
        Dictionary<string, string> dicBlackListInfo = new Dictionary<string, string>();
        /// <summary>
        /// Summary item id to SummaryItem, holding only items whose taskStatus is 20;
        /// mergeBlackListwithSummary matches task IDs against these keys.
        /// </summary>
        Dictionary<string, SummaryItem> dicBlackListSummaryInfo = new Dictionary<string, SummaryItem>();
        /// <summary>
        /// Task ID to merged XML, ready to forward. DDCloudSOSync walks it after
        /// getUnPulledAnalysisList returns.
        /// </summary>
        Dictionary<string, string> dicBigBlackListInfo = new Dictionary<string, string>();
        CommandItemTrackingStatus citStatus = CommandItemTrackingStatus.Successful;

        /// <summary>
        /// Result of GetOpCodeToDDCloudServer. SyncDDCloudServerStatus switches on it to choose the
        /// action; None means the stored settings already match the license.
        /// </summary>
        public enum OpCode
        {
            None = 0,
            Register = 1,
            Update = 2,
            Reregister = 3,
            DeleteSettings = 4
        }

        /// <summary>
        /// Reads the system configuration once. The resource path, language and loopback IP all
        /// come from it, and the string table is loaded for that language so later tracking
        /// messages use it.
        /// </summary>
        public DDCloudService(string connectionStr)
        {
            m_conn = connectionStr;
            syscfgWrapper.LoadFromFile("");
            // The install path is concatenated directly with "WebUI\...", so the configured value
            // must end with a backslash. For example, "C:\App\" gives
            // "C:\App\WebUI\WebApp\App_Data\".
            m_strResourcePath = syscfgWrapper.GetValueByParameterName("m_strTMS_InstallPath") + "WebUI\\WebApp\\App_Data\\";
            strCALLEDORLanguage = syscfgWrapper.GetValueByParameterName("m_strTMS_Language");
            m_stringTable = (StringTableXmlWrapper)(XmlResourceManager.GetStringTableResource(m_strResourcePath + "StringTable.xml", strCALLEDORLanguage));
            m_strLoopBackIP = syscfgWrapper.GetValueByParameterName("m_strLoopBackIP");
        }

        /// <summary>
        /// Returns true for None and DeleteSettings, and otherwise the result of the remote call.
        /// Because GetOpCodeToDDCloudServer swallows its own exceptions and then reports None, a
        /// failure while reading the license or the settings also yields true here.
        /// </summary>
        public bool SyncDDCloudServerStatus()
        {
            m_log.DebugFormat(">>>> Enter {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool r = false;
            //1. Get necessary information
            //2. Determine opCode
            //3. Execute corresponding procedure
            try
            {
                // Placeholders only: both are replaced through ref by GetOpCodeToDDCloudServer
                // before any case uses them.
                DDCloudSettings settings = new DDCloudSettings();
                TMCMACInfo acInfo = new TMCMACInfo();
                switch (GetOpCodeToDDCloudServer(ref acInfo, ref settings))
                {
                    case OpCode.None:
                        r = true;
                        break;
                    case OpCode.Register:
                        r = RegisterToDDCloudServer(acInfo);
                        break;
                    case OpCode.Update:
                        r = UpdateToDDCloudServer(settings);
                        break;
                    case OpCode.Reregister:
                        r = ReregisterToDDCloudServer(acInfo);
                        break;
                    // Removes only the local settings row and sends nothing to the server, unlike
                    // DeleteFromDDCloudServer.
                    case OpCode.DeleteSettings:
                        DDCloudSettingsManager manager = new DDCloudSettingsManager(m_conn);
                        manager.DeleteSettings();
                        r = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            m_log.DebugFormat("<<<< Leave {0}, return {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, r);
            return r;
        }

        /// <summary>
        /// Decision table. If DDCloud is activated and not expired: an empty stored DDCloud code
        /// gives Register, a changed DDCloud code gives Reregister, and a changed product code
        /// gives Update. If it is expired or not activated while a DDCloud code is stored, the
        /// result is DeleteSettings; otherwise None. Example: activated, stored DDCloud code "AB",
        /// license "ab", product code changed → the comparison ignores case, so the result is
        /// Update.
        /// </summary>
        private OpCode GetOpCodeToDDCloudServer(ref TMCMACInfo acInfo, ref DDCloudSettings ddcSettings)
        {
            m_log.DebugFormat(">>>> Enter {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
            OpCode r = OpCode.None;
            try
            {
                TMCMACInfo tmp = new TMCMACInfo();
                LicenseManagementModule licMgt = new LicenseManagementModule(m_conn);
                licMgt.GetCalledorACInfo(ref tmp);
                // acInfo is assigned only after GetCalledorACInfo returns, so if that call throws,
                // the caller keeps its placeholder object.
                acInfo = tmp;
                DDCloudSettingsManager manager = new DDCloudSettingsManager(m_conn);
                ddcSettings = manager.GetSettings();
                bool bDDCActivated = acInfo.DDCloud.IsActivated;
                bool bDDCExpired = acInfo.DDCloud.IsExpired;
                // Comparison ignores case. Two nulls compare equal, while null against a non-empty
                // code counts as changed.
                bool bDDCAcChanged = string.Compare(acInfo.DDCloud.ACKey, ddcSettings.DDCloudAC, true) != 0;
                bool bCALLEDORAcChanged = string.Compare(acInfo.ACKey, ddcSettings.TMCMAC, true) != 0;
                m_log.DebugFormat("bDDCActivated:{0}, bDDCExpired:{1}, bDDCAcChanged:{2}, bCALLEDORAcChanged:{3}", bDDCActivated, bDDCExpired, bDDCAcChanged, bCALLEDORAcChanged);
                if (bDDCActivated && !bDDCExpired)
                {
                    // The order matters: when both codes changed, Reregister wins over Update.
                    if (string.IsNullOrEmpty(ddcSettings.DDCloudAC)) r = OpCode.Register;
                    else if (bDDCAcChanged) r = OpCode.Reregister;
                    else if (bCALLEDORAcChanged) r = OpCode.Update;
                }
                else if (bDDCExpired && !string.IsNullOrEmpty(ddcSettings.DDCloudAC))
                {
                    r = OpCode.DeleteSettings;
                }
                else if (!bDDCActivated && !string.IsNullOrEmpty(ddcSettings.DDCloudAC))
                {
                    r = OpCode.DeleteSettings;
                }
                // For Update, the settings handed back already carry the license's codes, so
                // UpdateToDDCloudServer sends them and then saves them.
                if (OpCode.Update == r)
                {
                    ddcSettings.TMCMAC = acInfo.ACKey;
                    ddcSettings.DDCloudAC = acInfo.DDCloud.ACKey;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            m_log.DebugFormat("<<<< Leave {0}, return opCode={1}", System.Reflection.MethodBase.GetCurrentMethod().Name, r.ToString());
            return r;
        }

        /// <summary>
        /// POSTs both codes as serialized XML, follows at most one 301 redirect, and counts only
        /// 201 Created as success. On success it stores the returned account fields as the local
        /// settings. A tracking record with message 11012 is written afterwards whether the call
        /// succeeded or not.
        /// </summary>
        private bool RegisterToDDCloudServer(TMCMACInfo acInfo)
        {
            bool r = false;
            m_log.DebugFormat(">>>> Enter {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                DDCloudRegisterParm.account reqBody = new DDCloudRegisterParm.account();
                reqBody.productAc = acInfo.ACKey;
                reqBody.ddcloudAc = acInfo.DDCloud.ACKey;
                string requestBody = "";
                using (System.IO.StringWriter sw = new System.IO.StringWriter())
                {
                    System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(DDCloudRegisterParm.account));
                    xs.Serialize(sw, reqBody);
                    requestBody = sw.ToString();
                }
                m_log.DebugFormat("requestBody:{0}", requestBody);
                DDCloudHttpClient client = new DDCloudHttpClient();
                client.Method = "POST";
                client.Uri = "/v3/account/sandbox/client";
                client.Headers = new Dictionary<string, string>();
                client.Headers["Accept"] = "application/xml";
                client.Headers["Content-Type"] = "application/xml";
                client.RequestBody = requestBody;
                System.Net.HttpStatusCode httpStatusCode = System.Net.HttpStatusCode.OK;
                string strResp = string.Empty;
                Dictionary<string, string> respHeaders = new Dictionary<string, string>();
                DDCloudHttpClient.DDCLOUD_ERROR_TYPE err = DDCloudHttpClient.DDCLOUD_ERROR_TYPE.OK;
                // The last argument is false here, while the update, delete and pull calls pass
                // true.
                client.Send(ref httpStatusCode, ref strResp, out err, out respHeaders, false);
                // Process http status code "301" return from server 
                if (System.Net.HttpStatusCode.MovedPermanently == httpStatusCode)
                {
                    // Reading a missing Location header throws KeyNotFoundException; the catch
                    // below logs it and the method returns false.
                    String strNewURL = respHeaders["Location"];
                    m_log.InfoFormat("respHeaders[Location]:{0}", strNewURL);
                    UriBuilder uri = new UriBuilder(strNewURL);
                    // Host becomes scheme, "://", host name, ":" and port taken from Location, and
                    // Uri takes only its path, so any query part of Location is dropped. An https
                    // location without an explicit port gets 443 from UriBuilder.
                    client.Host = String.Format("{0}{1}{2}:{3}", uri.Scheme, Uri.SchemeDelimiter, uri.Host, uri.Port);
                    client.Uri = uri.Path;
                    m_log.InfoFormat("HttpStatusCode.Moved. [New Host]:{0}, [New Path]:{1}", client.Host, client.Uri);
                    // Only one redirect is followed; a second 301 falls into the not-Created
                    // branch and is logged as a failure.
                    client.Send(ref httpStatusCode, ref strResp, out err, out respHeaders, false);
                }
                if (System.Net.HttpStatusCode.Created != httpStatusCode)
                {
                    m_log.ErrorFormat("Register to DDCloud Failed. ResponseCode:{0}, ResponseData:{1}", httpStatusCode.ToString(), strResp);
                }
                else
                {
                    m_log.DebugFormat("Register to DDCloud succeed. httpStatusCode:{0}, strResp:{1}", httpStatusCode.ToString(), strResp);
                    DDCloudRegisterResp.account respBody = new DDCloudRegisterResp.account();
                    using (System.IO.TextReader sr = new System.IO.StringReader(strResp))
                    {
                        System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(DDCloudRegisterResp.account));
                        respBody = (DDCloudRegisterResp.account)xs.Deserialize(sr);
                    }
                    m_log.DebugFormat("uuid:{0}", respBody.uuid);
                    DDCloudSettings ddcSettings = new DDCloudSettings();
                    // EnableStatus 1 is the flag DDCloudSOSync checks before it pulls anything.
                    ddcSettings.EnableStatus = 1;
                    ddcSettings.ClientUUID = respBody.uuid;
                    ddcSettings.ApiKey = respBody.apiKey;
                    ddcSettings.ApiServer = respBody.apiServer;
                    ddcSettings.FileSandboxQuota = respBody.fileSandboxQuota;
                    ddcSettings.FileSandboxInstance = respBody.fileSandboxInstance;
                    // Stores the codes that were sent, so the next GetOpCodeToDDCloudServer finds
                    // them equal to the license and returns None.
                    ddcSettings.TMCMAC = reqBody.productAc;
                    ddcSettings.DDCloudAC = reqBody.ddcloudAc;
                    var objDDCloudAcMgr = new DDCloudSettingsManager(m_conn);
                    objDDCloudAcMgr.UpsertSettings(ddcSettings, true);
                    r = true;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            //Update Command Tracking
            try
            {
                // Kept in its own try block so that a failure to write the tracking record cannot
                // change the registration result r.
                CommandTrackingEntity objTrackingEntity = new CommandTrackingEntity();
                objTrackingEntity.MessageID = 11012;
                Account objAccount = new Account(m_conn);
                objTrackingEntity.UserAccessID = String.Empty;

                CommandItemTrackingEntity objTrackingItemEntity = new CommandItemTrackingEntity();
                objTrackingItemEntity.MessageID = 11012;
                objTrackingItemEntity.ReceiverID = AlmeZo.CALLEDOR.Utilities.WebUtilities.CALLEDORMachineInfo.GetSystemIDGuid(m_conn);
                objTrackingItemEntity.Status = r ? CommandItemTrackingStatus.Successful : CommandItemTrackingStatus.Error;
                objTrackingItemEntity.Parameters = string.Empty;
                // The success or failure text comes from the DDCLOUD_COMMAND_TRACKING section and
                // does not include the HTTP status.
                objTrackingItemEntity.ErrorDescription = m_stringTable.GetDisplayNameByID(r ? "ID_DDCLOUD_CMD_REG_Success" : "ID_DDCLOUD_CMD_REG_Failure", "SLF_PRODUCT_TVCS", "DDCLOUD_COMMAND_TRACKING");
                objTrackingEntity.Items.Add(objTrackingItemEntity);
                CommandTracking trackingMgr = new CommandTracking(m_conn);
                trackingMgr.CreateNewCommandTracking(objTrackingEntity);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Update Command Tracking Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            m_log.DebugFormat("<<<< Leave {0}, return {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, r);
            return r;
        }

        /// <summary>
        /// Sends a PATCH with two replace items, one for each code, and treats only 200 OK as
        /// success. Called with no argument, it resends the stored settings unchanged. On a non-OK
        /// reply it returns false before saving, so the next GetOpCodeToDDCloudServer still sees
        /// the changed code and again chooses Update.
        /// </summary>
        public bool UpdateToDDCloudServer(DDCloudSettings ddcSettings = null)
        {
            bool r = false;
            m_log.DebugFormat(">>>> Enter {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                DDCloudSettingsManager manager = new DDCloudSettingsManager(m_conn);
                if (null == ddcSettings)
                {
                    ddcSettings = manager.GetSettings();
                }

                DDCloudUpdateParm.account reqBody = new DDCloudUpdateParm.account();
                // Each item sets only one of productAc or ddcloudAc; the other field is left unset
                // on that item.
                reqBody.accountItem = new DDCloudUpdateParm.accountAccountItem[2];
                reqBody.accountItem[0] = new DDCloudUpdateParm.accountAccountItem();
                reqBody.accountItem[0].op = "replace";
                reqBody.accountItem[0].productAc = ddcSettings.TMCMAC;
                reqBody.accountItem[1] = new DDCloudUpdateParm.accountAccountItem();
                reqBody.accountItem[1].op = "replace";
                reqBody.accountItem[1].ddcloudAc = ddcSettings.DDCloudAC;
                string requestBody = string.Empty;
                using (System.IO.StringWriter sw = new System.IO.StringWriter())
                {
                    System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(DDCloudUpdateParm.account));
                    xs.Serialize(sw, reqBody);
                    requestBody = sw.ToString();
                }
                m_log.DebugFormat("requestBody:{0}", requestBody);

                DDCloudHttpClient client = new DDCloudHttpClient();
                client.Method = "PATCH";
                client.Uri = "/v3/account/sandbox/client";
                client.Headers = new Dictionary<string, string>();
                client.Headers["Accept"] = "application/xml";
                client.Headers["Content-Type"] = "application/xml";
                client.RequestBody = requestBody;
                System.Net.HttpStatusCode httpStatusCode = System.Net.HttpStatusCode.OK;
                string strResp = string.Empty;
                Dictionary<string, string> respHeaders = new Dictionary<string, string>();
                DDCloudHttpClient.DDCLOUD_ERROR_TYPE err = DDCloudHttpClient.DDCLOUD_ERROR_TYPE.OK;
                client.Send(ref httpStatusCode, ref strResp, out err, out respHeaders, true);
                if (System.Net.HttpStatusCode.OK != httpStatusCode)
                {
                    m_log.ErrorFormat("Update to DDCloud Failed. ResponseCode:{0}, ResponseData:{1}", httpStatusCode.ToString(), strResp);
                    return false;
                }

                manager = new DDCloudSettingsManager(m_conn);
                // Saved only after the server accepted the change, which keeps the local codes in
                // step with what the server has.
                manager.UpsertSettings(ddcSettings);
                m_log.DebugFormat("Update to DDCloud succeed. httpStatusCode:{0}, strResp:{1}", httpStatusCode.ToString(), strResp);
                r = true;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            m_log.DebugFormat("<<<< Leave {0}, return {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, r);
            return r;
        }

        /// <summary>
        /// Sends DELETE for the account and then deletes the local settings whatever status came
        /// back. It returns true in every case, including after an exception, so
        /// ReregisterToDDCloudServer always goes on to register.
        /// </summary>
        private bool DeleteFromDDCloudServer()
        {
            m_log.DebugFormat(">>>> Enter {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                DDCloudHttpClient client = new DDCloudHttpClient();
                client.Method = "DELETE";
                client.Uri = "/v3/account";
                System.Net.HttpStatusCode httpStatusCode = System.Net.HttpStatusCode.OK;
                string strResp = string.Empty;
                Dictionary<string, string> respHeaders = new Dictionary<string, string>();
                DDCloudHttpClient.DDCLOUD_ERROR_TYPE err = DDCloudHttpClient.DDCLOUD_ERROR_TYPE.OK;
                client.Send(ref httpStatusCode, ref strResp, out err, out respHeaders, true);
                if (System.Net.HttpStatusCode.OK != httpStatusCode)
                {
                    m_log.ErrorFormat("Delete from DDCloud Failed. ResponseCode:{0}, ResponseData:{1}", httpStatusCode.ToString(), strResp);
                }
                else
                {
                    m_log.DebugFormat("Delete from DDCloud succeed. httpStatusCode:{0}, strResp:{1}", httpStatusCode.ToString(), strResp);
                }
                // Inside the try block: if Send throws, the local settings are not deleted here,
                // and the following RegisterToDDCloudServer overwrites them through UpsertSettings
                // on success.
                DDCloudSettingsManager manager = new DDCloudSettingsManager(m_conn);
                manager.DeleteSettings();
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            m_log.DebugFormat("<<<< Leave {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
            return true;
        }

        /// <summary>
        /// The result reflects only the new registration, because DeleteFromDDCloudServer returns
        /// true unconditionally.
        /// </summary>
        private bool ReregisterToDDCloudServer(TMCMACInfo acInfo)
        {
            DeleteFromDDCloudServer();
            return RegisterToDDCloudServer(acInfo);
        }


        /// <summary>
        /// The user stays in m_objUser for later calls on the same instance, including calls
        /// through the overload without a user.
        /// </summary>
        public bool DDCloudSOSync(CALLEDOR_MembershipUser objUser, String from)
        {
            m_objUser = objUser;
            return DDCloudSOSync(from);
        }

        /// <summary>
        /// Serialises runs across processes with the named mutex "SyncDDCloudSO". It waits up to 3
        /// minutes and returns true without doing any work on timeout. It works only when the
        /// stored settings have EnableStatus 1. The result reflects pullAnalysisList and any
        /// exception thrown here; a failed forward changes only the tracking items, not the return
        /// value.
        /// </summary>
        public bool DDCloudSOSync(String from)
        {

            m_log.DebugFormat("[DDCloud SO] {0}.{1}: Enter ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool isDoSOSucceed = true;
            syncFrom = from;
            DDCloudSettingsManager ddcSettingsManager = new DDCloudSettingsManager(m_conn);
            string mutexName = String.Concat("SyncDDCloudSO");
            bool createdNew;
            // Grants Modify and Synchronize to the Everyone SID, so processes running under
            // different accounts can open and wait on the same named mutex.
            System.Security.AccessControl.MutexSecurity securitySettings = new System.Security.AccessControl.MutexSecurity();
            securitySettings.AddAccessRule(
                new System.Security.AccessControl.MutexAccessRule(
                    new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                    System.Security.AccessControl.MutexRights.Modify | System.Security.AccessControl.MutexRights.Synchronize,
                    System.Security.AccessControl.AccessControlType.Allow));
            try
            {
                // The mutex is created without initial ownership, so ownership comes only from
                // WaitOne below. The two outer catch blocks handle a name clash with another
                // object type and missing rights.
                using (System.Threading.Mutex mutex = new System.Threading.Mutex(false, mutexName, out createdNew, securitySettings))
                {
                    m_log.DebugFormat("Start to new Mutex");
                    bool lockTaken = false;
                    try
                    {
                        // 3 * 60 * 1000 = 180000 milliseconds, which is three minutes.
                        lockTaken = mutex.WaitOne(3 * 60 * 1000);
                    }
                    catch (System.Threading.AbandonedMutexException)
                    {
                        // An abandoned mutex is still acquired by this thread, so the run proceeds
                        // and the finally block releases it.
                        lockTaken = true;
                    }

                    if (!lockTaken)
                    {
                        m_log.WarnFormat("Mutex have timed out acquiring the mutex and can handle that somehow");
                        // Returns the initial true, so a run that timed out while another run held
                        // the mutex is not reported as failed.
                        return isDoSOSucceed;
                    }
                    else
                    {
                        try
                        {
                            DDCloudSettings settings = ddcSettingsManager.GetSettings();

                            if (settings != null && settings.EnableStatus == 1)
                            {
                                // The list is pulled first, so newly reported task IDs are stored
                                // before getUnPulledAnalysisList reads the stored rows.
                                isDoSOSucceed = pullAnalysisList(settings.LastSampleAnalysisTime);
                                // Exceptions from this call, including a duplicate key in the
                                // dictionaries, reach the catch below and turn the result false.
                                getUnPulledAnalysisList();
                                DDCloudAnalysisListManager ctda = new DDCloudAnalysisListManager(m_conn);

                                if (dicBigBlackListInfo != null && dicBigBlackListInfo.Count > 0)
                                {
                                    foreach (string taskId in dicBigBlackListInfo.Keys)
                                    {
                                        // Every merged document is forwarded under the FILE_OR_CNC
                                        // scenario; entries in dicBigBlackListInfo exist only
                                        // after getUnPulledAnalysisList has built ctentity.
                                        bool isForwardSucceed = analyzeXmlandForwardToCgiDelegate(dicBigBlackListInfo[taskId], SOSyncScenario.FILE_OR_CNC);
                                        CommandItemTrackingEntity citentry = ctentity.Items.Find(x => x.Parameters == taskId);
                                        if (!isForwardSucceed)
                                        {
                                            if (citentry != null)
                                            {
                                                updateSoSyncCommandTrackingLog(citentry, taskId, CommandItemTrackingStatus.Error, DDCLOUDSYNCSOUIString, ID_DDCLOUD_Failure_SYNCSO);
                                            }
                                        }
                                        else
                                        {
                                            // Only a successful forward marks the row Finished and
                                            // stores the merged XML; a failed forward leaves the
                                            // row as it was.
                                            ctda.UpdateAnalysisList(taskId, PullStatus.Finished, dicBigBlackListInfo[taskId]);
                                            if (citentry != null)
                                            {
                                                updateSoSyncCommandTrackingLog(citentry, taskId, CommandItemTrackingStatus.Successful, DDCLOUDSYNCSOUIString, ID_DDCLOUD_Success_SYNCSO);
                                            }
                                        }
                                        // Pauses one second after each task, so forwarding five
                                        // tasks adds about five seconds while the mutex is held.
                                        System.Threading.Thread.Sleep(1000);
                                        
                                    }
                                }
                                if (ctentity != null && ctentity.Items.Count > 0)
                                {
                                    // Writes the item statuses changed during this run back to the
                                    // record created earlier by pullAnalysisList or
                                    // getUnPulledAnalysisList.
                                    command.UpdateCommandTracking(ctentity);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            isDoSOSucceed = false;
                            m_log.ErrorFormat("[DDCloud SO] {0} >>>> {1} : Exception: {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                        }
                        finally
                        {
                            // Runs only on the path where the lock was taken, so the mutex is
                            // always released by the thread that owns it.
                            mutex.ReleaseMutex();
                            m_log.DebugFormat("Mutex.ReleaseMutex");
                        }
                    }
                }
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException ex)
            {
                m_log.ErrorFormat("the mutex cannot be opened, probably because a Win32 object of a different type with the same name already exists, exception : {0}", ex.ToString());
            }
            catch (UnauthorizedAccessException ex)
            {
                m_log.ErrorFormat("The mutex exists, but the current process or thread token does not have permission to open the mutex with SYNCHRONIZE | MUTEX_MODIFY rights, Exception : {0}", ex.ToString());
            }
            m_log.DebugFormat("{0}.{1} : Leave ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return isDoSOSucceed;
        }


        /// <summary>
        /// Queries the analysis list from the stored last sample time, with riskLevel repeated for
        /// 1, 2 and 3. On 200 OK it either stores the returned task IDs together with the new time,
        /// or, when there are no samples, only moves the stored time forward. Any other status or
        /// exception returns false and writes one Error tracking item.
        /// </summary>
        private bool pullAnalysisList(string lastSampleAnalysisTime)
        {
            bool r = true;
            m_log.DebugFormat("[DDCloud SO] {0} >>>> Enter {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            DDCloudAnalysisListManager ddcAlm = new DDCloudAnalysisListManager(m_conn);



            DDCloudHttpClient client = new DDCloudHttpClient();
            client.Uri = "/v3/analysis/list";
            client.Method = "GET";

            List<DDCloudQueryStringObject> queryStrings = new List<DDCloudQueryStringObject>();
            // When no last time is stored, beginTime is omitted and the query is sent without a
            // start time.
            if (!string.IsNullOrEmpty(lastSampleAnalysisTime))
            {
                queryStrings.Add(new DDCloudQueryStringObject() { Key = "beginTime", Value = lastSampleAnalysisTime });
            }
            queryStrings.Add(new DDCloudQueryStringObject() { Key = "riskLevel", Value = "1" });
            queryStrings.Add(new DDCloudQueryStringObject() { Key = "riskLevel", Value = "2" });
            queryStrings.Add(new DDCloudQueryStringObject() { Key = "riskLevel", Value = "3" });
            client.QueryString = queryStrings;

            // Starts at 500, so if Send throws before setting it, the failure tracking item
            // reports 500.
            System.Net.HttpStatusCode httpStatusCode = System.Net.HttpStatusCode.InternalServerError;
            string listResp = string.Empty;
            Dictionary<string, string> respHeaders = new Dictionary<string, string>();
            try
            {
                DDCloudHttpClient.DDCLOUD_ERROR_TYPE err = DDCloudHttpClient.DDCLOUD_ERROR_TYPE.OK;
                client.Send(ref httpStatusCode, ref listResp, out err, out respHeaders, true);

                m_log.DebugFormat("[DDCloud SO] httpStatusCode : {0}, PULL analysis/list : {1}", httpStatusCode, listResp);
                if (httpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    //1.parse list resp to get taskID and Lastime
                    AnalysisListSamples analysisResp = new AnalysisListSamples();
                    using (System.IO.TextReader sr = new System.IO.StringReader(listResp))
                    {
                        System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(AnalysisListSamples));
                        analysisResp = (AnalysisListSamples)xs.Deserialize(sr);
                    }
                    m_log.DebugFormat("[DDCloud SO] lastSampleAnalysisTime from listResp : {0}", analysisResp.lastSampleAnalysisTime);
                    m_log.DebugFormat("[DDCloud SO] sampleCount from listResp : {0}", analysisResp.sampleCount);

                    //2.add taskID info to table DDC_ANALYSISLIST
                    if (analysisResp.sampleCount > 0)
                    {

                        List<string> StrTaskIDS = new List<string>();
                        foreach (AnalysisListSamples.SampleItem item in analysisResp.sampleItemList)
                        {
                            StrTaskIDS.Add(item.taskId);
                        }
                        // The IDs are stored as one comma-joined string; for example, tasks t1 and
                        // t2 give "t1,t2" together with the response's lastSampleAnalysisTime.
                        ddcAlm.AddAnalysisList(string.Join(",", StrTaskIDS), analysisResp.lastSampleAnalysisTime);

                    }
                    else
                    {
                        DDCloudSettingsManager manager = new DDCloudSettingsManager(m_conn);
                        // With no samples, only the stored time advances, so the next query starts
                        // from the time the server returned.
                        manager.UpdateLastSampleAnalysisTime(analysisResp.lastSampleAnalysisTime);
                    }
                }
                else
                {
                    r = false;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[DDCloud SO] {0} >>>> {1} : Exception: {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                r = false;
            }
            finally
            {
                if (!r)
                {
                    int isLogMsgID = 11011;       //Sync Scheduler
                    if (syncFrom == "SyncNowButton")
                        isLogMsgID = 11015;       //Sync Now

                    // Starts a new tracking record with message 11011, or 11015 for
                    // "SyncNowButton"; getUnPulledAnalysisList may later replace it.
                    initialCommandTracking(isLogMsgID);
                    // Passes an empty task ID with the real status code. Because the code is not
                    // 999, the message's {0} is filled with the code, for example 503.
                    ctentity.Items.Add(addSoSyncCommandItemTracking("", isLogMsgID, CommandItemTrackingStatus.Error, DDCLOUDSYNCSOUIString, ID_DDCLOUD_Failure_PULLSO, (int)httpStatusCode));
                    command = new CommandTracking(m_conn);
                    command.CreateNewCommandTracking(ctentity);
                }
            }
            m_log.DebugFormat("[DDCloud SO] {0} <<<< Leave {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return r;
        }

        /// <summary>
        /// Reads stored rows with GetAnalysisList(0, 100) and opens a tracking record holding one
        /// ProcessingOtherNode item per task. Each row then gets its blacklist, from stored content
        /// or a download, and the remaining tasks' summaries are pulled and merged. The results are
        /// left in dicBlackListInfo, dicBlackListSummaryInfo and dicBigBlackListInfo, and each
        /// task's tracking item records how it went.
        /// </summary>
        private void getUnPulledAnalysisList()
        {
            m_log.DebugFormat("[DDCloud SO] {0} >>>> Enter {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            List<string> unpurrTaskids = new List<string>();
            DDCloudAnalysisListManager ddcAlMgr = new DDCloudAnalysisListManager(m_conn);
            List<DDCloud_AnalysisList> analysislistItems = null;
            try
            {
                analysislistItems = ddcAlMgr.GetAnalysisList(0, 100);
                if (analysislistItems.Count > 0)
                {
                    // Message 11010 for scheduled runs, or 11014 for "SyncNowButton"; every item
                    // carries its task ID in Parameters for later lookups.
                    int isLogMsgID = 11010;       //Sync Scheduler
                    if (syncFrom == "SyncNowButton")
                        isLogMsgID = 11014;       //Sync Now

                    initialCommandTracking(isLogMsgID);
                    foreach (DDCloud_AnalysisList itemTaskid in analysislistItems)
                    {
                        ctentity.Items.Add(addSoSyncCommandItemTracking(itemTaskid.TaskID, isLogMsgID, CommandItemTrackingStatus.ProcessingOtherNode, DDCLOUDSYNCSOUIString, ID_DDCLOUD_Submit_SYNCSO));
                    }
                    if (ctentity.Items.Count > 0)
                    {
                        command = new CommandTracking(m_conn);
                        command.CreateNewCommandTracking(ctentity);
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[DDCloud SO] {0} >>>> {1} : Exception: {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                // Rethrown so DDCloudSOSync reports failure; without it, analysislistItems could
                // still be null when its Count is read below.
                throw;
            }

            if (analysislistItems.Count > 0)
            {
                //Anal the blakclist.xml in zipfile
                foreach (DDCloud_AnalysisList item in analysislistItems)
                {
                    // Holds the tasks that still need a summary; downloads that fail or contain no
                    // blacklist are removed again below.
                    unpurrTaskids.Add(item.TaskID);
                    bool blacklistExisted = false;
                    if (string.IsNullOrEmpty(item.BlackListContent))
                    {
                        System.Net.HttpStatusCode httpStatusCode = System.Net.HttpStatusCode.OK;
                        // A successful download with a blacklist puts the XML into
                        // dicBlackListInfo itself, so the loop only handles the failure and
                        // no-blacklist cases here.
                        if (!pullDownloadAnalysisPackage(item.TaskID, ref blacklistExisted, ref httpStatusCode))
                        {
                            CommandItemTrackingEntity citentry = ctentity.Items.Find(t => t.Parameters == item.TaskID);
                            if (citentry != null)
                            {
                                updateSoSyncCommandTrackingLog(citentry, item.TaskID, CommandItemTrackingStatus.Error, DDCLOUDSYNCSOUIString, ID_DDCLOUD_Failure_SYNCSO_ByDDCloud, (int)httpStatusCode);
                            }
                            // A failed download takes the task out of this run; the row state set
                            // by pullDownloadAnalysisPackage (Timeout on 404, otherwise unchanged)
                            // decides what happens next time.
                            unpurrTaskids.Remove(item.TaskID);
                            continue;
                        }

                        if (!blacklistExisted)
                        {
                            CommandItemTrackingEntity citOKentry = ctentity.Items.Find(x => x.Parameters == item.TaskID);
                            if (citOKentry != null)
                            {
                                updateSoSyncCommandTrackingLog(citOKentry, citOKentry.Parameters, CommandItemTrackingStatus.Successful, DDCLOUDSYNCSOUIString, ID_DDCLOUD_Success_SYNCSO);
                            }
                            //SOSyncCommadLog success log
                            ddcAlMgr.UpdateAnalysisList(item.TaskID, PullStatus.Finished, "");
                            unpurrTaskids.Remove(item.TaskID);
                            continue;
                        }
                    }
                    else
                    {
                        // Content saved by an earlier download is reused without downloading
                        // again; a duplicate task ID makes Add throw, and that exception reaches
                        // DDCloudSOSync.
                        dicBlackListInfo.Add(item.TaskID, item.BlackListContent);
                    }
                }

                // pull summary
                // dump summary dictionary
                if (dicBlackListInfo.Count > 0 && unpurrTaskids.Count > 0)
                {
                    string taskIdsList = string.Join(",", unpurrTaskids);
                    List<string> failtaskids = new List<string>();
                    System.Net.HttpStatusCode httpStatusCode = System.Net.HttpStatusCode.OK;
                    if (!pullAnalysisSummary(taskIdsList, ref failtaskids, ref httpStatusCode))
                    {
                        // A failed summary request marks every remaining task Error, with the
                        // request's HTTP status in the message.
                        foreach (string taskId in unpurrTaskids)
                        {
                            CommandItemTrackingEntity citOKentry = ctentity.Items.Find(x => x.Parameters == taskId);
                            if (citOKentry != null)
                            {
                                updateSoSyncCommandTrackingLog(citOKentry, citOKentry.Parameters, CommandItemTrackingStatus.Error, DDCLOUDSYNCSOUIString, ID_DDCLOUD_Failure_SYNCSO_ByDDCloud, (int)httpStatusCode);
                            }
                        }
                    }
                    else if (failtaskids.Count > 0)
                    {
                        foreach (string taskId in failtaskids)
                        {
                            CommandItemTrackingEntity citOKentry = ctentity.Items.Find(x => x.Parameters == taskId);
                            if (citOKentry != null)
                            {
                                // 404 is passed as the code for tasks whose summary taskStatus was
                                // not 20.
                                updateSoSyncCommandTrackingLog(citOKentry, citOKentry.Parameters, CommandItemTrackingStatus.Error, DDCLOUDSYNCSOUIString, ID_DDCLOUD_Failure_SYNCSO_ByDDCloud, 404);
                            }
                        }
                    }
                    // Tasks without a usable summary are also returned by the merge, so a task
                    // marked in the summary step gets its description replaced here with the
                    // ID_DDCLOUD_Failure_SYNCSO text.
                    foreach (string taskId in mergeBlackListwithSummary())
                    {
                        CommandItemTrackingEntity citOKentry = ctentity.Items.Find(x => x.Parameters == taskId);
                        if (citOKentry != null)
                        {
                            updateSoSyncCommandTrackingLog(citOKentry, citOKentry.Parameters, CommandItemTrackingStatus.Error, DDCLOUDSYNCSOUIString, ID_DDCLOUD_Failure_SYNCSO);
                        }
                    }
                }
            }
            m_log.DebugFormat("[DDCloud SO] {0} <<<< Leave {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Downloads the task's package as bytes with format=textOnly. On 200 OK it unzips it; if a
        /// blacklist is found, it checks the XML, saves it on the row with NotStarted and adds it
        /// to dicBlackListInfo. A 404 marks the row Timeout with empty content. Any other status or
        /// an exception returns false. A 200 package without a blacklist returns true with
        /// blacklistExisted false.
        /// </summary>
        private bool pullDownloadAnalysisPackage(string taskId, ref bool blacklistExisted, ref System.Net.HttpStatusCode httpStatusCode)
        {
            bool r = true;
            m_log.DebugFormat("[DDCloud SO] {0} >>>> Enter {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            DDCloudHttpClient client = new DDCloudHttpClient();
            client.Uri = string.Format("/v3/analysis/package/taskId/{0}", taskId);
            client.Method = "GET";
            List<DDCloudQueryStringObject> queryStrings2 = new List<DDCloudQueryStringObject>();
            queryStrings2.Add(new DDCloudQueryStringObject() { Key = "format", Value = "textOnly" });
            client.QueryString = queryStrings2;

            byte[] downloadData = null;
            Dictionary<string, string> respHeaders = new Dictionary<string, string>();
            DDCloudHttpClient.DDCLOUD_ERROR_TYPE err = DDCloudHttpClient.DDCLOUD_ERROR_TYPE.OK;

            try
            {
                client.DownloadData(ref httpStatusCode, ref downloadData, out err, true);
                m_log.DebugFormat("[DDCloud SO] TaskID : {0}, httpStatusCode : {1}", taskId, httpStatusCode);

                if (httpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    // A zip that cannot be read throws here, so the method returns false and the
                    // task is tried again on a later run.
                    string rawBlacklistResp = unZIPByZipFile(downloadData, ref blacklistExisted);
                    m_log.DebugFormat("[DDCloud SO] TaskID : {0}, PULL analysis/package/taskId : {1}", taskId, rawBlacklistResp);

                    //analysis blacklist.xml, and save it to dictionary list
                    if (blacklistExisted)
                    {
                        XmlDocument blacklistDoc = new XmlDocument();
                        // Loaded only so that malformed XML throws before anything is stored; the
                        // method then returns false and neither the row nor the dictionary
                        // changes.
                        blacklistDoc.LoadXml(rawBlacklistResp);

                        //save the blacklist.xml with task ID to DDC_ANALYSISLIST table.
                        DDCloudAnalysisListManager ddcAlMgr = new DDCloudAnalysisListManager(m_conn);
                        // The text is saved on the row, so a later run can reuse it even if the
                        // summary or merge step fails now.
                        ddcAlMgr.UpdateAnalysisList(taskId, PullStatus.NotStarted, rawBlacklistResp);
                        // Add throws on a task ID already present; the catch below turns that into
                        // false.
                        dicBlackListInfo.Add(taskId, rawBlacklistResp);
                    }
                }
                else
                {
                    if (httpStatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        DDCloudAnalysisListManager ddcAlMgr2 = new DDCloudAnalysisListManager(m_conn);
                        ddcAlMgr2.UpdateAnalysisList(taskId, PullStatus.Timeout, "");
                    }
                    r = false;
                }
            }
            catch (Exception ex)
            {
                r = false;
                m_log.ErrorFormat("[DDCloud SO] {0} >>>> {1} : TaskId : {2} , Exception: {3} ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, taskId, ex.ToString());
            }

            m_log.DebugFormat("[DDCloud SO] {0} <<<< Leave {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return r;
        }

        /// <summary>
        /// Requests summaries with one id parameter per task and accepts 200 OK or 206 Partial
        /// Content. Items with taskStatus 20 are stored under their id; every other item's taskId
        /// goes into failedTaskIdList. Any other status or an exception returns false.
        /// </summary>
        private bool pullAnalysisSummary(string taskIDs, ref List<string> failedTaskIdList, ref System.Net.HttpStatusCode httpStatusCode)
        {
            m_log.DebugFormat("[DDCloud SO] {0} >>>> Enter {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool r = true;
            DDCloudHttpClient client = new DDCloudHttpClient();
            client.Uri = "/v4/analysis/summary/taskId";

            client.Method = "GET";
            if (!string.IsNullOrEmpty(taskIDs))
            {
                List<DDCloudQueryStringObject> queryStrings = new List<DDCloudQueryStringObject>();
                // Empty pieces are dropped, so "t1,,t2" sends two id parameters.
                foreach (string item in taskIDs.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                {
                    queryStrings.Add(new DDCloudQueryStringObject() { Key = "id", Value = item });
                }
                client.QueryString = queryStrings;
            }

            string summaryResp = string.Empty;
            Dictionary<string, string> respHeaders = new Dictionary<string, string>();
            Analysis_Summary parserSummary = new Analysis_Summary();
            DDCloudHttpClient.DDCLOUD_ERROR_TYPE err = DDCloudHttpClient.DDCLOUD_ERROR_TYPE.OK;
            try
            {
                client.Send(ref httpStatusCode, ref summaryResp, out err, out respHeaders, true);
                m_log.DebugFormat("[DDCloud SO] TaskIDs : {0}, HttpStatusCode : {1}, Pull analysis/summary/taskId : {2}", taskIDs, httpStatusCode, summaryResp);
                // A 206 reply is parsed like a full one, so tasks missing from it are caught later
                // in the merge as having no summary.
                if (httpStatusCode == System.Net.HttpStatusCode.OK || httpStatusCode == System.Net.HttpStatusCode.PartialContent)
                {
                    using (System.IO.TextReader sr = new System.IO.StringReader(summaryResp))
                    {
                        System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(Analysis_Summary));
                        parserSummary = (Analysis_Summary)xs.Deserialize(sr);
                    }
                    // Chcek contraint taskStatus = 20 , skip other taskStatus
                    foreach (SummaryItem item in parserSummary.summaryItemList)
                    {
                        if (item.taskStatus == 20)
                        {
                            m_log.DebugFormat("pullAnalysisSummary => item.id:{0}", item.id);
                            // Add throws on a duplicate id; items stored before that point stay in
                            // the dictionary while the method returns false.
                            dicBlackListSummaryInfo.Add(item.id, item);
                        }
                        else
                        {
                            failedTaskIdList.Add(item.taskId);
                        }
                    }
                }
                else
                {
                    r = false;
                }

            }
            catch (Exception ex)
            {
                r = false;
                m_log.ErrorFormat("[DDCloud SO] {0} >>>> {1} : Exception: {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            m_log.DebugFormat("[DDCloud SO] {0} <<<< Leave {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return r;
        }

        /// <summary>
        /// Opens the zip in memory using the configured package password and returns the text of
        /// the first entry whose name contains "blacklist.xml", read as UTF-8. It returns an empty
        /// string with blacklistExisted false when there is no such entry, and rethrows when
        /// reading throws.
        /// </summary>
        private string unZIPByZipFile(byte[] zipArray, ref bool blacklistExisted)
        {
            m_log.DebugFormat("[DDCloud SO] {0} >>>> Enter {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // Reset first, so a read that throws leaves the flag false for the caller.
            blacklistExisted = false;
            string r = string.Empty;
            try
            {
                using (System.IO.MemoryStream zipToOpen = new System.IO.MemoryStream(zipArray))
                {
                    using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipToOpen))
                    {
                        // Set before any entry is extracted, so encrypted entries are read with
                        // the configured password.
                        zip.Password = syscfgWrapper.GetValueByParameterName("m_DDCloud_DownloadPackagePassword");
                        // find all the 'blacklist.xml' file, and output all the string
                        foreach (Ionic.Zip.ZipEntry item in zip)
                        {
                            // The match is case-sensitive and anywhere in the path:
                            // "data/blacklist.xml" matches and "BLACKLIST.XML" does not. Only the
                            // first match is read.
                            if (item.FileName.IndexOf("blacklist.xml") != -1)
                            {
                                System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                                item.Extract(memoryStream);
                                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                                r = new System.IO.StreamReader(memoryStream, Encoding.UTF8).ReadToEnd();
                                blacklistExisted = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[DDCloud SO] {0} >>>> {1} : Exception: {2} ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }


            m_log.DebugFormat("[DDCloud SO] {0} <<<< Leave {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return r;
        }

        /// <summary>
        /// For each task that has both a blacklist and a summary, adds a SourceUUID under the root
        /// Return element. It then appends TrueFileType, ThreatCharacteristics, DetectionName and
        /// ScanAction to every /Return/REPORTS/REPORT and converts AnalyzeTime. The result goes
        /// into dicBigBlackListInfo. A task without a summary, or one whose merge throws, is
        /// returned as failed. With no summaries at all, nothing is merged and the returned list is
        /// empty.
        /// </summary>
        private List<string> mergeBlackListwithSummary()
        {
            m_log.DebugFormat("[DDCloud SO] {0} >>>> Enter {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            m_log.DebugFormat("[DDCloud SO] dicBlackListInfo : {0} , dicBlackListSummaryInfo :{1}", dicBlackListInfo.Count, dicBlackListSummaryInfo.Count);
            List<string> failedTaskIds = new List<string>();
            string result = string.Empty;
            if (dicBlackListInfo.Count > 0)
            {
                if (dicBlackListSummaryInfo.Count == 0)
                {
                    m_log.DebugFormat("[DDCloud SO] No merge any blacklist, dicBlackListSummaryInfo.Count : {0}", dicBlackListSummaryInfo.Count);
                }
                else
                {
                    foreach (string tmpTaskId in dicBlackListInfo.Keys)
                    {
                        try
                        {
                            if (dicBlackListSummaryInfo.ContainsKey(tmpTaskId) && dicBlackListInfo.ContainsKey(tmpTaskId))
                            {
                                SummaryItem item = dicBlackListSummaryInfo[tmpTaskId];
                                result = dicBlackListInfo[tmpTaskId];
                                XmlDocument blacklistxmlDoc = new XmlDocument();
                                blacklistxmlDoc.LoadXml(result);
                                // The root must be named Return; otherwise retnode is null, the
                                // next insert throws, and the catch lists the task as failed.
                                XmlNode retnode = blacklistxmlDoc.SelectSingleNode("Return");

                                XmlElement addsourceUUIDNode = blacklistxmlDoc.CreateElement("SourceUUID");
                                addsourceUUIDNode.InnerText = syscfgWrapper.GetValueByParameterName("m_DDCloud_ProductGUID");
                                // Placed after the root's first child; if the root has no
                                // children, the null reference node makes InsertAfter put it
                                // first.
                                retnode.InsertAfter(addsourceUUIDNode, retnode.FirstChild);

                                XmlNodeList repnode = blacklistxmlDoc.SelectNodes("/Return/REPORTS/REPORT");

                                if (item != null)
                                {
                                    foreach (XmlNode xn in repnode)
                                    {
                                        XmlElement addElement = blacklistxmlDoc.CreateElement("TrueFileType");
                                        addElement.InnerText = item.analysisSummary.trueFileType;
                                        xn.InsertAfter(addElement, xn.LastChild);

                                        XmlElement addElement1 = blacklistxmlDoc.CreateElement("ThreatCharacteristics");
                                        // The existing ViolatedDTASPolicy text is cleared only
                                        // when at least one violation exists; with none, the
                                        // original text is kept and ThreatCharacteristics stays
                                        // empty.
                                        if (xn.SelectSingleNode("ViolatedDTASPolicy") != null && item.analysisSummary.analysisViolationList.analysisViolation.Count > 0)
                                        {
                                            xn.SelectSingleNode("ViolatedDTASPolicy").InnerText = string.Empty;
                                        }
                                        foreach (AnalysisViolation violation in item.analysisSummary.analysisViolationList.analysisViolation)
                                        {
                                            if (xn.SelectSingleNode("ViolatedDTASPolicy") != null)
                                            {
                                                xn.SelectSingleNode("ViolatedDTASPolicy").InnerText = xn.SelectSingleNode("ViolatedDTASPolicy").InnerText == string.Empty ?
                                                    violation.violatedPolicyName : xn.SelectSingleNode("ViolatedDTASPolicy").InnerText + ";" + violation.violatedPolicyName;
                                            }
                                            // Policy names are joined with ";" and category IDs
                                            // with ",". For example, violations (P1, 3) and (P2,
                                            // 7) give "P1;P2" and "3,7".
                                            addElement1.InnerText = addElement1.InnerText == string.Empty ? violation.categoryId.ToString() : addElement1.InnerText + "," + violation.categoryId.ToString();
                                        }
                                        xn.InsertAfter(addElement1, xn.LastChild);

                                        XmlElement addElement2 = blacklistxmlDoc.CreateElement("DetectionName");
                                        foreach (string detectionName in item.analysisSummary.detectionNameList.detectionName)
                                        {
                                            // Detection names are joined with ","; for example, A
                                            // and B give "A,B", and an empty list gives an empty
                                            // element.
                                            addElement2.InnerText = addElement2.InnerText == string.Empty ? detectionName : addElement2.InnerText + "," + detectionName;
                                        }
                                        xn.InsertAfter(addElement2, xn.LastChild);

                                        XmlElement addElement3 = blacklistxmlDoc.CreateElement("ScanAction");

                                        // The report's Type text selects the configuration
                                        // parameter for the default action: "0" IP, "1" URL, "3"
                                        // domain, and "2" or any other value the general one.
                                        // Without a Type node, an empty ScanAction is still
                                        // appended.
                                        if (xn.SelectSingleNode("Type") != null)
                                        {
                                            switch (xn.SelectSingleNode("Type").InnerText)
                                            {
                                                case "0":
                                                    addElement3.InnerText = syscfgWrapper.GetValueByParameterName("m_DefaultIPScanAction");
                                                    break;
                                                case "1":
                                                    addElement3.InnerText = syscfgWrapper.GetValueByParameterName("m_DefaultURLScanAction");
                                                    break;
                                                case "2":
                                                    addElement3.InnerText = syscfgWrapper.GetValueByParameterName("m_DefaultScanAction");
                                                    break;
                                                case "3":
                                                    addElement3.InnerText = syscfgWrapper.GetValueByParameterName("m_DefaultDomainScanAction");
                                                    break;
                                                default:
                                                    addElement3.InnerText = syscfgWrapper.GetValueByParameterName("m_DefaultScanAction");
                                                    break;
                                            }

                                        }
                                        xn.InsertAfter(addElement3, xn.LastChild);
                                        // AnalyzeTime is read as seconds since 1970-01-01, with no
                                        // time zone applied. For example, 86400 becomes
                                        // "01/02/1970 00:00:00", or "02/01/1970 00:00:00" for
                                        // fr_FR. "HH" is a 24-hour clock, so midnight shows as
                                        // 00. A non-numeric value throws and fails the task.
                                        if (xn.SelectSingleNode("AnalyzeTime") != null)
                                        {
                                            m_log.DebugFormat("AnalyzeTime : {0}, strCALLEDORLanguage:{1}", xn.SelectSingleNode("AnalyzeTime").InnerText,strCALLEDORLanguage);
                                            DateTime dtFrom;
                                            // In these custom formats "/" and ":" are replaced by
                                            // the current culture's date and time separators, so
                                            // under a culture that uses "." the date reads
                                            // "02.01.1970".
                                            if (strCALLEDORLanguage == "fr_FR")
                                            {
                                                dtFrom = new DateTime(1970, 1, 1);
                                                dtFrom = dtFrom.AddSeconds(double.Parse(xn.SelectSingleNode("AnalyzeTime").InnerText));
                                                xn.SelectSingleNode("AnalyzeTime").InnerText = dtFrom.ToString("dd/MM/yyyy HH:mm:ss");
                                            }
                                            else
                                            {
                                                dtFrom = new DateTime(1970, 1, 1);
                                                dtFrom = dtFrom.AddSeconds(double.Parse(xn.SelectSingleNode("AnalyzeTime").InnerText));
                                                xn.SelectSingleNode("AnalyzeTime").InnerText = dtFrom.ToString("MM/dd/yyyy HH:mm:ss");
                                            }

                                        }
                                    }
                                    // Only when a summary item is present is result replaced;
                                    // otherwise the original text, without the added SourceUUID,
                                    // is stored below.
                                    result = blacklistxmlDoc.OuterXml;
                                }
                                // Add throws on a task ID already present; the catch turns that
                                // into a failed task.
                                dicBigBlackListInfo.Add(tmpTaskId, result);
                            }
                            else
                            {
                                m_log.ErrorFormat("[DDCloud SO] task ID : {0} is not in dicBlackListSummaryInfo", tmpTaskId);
                                failedTaskIds.Add(tmpTaskId);
                            }
                        }
                        catch (Exception ex)
                        {
                            m_log.ErrorFormat("[DDCloud SO] failed task ID : {0}", tmpTaskId);
                            failedTaskIds.Add(tmpTaskId);
                            m_log.ErrorFormat("[DDCloud SO] {0} >>>> {1} : Exception: {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                        }
                    }
                }
            }
            else
            {
                m_log.DebugFormat("[DDCloud SO] No merge any blacklist, dicBlackListInfo.Count : {0}", dicBigBlackListInfo.Count);
            }
            m_log.DebugFormat("[DDCloud SO] {0} <<<< Leave {1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return failedTaskIds;
        }

        /// <summary>
        /// Builds one tracking item for a task. 999 serves as "no status": an Error with any other
        /// code formats the message with the code as {0}, while every other case formats it with
        /// the task ID as {0}. For example, a list pull failing with 503 produces the message
        /// template filled with 503.
        /// </summary>
        private CommandItemTrackingEntity addSoSyncCommandItemTracking(string taskId, int msgID, CommandItemTrackingStatus citStatus, string stringTableName, string stringTableNameDetailID, int httpstatuscode = 999)
        {
            CommandItemTrackingEntity citem = new CommandItemTrackingEntity();
            citem.MessageID = msgID;
            citem.ReceiverID = AlmeZo.CALLEDOR.Utilities.WebUtilities.CALLEDORMachineInfo.GetSystemIDGuid(m_conn);
            citem.Status = citStatus;
            citem.Parameters = taskId;
            if (citStatus == CommandItemTrackingStatus.Error)
            {
                if (httpstatuscode == 999)
                {
                    citem.ErrorDescription = String.Format(m_stringTable.GetDisplayNameByID(stringTableNameDetailID, "SLF_PRODUCT_TVCS", stringTableName), taskId);
                }
                else
                {
                    // The code is the only format argument here, so the template's {0} receives
                    // the status instead of a task ID.
                    citem.ErrorDescription = String.Format(m_stringTable.GetDisplayNameByID(stringTableNameDetailID, "SLF_PRODUCT_TVCS", stringTableName), httpstatuscode);
                }
            }
            else
            {
                citem.ErrorDescription = String.Format(m_stringTable.GetDisplayNameByID(stringTableNameDetailID, "SLF_PRODUCT_TVCS", stringTableName), taskId);
            }
            return citem;
        }

        /// <summary>
        /// Changes an existing item in place and returns the same object. Unlike
        /// addSoSyncCommandItemTracking, an Error with a real code passes the task ID as {0} and
        /// the code as {1}; for example, a task failing with 404 fills both.
        /// </summary>
        private CommandItemTrackingEntity updateSoSyncCommandTrackingLog(CommandItemTrackingEntity citEntity, string taskId, CommandItemTrackingStatus citStatus, string stringTableName, string stringTableNameDetailID, int httpstatuscode = 999)
        {
            citEntity.Status = citStatus;
            if (citStatus == CommandItemTrackingStatus.Error)
            {
               
                m_log.DebugFormat("httpstatuscode:{0}", httpstatuscode.ToString());
                if (httpstatuscode == 999)
                {
                    m_log.DebugFormat("stringTableNameDetailID_999:{0}", stringTableNameDetailID);
                    citEntity.ErrorDescription = String.Format(m_stringTable.GetDisplayNameByID(stringTableNameDetailID, "SLF_PRODUCT_TVCS", stringTableName), taskId);
                }
                else
                {
                    m_log.DebugFormat("stringTableNameDetailID_others:{0}", stringTableNameDetailID);
                    citEntity.ErrorDescription = String.Format(m_stringTable.GetDisplayNameByID(stringTableNameDetailID, "SLF_PRODUCT_TVCS", stringTableName), taskId, httpstatuscode);
                }
            }
            else
            {
                citEntity.ErrorDescription = String.Format(m_stringTable.GetDisplayNameByID(stringTableNameDetailID, "SLF_PRODUCT_TVCS", stringTableName), taskId);
            }
            return citEntity;
        }

        /// <summary>
        /// Replaces ctentity entirely, so items added earlier in the same run are no longer part of
        /// the record that later updates write.
        /// </summary>
        private void initialCommandTracking(int msgId)
        {
            ctentity = new CommandTrackingEntity();
            ctentity.MessageID = msgId;
            if (null != m_objUser)
                ctentity.UserAccessID = m_objUser.UserName;
            else
                ctentity.UserAccessID = String.Empty;
        }

        /// <summary>
        /// Builds the local target from m_strLoopBackIP and the WebPort registry value, parses the
        /// XML into blobs and sends them. It returns true when the XML holds no suspicious objects
        /// or when sending returns 0, and false on any other code or exception.
        /// </summary>
        private bool analyzeXmlandForwardToCgiDelegate(string strXml, SOSyncScenario scenario = default(SOSyncScenario))
        {
            m_mcpBlackList = new McpBlackListUtility();
            m_mcpBlackList.InitialMappingTable();
            m_mcpBlackList.AddSkipKey("ID");
            string ip = string.Empty;
            Nullable<int> portNumber = default(Nullable<int>);
            string protocol = string.Empty;
            DDCloudAnalysisListManager objDDCloud = new DDCloudAnalysisListManager(m_conn);
            // Called outside both try blocks, so an exception here reaches DDCloudSOSync's catch
            // and ends the forwarding loop for the run.
            string CALLEDOR_GUID = objDDCloud.GetCalledorGuid();


            WindowsRegistry registry = new WindowsRegistry();
            try
            {
                m_log.Info("[DDCloud SO]: -> Get CM Server IP from m_strLoopBackIP in systemconfiguration ");
                ip = m_strLoopBackIP;
                m_log.DebugFormat("[DDCloud SO]: CM Server IP = {0}", ip);

                m_log.Info("[DDCloud SO]: Get CM Server Port Number  from OS registry.");
                // portNumber has just been set to no value, so this branch runs on every call.
                if (!portNumber.HasValue)
                {
                    // A missing value defaults to "80". Port 80 uses http and any other port
                    // https: "443" or "8080" give https. A non-numeric value throws and the method
                    // returns false.
                    string tempPortNumber = registry.GetValue("\\", "WebPort", "80").ToString();
                    portNumber = Convert.ToInt32(tempPortNumber);
                    if (80 == portNumber.Value)
                        protocol = "http";
                    else
                        protocol = "https";
                }
                m_log.DebugFormat("[DDCloud SO]: CM Server Port Number = {0}", portNumber);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[DDCloud SO]: Failed to get CM Server IP from registry.\n{0}",
                    ex.ToString());
                return false;
            }

            try
            {
                m_log.DebugFormat("[DDCloud SO]: Succeed to get CALLEDOR GUID. The GUID = {0}", CALLEDOR_GUID);
                #region Step3.Forward to CGI Delegate
                //3.Execute m_mcpBlackList.ParseXmlToBlob(...).
                m_log.Info("[DDCloud SO]: Execute -> Parse suspicious object XML list to suspicious object BLOB reports");
                // 0 parsed objects means there is nothing to send, which still counts as a
                // successful forward, so the caller marks the task Finished.
                if (0 == m_mcpBlackList.ParseXmlToBlob(strXml, scenario))
                {
                    m_log.Info("[DDCloud SO]: No SO in XML");
                    return true;    //if there is no SO in XML don't need to move to the next step
                }

                //Step 2.Execute m_mcpBlackList.SendToCgiDelegate(...).
                m_log.Info("[DDCloud SO]: Execute -> Send suspicious object BLOB reports to cgidelegate");
                // The port comes from the registry branch above, so Value is always set by this
                // point.
                int iResult = m_mcpBlackList.SendToCgiDelegate(CALLEDOR_GUID, ip, portNumber.Value, protocol, 30);
                m_log.DebugFormat("[DDCloud SO]: MCP's resp.ReturnCode={0}", iResult);
                if (0 != iResult)  // return 0 is success. 
                {
                    m_log.ErrorFormat("[DDCloud SO]: Failed to send SO blob to cgiDelegate, ReturnCode:{0}", iResult);
                    return false;
                }
                #endregion

            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[DDCloud SO]: Parse XML data (blacklist report) to MCP unsuccessfully.\n{0}",
                    ex.ToString());
                return false;
            }
            return true;
        }
    }
}
