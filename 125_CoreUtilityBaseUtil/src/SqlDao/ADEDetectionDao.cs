/*
 * Reads detection notification logs through a stored procedure and turns each result row into a
 * dictionary of string values. GetDetectionLog is the entry point: it has _GetDetectionLog build
 * optional integer parameters from the query dictionary and run the procedure, then passes each
 * returned row to ParseAdeInfo. ParseAdeInfo maps every column to a fixed output key through three
 * setters that all store strings and write "N/A" for database nulls. A failed query throws
 * BaseApiError, an empty result returns CMEFErrorCode.Empty, and success returns the query's own
 * code with one dictionary per row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using log4net;

namespace Core.Utility.BaseUtil.SqlDao
{
    /// <summary>
    /// SQL DAO for iES obtain ADE Notification logs from datbase. 
    /// </summary>
    public class ADEDetectionDao : MSSqlDao
    {
        /// <summary>
        /// Instance logger under the shared category; in this class only GetDetectionLog writes to
        /// it, as an entry marker.
        /// </summary>
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        #region define SP
        /// <summary>
        /// Schema-qualified procedure name; its result set must contain every column named below,
        /// because ParseAdeInfo reads each one by name.
        /// </summary>
        private const string SP_ADEDECTION_GET_ROWS = @"OSCE_iES.sp_AttackDiscoveryDetection_GetRows";
        #endregion define SP

        #region define column name
        /// <summary>
        /// These names must match the procedure's result columns, since the DataRow string indexer
        /// throws ArgumentException for a column it cannot find.
        /// </summary>
        private const string COL_ID = "ID";
        private const string COL_DETECTION_TIME = "DetectionTime";
        private const string COL_RECEIVED = "Received";
        private const string COL_LOG_GENERATION_TIME = "LogGenerationTime";
        private const string COL_LOG_GENERATION_TIME_ZONE = "LogGenerationTimeZone";
        private const string COL_ENTITY_NAME = "EntityName";
        private const string COL_PRODUCT = "Product";
        private const string COL_PRODUCT_NAME = "ProductName";
        private const string COL_SERVER_NAME = "ServerName";
        private const string COL_PRODUCT_VERSION = "ProductVersion";
        private const string COL_HOSTNAME = "HostName";
        private const string COL_CLIENT_IP = "ClientIP";
        private const string COL_RISK_LEVEL = "RiskLevel";
        private const string COL_RISK_LEVEL_ID = "RiskLevelID";
        private const string COL_PATTERN_NUMBER = "PatternNumber";
        private const string COL_CATEGORY_ID = "CategoryID";
        private const string COL_RULE_SERIAL_NUMBER = "RuleSerialNumber";
        private const string COL_RULE_ID = "RuleID";
        private const string COL_INSTANCE_ID = "InstanceID";
        private const string COL_OBJECT_VALUE = "ObjectValue";
        private const string COL_OBJECT_TYPE = "ObjectType";
        private const string COL_FILE_PATH = "FilePath";
        private const string COL_SIGNER = "Signer";
        private const string COL_FIRST_LOGGED = "FirstLogged";
        private const string COL_FILE_MD5 = "FileMD5";
        private const string COL_FILE_SHA1 = "FileSHA_1";
        private const string COL_FILE_SHA256 = "FileSHA_256";
        private const string COL_PROCESS_COMMAND = "ProcessCommand";
        private const string COL_USER_NAME = "UserName";
        private const string COL_USER_SERVER_NAME = "UserServerName";
        private const string COL_IMPERSONATED_USER_NAME = "ImpersonatedUserName";
        private const string COL_IP_DESTINATION = "IPDestination";
        private const string COL_IP_DESTINATION_PORT = "IPDestinationPort";
        private const string COL_IP_SOURCE = "IPSource";
        private const string COL_IP_SOURCE_PORT = "IPSourcePort";
        private const string COL_URL = "URL";
        private const string COL_DOMAIN = "Domain";
        private const string COL_REGISTRY_DATA = "RegistryData";
        private const string COL_REGISTRY_KEY = "RegistryKey";
        private const string COL_REGISTRY_VALUE = "RegistryValue";
        private const string COL_WINDOWS_EVENT_SOURCE_NAME = "WindowsEventSourceName";
        private const string COL_TACTIC_ID_LIST = "TacticIDList";
        private const string COL_TECHNIQUE_ID_LIST = "TechniqueIDList";
        private const string COL_PRIVILEGE_NAME = "PrivilegeName";
        private const string COL_PRIVILEGE_ATTRIBUTES = "PrivilegeAttributes";
        private const string COL_PRIVILEGE_DISABLE_ALL = "PrivilegeDisableAll";
        private const string COL_WMI_CONTENT = "WMIContent";
        private const string COL_WINDOWS_EVENT_LOG_CONTENT = "WindowsEventLogContent";
        private const string COL_AMSI_APP_NAME = "AMSIAppName";
        private const string COL_AMSI_APP_FILE = "AMSIAppFile";
        private const string COL_AMSI_VERSION = "AMSIAppVersion";
        private const string COL_AMSI_CONTENT_FILE = "AMSIContentFile";
        private const string COL_AMSI_CONTENT = "AMSIContent";
        #endregion define column name

        /// <summary>
        /// Get ADE Notification logs.
        /// </summary>
        /// <param name="adeInfo">ADE Info.</param>
        /// <param name="queryKVP">Query parameters, including:
        /// - offset
        /// - riskLevel
        /// - showLastRow
        /// </param>
        /// <returns>CMEF error code.</returns>
        public CMEFErrorCode GetDetectionLog(out List<ParmDictionary> adeInfo, ParmDictionary queryKVP)
        {
            m_log.Debug(">>");

            // Allocated before the query so that the Empty return leaves the caller an empty list
            // rather than null.
            adeInfo = new List<ParmDictionary>();

            CMEFErrorCode _err;
            ParmDictionary _parsedAdeInfo;

            DataTable dt;
            // The assignment inside the condition keeps the success code so it can be returned at
            // the end.
            if (CMEFErrorResult.IsSucceed(_err = _GetDetectionLog(queryKVP, out dt)))
            {
                // Disposes the table on every exit path, including the early Empty return inside
                // this block.
                using (dt)
                {
                    // An empty result is reported as a separate code instead of success, so
                    // callers must test for Empty as well as for failure.
                    if (dt.Rows.Count > 0)
                    {
                        // Rows are appended in the order the procedure returns them; no sorting or
                        // filtering happens here.
                        foreach (DataRow row in dt.Rows)
                        {
                            // parse detection info
                            _parsedAdeInfo = ParseAdeInfo(row);
                            // add to detection list
                            adeInfo.Add(_parsedAdeInfo);
                        }
                    }
                    else
                    {
                        return CMEFErrorCode.Empty;
                    }
                }
            }
            else
            {
                // The code from ExecuteReader is not passed on; every query failure surfaces as
                // this exception with E_SQL_COMMAND, so nothing after this point runs with a
                // missing table.
                throw new BaseApiError(CMEFErrorCode.E_SQL_COMMAND, "Cannot get ADE notification log.");
            }

            // Whatever success code the query reported, which IsSucceed accepted; not necessarily
            // a fixed value.
            return _err;
        }

        /// <summary>
        /// Get information of ADE Notification logs from database.
        /// </summary>
        /// <param name="queryKVP">Query parameters.</param>
        /// <param name="dt">Queried result from database.</param>
        /// <returns>CMEF error code.</returns>
        private CMEFErrorCode _GetDetectionLog(ParmDictionary queryKVP, out DataTable dt)
        {
            
            // Each entry is an object array of parameter name, SqlDbType and value, handed to the
            // base class ExecuteReader in enqueue order.
            Queue paraQueue = new Queue();

            // Every key is optional and an absent key means the parameter is not sent at all.
            // Example: a query holding only riskLevel = 2 yields one entry, "@RiskLevel", Int, 2.
            if (queryKVP.ContainsKey("offset"))
            {
                paraQueue.Enqueue(new object[] { "@Offset", SqlDbType.Int, queryKVP.GetInt("offset") });
            }

            if (queryKVP.ContainsKey("showLastRow"))
            {
                paraQueue.Enqueue(new object[] { "@ShowLastRow", SqlDbType.Int, queryKVP.GetInt("showLastRow") });
            }

            if (queryKVP.ContainsKey("riskLevel"))
            {
                paraQueue.Enqueue(new object[] { "@RiskLevel", SqlDbType.Int, queryKVP.GetInt("riskLevel") });
            }

            // The DataTable comes back through the out parameter and is owned by the caller, which
            // disposes it.
            return ExecuteReader(ADEDetectionDao.SP_ADEDECTION_GET_ROWS, true, paraQueue, out dt);
        }


        /// <summary>
        /// Parse ADE info from queried result.
        /// </summary>
        /// <param name="row">Single row from the data table queried from database.</param>
        /// <returns>iES ADE info.</returns>
        private ParmDictionary ParseAdeInfo(DataRow row)
        {
            // A fresh dictionary per row, so no values carry over between rows.
            ParmDictionary _adeInfo = new ParmDictionary();

            // Output keys are the strings callers look up and must stay exactly as written; every
            // value is stored as a string whatever the column type.
            SetStringFromInt(ref _adeInfo, "id", row[COL_ID]);
            SetStringFromDateTime(ref _adeInfo, "detectionTime", row[COL_DETECTION_TIME]);
            SetStringFromDateTime(ref _adeInfo, "received", row[COL_RECEIVED]);
            SetStringFromDateTime(ref _adeInfo, "logGenerationTime", row[COL_LOG_GENERATION_TIME]);
            SetStringFromDateTime(ref _adeInfo, "logGenerationTimeZone", row[COL_LOG_GENERATION_TIME_ZONE]);
            SetStringValue(ref _adeInfo, "entityName", row[COL_ENTITY_NAME]);
            SetStringFromInt(ref _adeInfo, "product", row[COL_PRODUCT]);
            SetStringValue(ref _adeInfo, "productName", row[COL_PRODUCT_NAME]);
            SetStringValue(ref _adeInfo, "serverName", row[COL_SERVER_NAME]);
            SetStringValue(ref _adeInfo, "productVersion", row[COL_PRODUCT_VERSION]);
            SetStringValue(ref _adeInfo, "hostName", row[COL_HOSTNAME]);
            SetStringValue(ref _adeInfo, "clientIp", row[COL_CLIENT_IP]);
            SetStringValue(ref _adeInfo, "riskLevel", row[COL_RISK_LEVEL]);
            SetStringFromInt(ref _adeInfo, "riskLevelId", row[COL_RISK_LEVEL_ID]);
            // Several keys differ from their columns: PatternNumber becomes patternVersion,
            // RuleSerialNumber becomes ruleId and RuleID becomes ruleName.
            SetStringValue(ref _adeInfo, "patternVersion", row[COL_PATTERN_NUMBER]);
            SetStringValue(ref _adeInfo, "categoryId", row[COL_CATEGORY_ID]);
            SetStringFromInt(ref _adeInfo, "ruleId", row[COL_RULE_SERIAL_NUMBER]);
            SetStringValue(ref _adeInfo, "ruleName", row[COL_RULE_ID]);
            // Goes through the ToString path, so any column type is accepted here and rendered as
            // text.
            SetStringFromInt(ref _adeInfo, "tacticIDList", row[COL_TACTIC_ID_LIST]);
            SetStringValue(ref _adeInfo, "techniqueIDList", row[COL_TECHNIQUE_ID_LIST]);
            SetStringValue(ref _adeInfo, "instanceId", row[COL_INSTANCE_ID]);
            SetStringValue(ref _adeInfo, "objectValue", row[COL_OBJECT_VALUE]);
            SetStringValue(ref _adeInfo, "objectType", row[COL_OBJECT_TYPE]);
            SetStringValue(ref _adeInfo, "filePath", row[COL_FILE_PATH]);
            SetStringValue(ref _adeInfo, "signer", row[COL_SIGNER]);
            SetStringValue(ref _adeInfo, "firstLogged", row[COL_FIRST_LOGGED]);
            // The hash columns FileSHA_1 and FileSHA_256 map to keys without underscores, fileSha1
            // and fileSha256.
            SetStringValue(ref _adeInfo, "fileMd5", row[COL_FILE_MD5]);
            SetStringValue(ref _adeInfo, "fileSha1", row[COL_FILE_SHA1]);
            SetStringValue(ref _adeInfo, "fileSha256", row[COL_FILE_SHA256]);
            SetStringValue(ref _adeInfo, "processCommand", row[COL_PROCESS_COMMAND]);
            SetStringValue(ref _adeInfo, "userName", row[COL_USER_NAME]);
            SetStringValue(ref _adeInfo, "userServerName", row[COL_USER_SERVER_NAME]);
            SetStringValue(ref _adeInfo, "impersionatedUserName", row[COL_IMPERSONATED_USER_NAME]);
            SetStringValue(ref _adeInfo, "ipDestination", row[COL_IP_DESTINATION]);
            SetStringValue(ref _adeInfo, "ipDestinationPort", row[COL_IP_DESTINATION_PORT]);
            SetStringValue(ref _adeInfo, "ipSource", row[COL_IP_SOURCE]);
            SetStringValue(ref _adeInfo, "ipSourcePort", row[COL_IP_SOURCE_PORT]);
            SetStringValue(ref _adeInfo, "url", row[COL_URL]);
            SetStringValue(ref _adeInfo, "domain", row[COL_DOMAIN]);
            SetStringValue(ref _adeInfo, "registryData", row[COL_REGISTRY_DATA]);
            SetStringValue(ref _adeInfo, "registryKey", row[COL_REGISTRY_KEY]);
            SetStringValue(ref _adeInfo, "registryValue", row[COL_REGISTRY_VALUE]);
            SetStringValue(ref _adeInfo, "windowsEventSourceName", row[COL_WINDOWS_EVENT_SOURCE_NAME]);
            SetStringValue(ref _adeInfo, "privilegeName", row[COL_PRIVILEGE_NAME]);
            SetStringValue(ref _adeInfo, "privilegeAttributes", row[COL_PRIVILEGE_ATTRIBUTES]);
            SetStringValue(ref _adeInfo, "privilegeDisableAll", row[COL_PRIVILEGE_DISABLE_ALL]);
            SetStringValue(ref _adeInfo, "wmiContent", row[COL_WMI_CONTENT]);
            SetStringValue(ref _adeInfo, "windowsEventLogContent", row[COL_WINDOWS_EVENT_LOG_CONTENT]);
            SetStringValue(ref _adeInfo, "amsiAppName", row[COL_AMSI_APP_NAME]);
            SetStringValue(ref _adeInfo, "amsiAppFile", row[COL_AMSI_APP_FILE]);
            SetStringValue(ref _adeInfo, "amsiVersion", row[COL_AMSI_VERSION]);
            SetStringValue(ref _adeInfo, "amsiContentFile", row[COL_AMSI_CONTENT_FILE]);
            SetStringValue(ref _adeInfo, "amsiContent", row[COL_AMSI_CONTENT]);

            // return iES ADE info
            return _adeInfo;
        }

        private void SetStringValue(ref ParmDictionary dic, string key, object value)
        {
            // A database null becomes "N/A"; any other value must already be a string, because the
            // cast throws InvalidCastException for other types.
            string _val = ((Convert.IsDBNull(value) == true) ? "N/A" : (string)value); ;
            dic.SetString(key, _val);
            return;
        }

        private void SetStringFromInt(ref ParmDictionary dic, string key, object value)
        {
            // Converts with ToString, so any non-null value works. Example: an integer 7 becomes
            // "7", a database null becomes "N/A".
            string _val = ((Convert.IsDBNull(value) == true) ? "N/A" : value.ToString());
            dic.SetString(key, _val);
            return;
        }

        private void SetStringFromDateTime(ref ParmDictionary dic, string key, object value)
        {
            // ToString on a DateTime formats with the current thread culture, so the output text
            // depends on the server's locale settings.
            string _val = ((Convert.IsDBNull(value) == true) ? "N/A" : value.ToString());
            dic.SetString(key, _val);
            return;
        }
    }
}
