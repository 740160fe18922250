/*
 * Serves the syslog forwarder's REST read and update operations over settings kept in INT files.
 * GetAllSettings reads every server record through the server-setting accessor. For each server it
 * then fetches the events and groups from the event-setting accessor, splits them into GroupList
 * or EventList by whether EventId is null, and attaches certificate info. UpdateSettingByServerId
 * parses and validates the JSON body, then writes the server record, the combined group and event
 * list, and the certificate file, in that order; it writes an audit entry only when UserInfo is
 * set. Both accessors are built fresh on each call from INTFilesWorkingDirectoryPath, so
 * SetINTFileWorkingDiractory must run before the calls it should affect.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services
{
    /// <summary>
    /// This class defines all of Syslog server setting service methods
    /// </summary>
    public class SyslogServerSettingService
    {
        /// <summary>
        /// Backing field for UserInfo; while it stays null, UpdateSettingByServerId skips the audit
        /// log entirely.
        /// </summary>
        private CALLEDOR_MembershipUser m_UserInfo;

        /// <summary>
        /// This is a user custom properties Model. 
        /// </summary>
        public CALLEDOR_MembershipUser UserInfo
        {
            get
            {
                return m_UserInfo;
            }
            set
            {
                m_UserInfo = value;
            }
        }
        /// <summary>
        /// A new accessor is built on every call and pointed at the current working directory, so a
        /// later path change does not reach accessors already handed out.
        /// </summary>
        private ISyslogServerSetting GetSyslogServerSettingAccessor()
        {
            INTServerSettingAccessor accessor = new INTServerSettingAccessor();
            accessor.SetINTFileWorkingDiractory(INTFilesWorkingDirectoryPath);
            return accessor;
        }

        /// <summary>
        /// Same construction as the server-setting accessor, sharing the same working directory so
        /// server records and event records are read from one place.
        /// </summary>
        private ISyslogEventSetting GetSyslogEventSettingAccessor()
        {
            INTEventSettingAccessor accessor = new INTEventSettingAccessor();
            accessor.SetINTFileWorkingDiractory(INTFilesWorkingDirectoryPath);
            return accessor;
        }

        /// <summary>
        /// A group is recognised only by a null EventId; an empty-string EventId still counts as an
        /// event, and a null eventInfo returns false and so is filed as an event.
        /// </summary>
        private bool TheEventIsGroup(SyslogEventInfo eventInfo)
        {
            if (eventInfo != null &&
                eventInfo.EventId == null) 
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a new SyslogServerCertificateUtility per call and returns whatever its
        /// ReadCertificateInfo gives back.
        /// </summary>
        private CertificateInfo GetCertificateInfoByServerId(string serverId)
        {
            SyslogServerCertificateUtility syslogCertUtil = new SyslogServerCertificateUtility();
            return syslogCertUtil.ReadCertificateInfo();
        }

        /// <summary>
        /// This function sets INT File working directory // For Testing
        /// </summary>
        /// <param name="newPath">Test module's debug data path</param>
        /// <returns>void</returns>
        public void SetINTFileWorkingDiractory(string newPath)
        {
            // Only accessors created after this call see the new path; until it is called the path
            // stays an empty string.
            INTFilesWorkingDirectoryPath = newPath;
        }

        #region Get Settings Service
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(SyslogServerSettingService));

        /// <summary>
        /// Working diractory of syslog forwarder INT files
        /// </summary>
        string INTFilesWorkingDirectoryPath = string.Empty;

        /// <summary>
        /// This function will return all of settings that included in syslog server settings, 
        /// syslog events/subgroup events/group events definitions and certificate file information of each syslog server.
        /// </summary>
        /// <returns>All of settings</returns>
        /// <remarks>See also: QuerySettingsReponse</remarks>
        public QuerySettingsReponse GetAllSettings()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            QuerySettingsReponse response = new QuerySettingsReponse();

            // Get all syslog server settings from INT file. 
            ISyslogServerSetting serverSettingAccessor = GetSyslogServerSettingAccessor();
            // The accessor's list becomes the response list directly, so the per-server loop below
            // fills in the same objects that are returned.
            response.SyslogServerSettings = serverSettingAccessor.GetAllSettings();
            // Reads Count straight off the list, so a null list from the accessor throws here
            // before any server is processed.
            m_Logger.DebugFormat("__{0}__: {1}: Get {2} settings.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, response.SyslogServerSettings.Count);

            // Get all events and groups and put into server records.
            ISyslogEventSetting eventSettingAccessor = GetSyslogEventSettingAccessor();
            // Entries are appended to GroupList and EventList, so anything those lists already
            // hold is kept.
            foreach (SyslogServerSettingEntity syslogServer in response.SyslogServerSettings)
            {
                // Get all events and groups and split it
                // The "EventId" is null is group event.
                List<SyslogEventInfo> eventsAndGroups = eventSettingAccessor.GetAllEventsAndGroupInfoByServerId(syslogServer.ServerID);
                // For example, entries with EventId null, "E1" and null put two items in GroupList
                // and one in EventList, keeping their original order.
                foreach (SyslogEventInfo e in eventsAndGroups)
                {
                    if (TheEventIsGroup(e))
                    {
                        // Group
                        syslogServer.GroupList.Add(e);
                    }
                    else
                    {
                        // Event
                        syslogServer.EventList.Add(e);
                    }
                }
                // Get certificate file info
                syslogServer.CertificateInfo = GetCertificateInfoByServerId(syslogServer.ServerID);
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // The response is returned as built; a server with no events or groups still appears
            // with empty lists.
            return response;
        }

#endregion

#region Update Settings Service

        /// <summary>
        /// Runs its checks in a fixed order and returns false at the first failure, logging the
        /// failing field at debug level. It is only reached after TryValidate succeeds, so
        /// newSetting is not null here.
        /// </summary>
        private bool IsNewSettingDataValid(UpdateSyslogServerSettingParam newSetting)
        {
            // Check Address
            if (!ParameterValidator.ValidateHostname(newSetting.Address))
            {
                m_Logger.Debug("__" + GetType().Name + "__: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ": Server address " + newSetting.Address + " is not a valid value.");
                return false;
            }

            // Check Port
            if (!ParameterValidator.ValidatePort(newSetting.Port))
            {
                m_Logger.Debug(string.Format("__{0}__: {1}: Port {2} is not a valid value.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, newSetting.Port));
                return false;
            }

            // Check ConnectProtocol
            if (!ParameterValidator.ValidateConnectProtocol(newSetting.ConnectProtocol))
            {
                m_Logger.Debug(string.Format("__{0}__: {1}: ConnectProtocol {2} is not a valid value.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, newSetting.ConnectProtocol));
                return false;
            }

            // Check SyslogOutputFormat
            if (!ParameterValidator.ValidateSyslogOutputFormat(newSetting.SyslogOutputFormat))
            {
                m_Logger.Debug(string.Format("__{0}__: {1}: SyslogOutputFormat {2} is not a valid value.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, newSetting.SyslogOutputFormat));
                return false;
            }

            // Check Hour and Minute
            if (newSetting.Frequency == null)
            {
                // This explicit null check is needed because the Hour and Minute checks below
                // dereference Frequency.
                m_Logger.Debug("__" + GetType().Name + "__: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ": Frequency is not allowed to be null.");
                return false;
            }
            else {
                // Hour and Minute are nullable ints, so the validator receives a possibly null
                // value rather than a default of zero.
                if (!ParameterValidator.ValidateHour(newSetting.Frequency.Hour))
                {
                    m_Logger.Debug(string.Format("__{0}__: {1}: Frequency.Hour {2} is not a valid value.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, newSetting.Frequency.Hour));
                    return false;
                }

                if (!ParameterValidator.ValidateMinute(newSetting.Frequency.Minute))
                {
                    m_Logger.Debug(string.Format("__{0}__: {1}: Frequency.Minute {2} is not a valid value.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, newSetting.Frequency.Minute));
                    return false;
                }
            }

            // Check CertificateContent if it is not null or empty
            // Note: 
            //       The certificate is not necessary to be provided when updating syslog server settings. 
            //       Therefore the property "CertificateContent" is allowed to be null or empty.
            if (!string.IsNullOrEmpty(newSetting.CertificateContent) && !ParameterValidator.ValidateCertificateContentString(newSetting.CertificateContent))
            {
                m_Logger.Debug("__" + GetType().Name + "__: " + MethodBase.GetCurrentMethod().Name + ": CertificateContent string is not a valid value.");
                return false;
            }

            // Check all the values of syslog event id in EventList should not be empty
            foreach (SyslogEventInfo syslogEventItem in newSetting.EventList)
            {
                if (string.IsNullOrEmpty(syslogEventItem.EventId))
                {
                    // Unlike the earlier checks, this failure returns without logging which entry
                    // was rejected.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This function updates CALLEDOR syslog server settings.
        /// </summary>
        /// <param name="serverId">Target server id</param>
        /// <param name="httpRequestParam">Parameters of HTTP PUT request</param>
        /// <returns> Update result of syslog server settings </returns>
        public UpdateSyslogServerSettingReponse UpdateSettingByServerId(string serverId, string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            UpdateSyslogServerSettingReponse uploadSettingsResponse = new UpdateSyslogServerSettingReponse();
            // Stays null on every failure path; only a successful server-record write fills it in.
            uploadSettingsResponse.CertificateInfo = null;

            UpdateSyslogServerSettingParam newSettings = null;
            // The && short-circuits, so the semantic checks run only on a parsed object. On
            // failure the request is answered as invalid input.
            if (new ModelComponent().TryValidate<UpdateSyslogServerSettingParam>(httpRequestParam, out newSettings) &&
                IsNewSettingDataValid(newSettings))
            {
                // Check settings is valid
                ISyslogServerSetting serverSettingAccessor = GetSyslogServerSettingAccessor();
                ISyslogEventSetting eventSettingAccessor = GetSyslogEventSettingAccessor();

                // Update flag in INT meta file
                if (serverSettingAccessor.UpdateSettingByServerId(serverId, newSettings))
                {
                    // Groups are placed before events in the combined list; for example, 2 groups
                    // and 3 events give 5 entries, with the groups at positions 0 and 1.
                    List<SyslogEventInfo> allEventSettings = Enumerable.ToList(Enumerable.Concat(newSettings.GroupList, newSettings.EventList));
                    // A failed update of a non-empty event list is logged and the response
                    // reports an internal server error; a request without events changes none.
                    bool eventsUpdated = eventSettingAccessor.UpdateEventsInfoByServerId(serverId, allEventSettings) || allEventSettings.Count == 0;
                    if (!eventsUpdated)
                    {
                        m_Logger.Error("__" + GetType().Name + "__: " + MethodBase.GetCurrentMethod().Name + ": Syslog events setting with serverId=" + serverId + " is not updated.");
                    }
                    SyslogServerCertificateUtility syslogCertUtil = new SyslogServerCertificateUtility();
                    // The certificate is written even when the event update failed, and it may be
                    // null or empty because validation allows that. Its outcome is only logged and
                    // never changes ErrorCode.
                    if (syslogCertUtil.WriteCertificateFile(newSettings.CertificateContent))
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: certificate file is updated for serverId={2}.", GetType().Name, MethodBase.GetCurrentMethod().Name, serverId);
                    }
                    else
                    {
                        m_Logger.ErrorFormat("__{0}__: {1}: Syslog server setting: Failed to update certificate file for serverId={2}.", GetType().Name, MethodBase.GetCurrentMethod().Name, serverId);
                    }
                    // Certificate info is read after the write attempt, so it reflects the file as
                    // it stands after this request, whether or not the write succeeded.
                    uploadSettingsResponse.CertificateInfo = GetCertificateInfoByServerId(serverId);
                    // Success requires both the server-record and the event updates; a failed
                    // certificate write still reports Success.
                    uploadSettingsResponse.ErrorCode = eventsUpdated ? GeneralError.Success : GeneralError.SA_INTERNAL_SERVER_ERROR;
                }
                else
                {
                    uploadSettingsResponse.ErrorCode = GeneralError.SA_INTERNAL_SERVER_ERROR;
                    m_Logger.ErrorFormat("__{0}__: {1}: Failed to update syslog server setting with serverId={2}.", GetType().Name, MethodBase.GetCurrentMethod().Name, serverId);
                }
            }
            else
            {
                uploadSettingsResponse.ErrorCode = GeneralError.SA_INVALID_INPUT;
                uploadSettingsResponse.CertificateInfo = null;
            }

            // Auditing covers every outcome, including invalid input, but only when a caller has
            // set UserInfo.
            if (UserInfo != null)
            {
                WebConnectionStrings dbConnectionStrs = new WebConnectionStrings("db_CMConnectionString");
                enUserOperationResult auditResult;
                OperationStatus opResult;
                // Only GeneralError.Success counts as a successful operation; SA_INVALID_INPUT and
                // SA_INTERNAL_SERVER_ERROR are both audited as failures.
                if (uploadSettingsResponse.ErrorCode == GeneralError.Success)
                {
                    auditResult = enUserOperationResult.USER_OPERATION_SUCCESS;
                    opResult = OperationStatus.OK;
                }
                else
                {
                    auditResult = enUserOperationResult.USER_OPERATION_FAILED;
                    opResult = OperationStatus.FAIL;
                }
                // newSettings can be null here when parsing failed; a null flag then leads to the
                // status-only string ID used for failures.
                bool? newEnableFlag = newSettings != null ? newSettings.Enable : null;
                // For example, a successful update that enables the server yields
                // "SyslogForwarder_UpdateSyslogServerSetting_OK_enabled", and a failed one yields
                // "SyslogForwarder_UpdateSyslogServerSetting_FAIL".
                string actionID = GenerateUIStringID(enAuditEventID.SyslogForwarder_UpdateSyslogServerSetting, opResult, newEnableFlag);
                // If the string table cannot be loaded or searched, the raw actionID is used as
                // the product string.
                string stringProduct = GetL10NString(actionID, "SLF_PRODUCT_TVCS", StringTableName_SyslogUIStrings);
                string[] parameters = { stringProduct };

                // The localized string is the only audit parameter, alongside the user's name, AD
                // group and GUID from UserInfo.
                AuditUtilityModule.AuditUserLog(dbConnectionStrs.GetConnectionString(), UserInfo.UserName, UserInfo.ADGroupName, UserInfo.UserGuid,
                    enAuditEventID.SyslogForwarder_UpdateSyslogServerSetting, auditResult, parameters);
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return uploadSettingsResponse;

        }

#endregion

#region Audit log

        /// <summary>
        /// OK results get an enabled or disabled suffix and any other status gets none. For
        /// example, OK with a null flag yields
        /// "SyslogForwarder_UpdateSyslogServerSetting_OK_disabled", because only an explicit true
        /// selects "enabled".
        /// </summary>
        private string GenerateUIStringID(enAuditEventID auditingEventID, OperationStatus actionResult, bool? newSettingEnableFlag)
        {
            string ret;
            if (actionResult == OperationStatus.OK)
            {
                if (newSettingEnableFlag != null && (bool)newSettingEnableFlag == true)
                {
                    ret = string.Format("{0}_{1}_{2}", auditingEventID.ToString(), actionResult.ToString(), "enabled");
                }
                else
                {
                    ret = string.Format("{0}_{1}_{2}", auditingEventID.ToString(), actionResult.ToString(), "disabled");
                }
            }
            else
            {
                ret = string.Format("{0}_{1}", auditingEventID.ToString(), actionResult.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Name of the string table inside StringTable.xml that holds the syslog UI strings passed
        /// to GetL10NString.
        /// </summary>
        private readonly string StringTableName_SyslogUIStrings = "SyslogForwarder_UIString";

        /// <summary>
        /// Returns id itself when loading or lookup throws; the exception is logged as a warning,
        /// not rethrown.
        /// </summary>
        private string GetL10NString(string id, string productName, string tableName)
        {
            string ret = id;

            // The path lookup and wrapper construction sit outside the try, so exceptions from
            // them propagate to UpdateSettingByServerId.
            string stringTableFilePath = GetStringTableFilePath();

            StringTableXmlWrapper accessor = new StringTableXmlWrapper(CALLEDOR_MembershipUser.CodePage);
            try
            {
                accessor.LoadFromFile(stringTableFilePath);
                ret = accessor.GetDisplayNameByID(id, productName, tableName);
            }
            catch (System.Exception ex)
            {
                m_Logger.Warn(GetType().Name + ":" + MethodBase.GetCurrentMethod().Name + " Failed to get string from StringTable.xml by id: "
                    + id + ", productName " + productName + ", tableName: " + tableName + ". Ex: " + ex.Message + ".");
            }
            finally
            {
                // Runs whether or not the lookup succeeded, releasing the loaded XML resources
                // before returning.
                accessor.ClearResource();
            }
            return ret;
        }

        /// <summary>
        /// Reads the install path from system configuration on each call and appends the fixed
        /// relative location of StringTable.xml.
        /// </summary>
        private string GetStringTableFilePath()
        {
            SystemConfigurationXmlWrapper systemConfigurationDoc = new SystemConfigurationXmlWrapper(true);

            string CMInstallPath = systemConfigurationDoc.GetValueByParameterName("m_strTMS_InstallPath");
            // The relative path uses backslash separators, and Path.Combine joins it to the
            // install path without changing them.
            string FilePath = "WebUI\\WebApp\\App_Data\\StringTable.xml";
            string stringTableFilePath = Path.Combine(CMInstallPath, FilePath);
            return stringTableFilePath;
        }

#endregion

    }
}
