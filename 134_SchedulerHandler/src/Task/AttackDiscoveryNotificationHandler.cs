/*
 * Sends a scheduled Attack Discovery alert. Each run reads the notification settings and the
 * stored task variables: the last log id, the window start time and the last enabled state. Once
 * the configured alert period has passed, it queries detection logs from the stored id onward. If
 * matching logs exist, it counts them by risk level, writes them to a CSV with tactic and
 * technique IDs mapped to names, zips the CSV and adds it to a notification whose tokens carry the
 * counts and the time window. The variables carry state from one run to the next, and the first
 * run after enabling only records a baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SchedulerHandler.Interface;
using log4net;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.CmService;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Request;
using CommonDefinition;
using Core.Common.CommonDefinition.Log;
using CommonDefinition.L10n;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Core.Handler.HttpCmdHandler;
using Core.Handler.HttpCmdDirector;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace SchedulerHandler.Task
{
    public class AttackDiscoveryNotificationHandler : JobHandler, IStaticJob
    {
        private readonly INotificationService m_notificationService = CmServiceFactory.CreateNotificationService();
        private readonly IConfigService m_configService = CmServiceFactory.CreateConfigService();
        private readonly IUploadedFileUtil m_fileUtil = CommandUtilFactory.CreateUploadedFileUtil();
        private readonly IADEDetectionUtil m_adeDetectionUtil = CommandUtilFactory.CreateADEDetectionUtil();
        private readonly IVariableUtil m_variableUtil = CommandUtilFactory.CreateVariableUtil();
        private readonly IL10nHelper m_l10nHelper = CommonDefinition.CommonDefinationFactory.CreateL10nHelper();
        private readonly IStringTableService m_stringTableService = CmServiceFactory.CreateStringTableService(); 

        private static readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        /// Filled in Process before GenerateFileByteArray runs; if that method is called without
        /// Process, both maps are empty and every tactic and technique cell becomes "N/A".
        /// </summary>
        private Dictionary<string, string> tacticMapping = new Dictionary<string,string>();
        private Dictionary<string, string> techniqueMapping = new Dictionary<string, string>();
        /// <summary>
        /// Used both to read this alert's settings and as the EventID of the notification that is
        /// added.
        /// </summary>
        private static string eventID = "ATTACK_DISCOVERY_DETECTION";
        private static string settingAttackDiscoveryRiskLevel = "IDCB_AttackDiscoveryRiskLevel";
        private static string settingAttackDiscoveryAlertPeriod = "IDCB_AttackDiscoveryAlertPeriod";
        private static int settingAttackDiscoveryRiskLevelDefault = 1;
        private static int settingAttackDiscoveryAlertPeriodDefault = 3;
        /// <summary>
        /// Persisted keys for the next query offset, the start of the current alert window (epoch
        /// seconds) and the enabled state seen on the previous run.
        /// </summary>
        private static string variableId = "/SchedulerHandler/Task/AttackDiscovery/Id/";
        private static string variableStartTime = "/SchedulerHandler/Task/AttackDiscovery/StartTime/";
        private static string variableLastEnableStatus = "/SchedulerHandler/Task/AttackDiscovery/LastEnableStatus/";

        public bool Process()
        {
            m_log.Debug(">> AttackDiscoveryNotificationHandler");
            bool isEnable = false;
            bool lastEnableStatus = false;
            try
            {
                isEnable = m_notificationService.GetNotificationSettings(eventID, out Dictionary<string, string> notificationSettings);
                int riskLevel = notificationSettings.ContainsKey(settingAttackDiscoveryRiskLevel) ? Convert.ToInt32(notificationSettings[settingAttackDiscoveryRiskLevel]) : settingAttackDiscoveryRiskLevelDefault;
                // The setting is in hours and is turned into seconds, e.g. "6" gives 21600; if the
                // setting is missing, the default of 3 gives 10800.
                int timePeriod = notificationSettings.ContainsKey(settingAttackDiscoveryAlertPeriod) ? Convert.ToInt32(notificationSettings[settingAttackDiscoveryAlertPeriod]) * 3600 : settingAttackDiscoveryAlertPeriodDefault * 3600;
                
                m_log.Debug(string.Format("AttackDiscoveryNotificationHandler [isEnable]={0}, [riskLevel]={1}, [timePeriod]={2}", isEnable, riskLevel, timePeriod));

                m_variableUtil.GetAllVariable(out Dictionary<string, string> variableInfo);
                // Lookups use the upper-cased path as the dictionary key, while writes pass the
                // path as declared. Only the exact string "True" counts as previously enabled.
                lastEnableStatus = variableInfo.ContainsKey(variableLastEnableStatus.ToUpper()) ? variableInfo[variableLastEnableStatus.ToUpper()].ToString() == "True" : false;
                // -1 marks a missing start time, so the trigger point becomes period - 1 and the
                // time check passes at once.
                long startTime = variableInfo.ContainsKey(variableStartTime.ToUpper()) ? Convert.ToInt64(variableInfo[variableStartTime.ToUpper()]) : -1;
                int lastmaxID = variableInfo.ContainsKey(variableId.ToUpper()) ? Convert.ToInt32(variableInfo[variableId.ToUpper()]) : 0;
                // Epoch seconds taken from local DateTime.Now; CalculateToken converts back with
                // the same epoch, so the window shown in the notification is in local time too.
                long currentTimpstamp = (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
                m_log.Debug(string.Format("AttackDiscoveryNotificationHandler [currentTimpstamp]={0}", currentTimpstamp));

                // 檢查ADE Alert Setting元件中的Attack Discovery Detection Alert設定是否為啟用狀態Enabled
                if (!isEnable)
                {
                    m_log.Debug("<< AttackDiscoveryNotificationHandler: Attack discovery notification disable.");
                    // Storing False here makes the next enabled run go through the baseline path
                    // instead of reporting logs gathered while disabled.
                    m_variableUtil.SetValueByKey(variableLastEnableStatus, isEnable.ToString());
                    return true;
                }

                // When the previous run was not enabled, this sets the baseline (newest log id,
                // start time now, status True) and the run ends without a notification.
                if (IsNotificationEnableAtLastTime(isEnable, lastEnableStatus, currentTimpstamp))
                {
                    m_log.Debug("<< AttackDiscoveryNotificationHandler: Attack discovery notification enable with last time disabled.");
                    return true;
                }

                // Example: startTime 1000 and timePeriod 10800 give a trigger point of 11800; a
                // run at 11799 is skipped and a run at 11800 goes on.
                double triggerTimePointInString = startTime + timePeriod;
                if (currentTimpstamp < triggerTimePointInString)
                {
                    m_log.Debug("<< AttackDiscoveryNotificationHandler: Pass attack discovery notification. The time has not yet come.");
                    m_variableUtil.SetValueByKey(variableLastEnableStatus, isEnable.ToString());
                    return true;
                }

                ParmDictionary condition = new ParmDictionary();
                // The stored id is sent as the "offset" condition, so each run looks only at logs
                // from where the previous run stopped.
                condition.SetInt("offset", lastmaxID);

                tacticMapping = m_stringTableService.GetIdMappingMappedIdName(IDMappingService.TableName.MITRE_Tactics, StringTableService.TableName.MITRE_Tactics);
                techniqueMapping = m_stringTableService.GetIdMappingMappedIdName(IDMappingService.TableName.MITRE_Techniques, StringTableService.TableName.MITRE_Techniques);

                // 檢查ADE的detection log資料中，是否有最新Log
                m_adeDetectionUtil.GetDetectionLog(out List<ParmDictionary> searchForMaxIdResult, condition);

                // 檢查等級。如果ADE Alert Setting元件中的Attack Discovery Detection Alert設定為High，則只查詢高等級的Log
                if (riskLevel == 1)
                {
                    condition.SetInt("riskLevel", 1000);
                }

                m_adeDetectionUtil.GetDetectionLog(out List<ParmDictionary> latestAdeInfoList, condition);         

                // Update last searching id
                if (searchForMaxIdResult.Count > 0)
                {
                    // The id of the last record is stored as the next offset, so the result list
                    // is taken as ordered by id.
                    int maxId = Convert.ToInt32(searchForMaxIdResult[searchForMaxIdResult.Count - 1].GetString("id"));
                    m_variableUtil.SetValueByKey(variableId, maxId.ToString());
                }

                // If there is no value in the list
                if (latestAdeInfoList.Count == 0)
                {
                    // No logs matched, so the window restarts at now and the next check waits a
                    // full period.
                    m_variableUtil.SetValueByKey(variableLastEnableStatus, isEnable.ToString());
                    m_variableUtil.SetValueByKey(variableStartTime, currentTimpstamp.ToString());
                    m_log.Debug("<< AttackDiscoveryNotificationHandler: There is no new Attack Discovery log.");
                    return true;
                }
                
                // Update last start time
                m_variableUtil.SetValueByKey(variableStartTime, currentTimpstamp.ToString());

                CalculateToken(searchForMaxIdResult, startTime, currentTimpstamp, out Dictionary<string, string> adeInfo);
                // With the high-only setting, a window that holds no high-risk record ends the run
                // without sending, after resetting the window start.
                if (riskLevel == 1 && Convert.ToInt32(adeInfo["highRiskCount"]) == 0)
                {
                    m_variableUtil.SetValueByKey(variableLastEnableStatus, isEnable.ToString());
                    m_variableUtil.SetValueByKey(variableStartTime, currentTimpstamp.ToString());
                    m_log.Debug("<< AttackDiscoveryNotificationHandler: There is no high level Attack Discovery log.");
                    return true;
                }
                // The name is "Attack_Discovery_" followed by the local time to the minute. It
                // becomes the .csv entry inside the zip and, with .zip added, the attachment name.
                string fileName = string.Format("{0}_{1}", "Attack_Discovery", DateTime.Now.ToString("yyyyMMddHHmm"));
                // The CSV holds the filtered list, so under the high-only setting it contains only
                // risk level 1000 rows.
                byte[] fileByteArray = GenerateFileByteArray(latestAdeInfoList);

                // Compress to zip
                byte[] compressedFileByteArray = m_fileUtil.FileCompress(fileByteArray, fileName + ".csv");
                
                // Prepare notification and add it into CM
                NotificationEntity Notification = PrepareAttachementAndAddNotification(compressedFileByteArray, fileName, adeInfo);
                m_log.Debug("<< AttackDiscoveryNotificationHandler: Add attack discovery log into CM.");
                m_notificationService.AddNotification(Notification);
            }
            catch (Exception ex)
            {
                // Returning false reports the failure to the scheduler; variables written before
                // the exception stay as written.
                m_log.Error(string.Format("<< [msg]={0}", ex));
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Only acts when the stored status is not True. It asks for the last row to find the
        /// newest id (0 if there are no logs) and records it with the current time, so logs older
        /// than the enable point are never sent.
        /// </summary>
        public bool IsNotificationEnableAtLastTime(bool isEnable, bool lastEnableStatus, long currentTimpstamp)
        {
            if (!lastEnableStatus)
            {
                ParmDictionary condition = new ParmDictionary();
                condition.SetInt("showLastRow", 1);
                m_adeDetectionUtil.GetDetectionLog(out List<ParmDictionary> searchForMaxIdResult, condition);
                int maxId = searchForMaxIdResult.Count == 0 ? 0 : Convert.ToInt32(searchForMaxIdResult[0].GetString("id"));
                m_variableUtil.SetValueByKey(variableId, maxId.ToString());
                m_variableUtil.SetValueByKey(variableLastEnableStatus, isEnable.ToString());
                m_variableUtil.SetValueByKey(variableStartTime, currentTimpstamp.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts distinct record ids and distinct host names per risk level: 1000 is high, 500 is
        /// medium, and any other level is left out. Example: (1, 1000, A), (2, 1000, A), (3, 500,
        /// B) give high 2 on 1 endpoint and medium 1 on 1 endpoint.
        /// </summary>
        public void CalculateToken(List<ParmDictionary> adeInfoList, long startTime, long currentTimpstamp, out Dictionary<string, string> countInfo)
        {
            countInfo = new Dictionary<string, string>();
            HashSet<int> highRiskSet = new HashSet<int>();
            HashSet<int> mediumRiskSet = new HashSet<int>();
            HashSet<string> highRiskEndpointSet = new HashSet<string>();
            HashSet<string> mediumRiskEndpoingSet = new HashSet<string>();
            foreach (ParmDictionary rec in adeInfoList)
            {
                int id = Convert.ToInt32(rec.GetString("id"));
                int riskLevelId = Convert.ToInt32(rec.GetString("riskLevelId"));
                string hostName = rec.GetString("hostName");
                if (riskLevelId == 1000)
                {
                    highRiskSet.Add(id);
                    highRiskEndpointSet.Add(hostName);
                }
                else if (riskLevelId == 500)
                {
                    mediumRiskSet.Add(id);
                    mediumRiskEndpoingSet.Add(hostName);
                }
            }

            countInfo.Add("highRiskCount", highRiskSet.Count.ToString());
            countInfo.Add("mediumRiskCount", mediumRiskSet.Count.ToString());
            countInfo.Add("highRiskEndpointCount", highRiskEndpointSet.Count.ToString());
            countInfo.Add("mediumRiskEndpointCount", mediumRiskEndpoingSet.Count.ToString());
            
            // Turns the epoch seconds back into dates; a start time of -1 comes out one second
            // before the epoch.
            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            DateTime startTimeInDate = unixEpoch.AddSeconds(startTime);
            DateTime currentTimpstampInDate = unixEpoch.AddSeconds(currentTimpstamp);
            // The display format comes from the localized string table, so the token text follows
            // the active language.
            string datetimeFormat = m_l10nHelper.GetString("adeDateTimeFormat"); 
            countInfo.Add("startTime", startTimeInDate.ToString(datetimeFormat));
            countInfo.Add("endTime", currentTimpstampInDate.ToString(datetimeFormat));
        }

        /// <summary>
        /// Builds the notification without adding it; Process does the AddNotification call. The
        /// keys of countInfo must match those written by CalculateToken, or the indexer throws.
        /// </summary>
        public NotificationEntity PrepareAttachementAndAddNotification(byte[] fileByteArray, string filename, Dictionary<string, string> countInfo)
        {
            NotificationEntity notification = new NotificationEntity();
            notification.EventID = eventID;
            notification.AttachedFileName = filename + ".zip";
            notification.AttachedFile = fileByteArray;
            Dictionary<string, string> token = new Dictionary<string, string>();
            token.Add("%highrisk_detection%", countInfo["highRiskCount"]);
            token.Add("%highrisk_detection_endpoint%", countInfo["highRiskEndpointCount"]);
            token.Add("%mediumrisk_detection%", countInfo["mediumRiskCount"]);
            token.Add("%mediumrisk_detection_endpoint%", countInfo["mediumRiskEndpointCount"]);
            token.Add("%start_time%", countInfo["startTime"]);
            token.Add("%end_time%", countInfo["endTime"]);
            // Each placeholder in the notification template is replaced by the matching count or
            // time string.
            notification.NotificationTaskData = token;

            // 使用configServer API 取得最大允許之附加檔案大小 KB
            int maxAllowFileSize = Convert.ToInt32(m_configService.GetSystemConfigurationSetting(SystemConfigurationProperty.NotificationAttachmentFileSizeLimitation));

            // The setting is in KB and the attachment is in bytes, e.g. 5000 KB allows up to
            // 5,120,000 bytes; going over is logged and the notification is returned in both
            // branches.
            if (notification.AttachedFile.Length > maxAllowFileSize * 1024)
            {
                m_log.ErrorFormat("AttackDiscoveryNotificationHandler: Attack Discovery Notification: Attached file size ({0}) exceed limitation({1}).", notification.AttachedFile.Length, maxAllowFileSize * 1024);
                return notification;
            }

           return notification;
        }
        
        /// <summary>
        /// Writes a header of localized column titles, then one row per record with values in
        /// GetColumnName order, and returns the text as UTF-8 bytes.
        /// </summary>
        public byte[] GenerateFileByteArray(List<ParmDictionary> adeInfoList)
        {
            StringBuilder stringBuilder = new StringBuilder();

            List<string> columnNameList = GetColumnName();
 
            List<string> headerList = new List<string>();
            foreach (string columnName in columnNameList)
            {
                headerList.Add(m_l10nHelper.GetString(columnName));
            }
            string header = string.Join(",", headerList.ToArray());
            stringBuilder.AppendLine(header);
            foreach (ParmDictionary rec in adeInfoList)
            {
                // i holds the last column index; a comma follows every value but the last, which
                // ends the row with "\n".
                for (int i = columnNameList.Count - 1, colIndex = 0; colIndex <= i; colIndex++)
                {
                    string obj = rec.GetString(columnNameList[colIndex]);

                    if (columnNameList[colIndex] == "tacticIDList")
                    {
                        // The stored value is a comma-separated ID list, and each ID is replaced
                        // by its mapped name.
                        obj = ConvertId2String(obj.Split(','), tacticMapping);
                    }
                    else if (columnNameList[colIndex] == "techniqueIDList")
                    {
                        obj = ConvertId2String(obj.Split(','), techniqueMapping);
                    }
                    // Standard CSV escaping: quotes are doubled first, then a field containing a
                    // quote, comma or line break is wrapped in quotes. The mapped tactic and technique
                    // lists contain commas and therefore get quoted.
                    if (obj.Contains("\""))
                    {
                        obj = obj.Replace("\"", "\"\"");
                    }
                    if (obj.Contains("\"") || obj.Contains(",") || obj.Contains("\n") || obj.Contains("\r"))
                    {
                        obj = string.Format("\"{0}\"", obj);
                    }

                    stringBuilder.Append(obj);
                    if (colIndex != i)
                    {
                        stringBuilder.Append(",");
                    }
                    else
                    {
                        stringBuilder.Append("\n");
                    }
                }
            }
            return Encoding.UTF8.GetBytes(stringBuilder.ToString());
        }

        /// <summary>
        /// IDs with no mapping are dropped, and the names are joined with commas. Example:
        /// ["1","9"] with only "1" mapped to "Alpha" gives "Alpha"; if nothing matches, the result
        /// is "N/A".
        /// </summary>
        public string ConvertId2String(string[] idList, Dictionary<string, string> mapping) {
            StringBuilder stringBuilder = new StringBuilder();
            
            foreach (string id in idList)
            {
                if (mapping.ContainsKey(id))
                {
                    stringBuilder.Append(mapping[id]);
					stringBuilder.Append(",");
                }
            }
			string mappedStr = stringBuilder.ToString();
			if (mappedStr.EndsWith(","))
			{
				// Removes the comma left after the last appended name.
				mappedStr = mappedStr.Remove(mappedStr.Length - 1, 1);
			}
			if (mappedStr.Length == 0)
			{
				mappedStr = "N/A";
			}
            return mappedStr;
        }

        /// <summary>
        /// The order here sets both the header order and the order of values in each row; every
        /// name is also the localization key of its header title.
        /// </summary>
        public List<string> GetColumnName()
        {
            return new List<string>() { "detectionTime", "securityAgentTimestamp", "received", "entityName", "productName", "serverName", 
                "productVersion", "clientIp", "riskLevel", "patternVersion", "ruleId", "ruleName", "tacticIDList", "techniqueIDList", 
                "instanceId", "objectValue", "objectType", "filePath", "signer", "firstLogged", "fileMd5", 
                "fileSha1", "fileSha256", "processCommand", "userName", "userServerName", "impersionatedUserName", 
                "ipDestination", "ipDestinationPort", "ipSource", "ipSourcePort", "url", "domain", "registryData", 
                "registryKey", "registryValue", "windowsEventSourceName", "privilegeName", "privilegeAttributes", "privilegeDisableAll",
                "wmiContent", "windowsEventLogContent", "amsiAppName", "amsiAppFile", "amsiVersion", "amsiContentFile", "amsiContent" 
            };
        }
    }//end of class AttackDiscoveryNotificationHandler
}//end of namespace SchedulerHandler.Task
