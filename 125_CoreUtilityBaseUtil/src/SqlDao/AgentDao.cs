/*
 * Reads agent records from SQL Server stored procedures and reshapes each result DataTable into
 * dictionaries, lists or counts for callers. Each public method calls a private helper that queues
 * parameter triples of name, SqlDbType and value and passes them to the base class's
 * ExecuteReader. Helpers that take a list of GUIDs first create a temp table, bulk insert the
 * list, pass the temp table's name to the procedure and then drop it. The public method reads and
 * disposes the returned DataTable only when the code counts as success, and maps rows through one
 * of three parsers that share a helper turning DBNull into null. Every method reports its outcome
 * as a CMEFErrorCode and fills out parameters that are initialized before any database work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using log4net;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Log;

namespace Core.Utility.BaseUtil.SqlDao
{
    /// <summary>
    /// Uses ExecuteReader, CreateTempTable, BulkInsert and DropTempTable from MSSqlDao; its only
    /// fields are constants and the logger, so each call works purely from its arguments.
    /// </summary>
    public class AgentDao : MSSqlDao
    {
        private const string SP_AGENT_GET_AGENT_GUID_LIST_BY_CRITERIA = "OSCE_iES.sp_Agent_GetAgentGuidListByCriteria";

        private const string SP_AGENT_GET_AGENT_INFO = "OSCE_iES.sp_Agent_GetAgentInfo";
        /// <summary>
        /// Called with an empty parameter queue; the first cell of the first row is read as the
        /// total.
        /// </summary>
        private const string SP_AGENT_GET_AGENT_COUNT = "OSCE_iES.sp_Agent_GetAgentCount";
        /// <summary>
        /// Shared by three helpers: the temp-table path in _GetFilteredAgentInfoList and the scan
        /// summary and scan schedule helpers, each sending a different parameter set.
        /// </summary>
        private const string SP_AGENT_GET_FILTERED_AGENT_INFO_LIST = "OSCE_iES.sp_Agent_GetFilteredAgentInfoList";
        /// <summary>
        /// Count counterpart of the list procedure above, shared the same three ways and read
        /// through the first cell of the first row.
        /// </summary>
        private const string SP_AGENT_GET_FILTERED_AGENT_INFO_LIST_COUNT = "OSCE_iES.sp_Agent_GetFilteredAgentInfoListCount";
        private const string SP_AGENT_GET_RBAC_VALID_AGENT_COUNT = "OSCE_iES.sp_Agent_GetRBACValidAgentCount";

        /// <summary>
        /// Its rows are read by position: column 0 as an agent GUID and column 1 as the server key
        /// used for grouping.
        /// </summary>
        private const string SP_AGENT_GET_AGENT_GUID_LIST_BY_AD_OBJECT_GUID_LIST = "OSCE_iES.sp_Agent_GetAgentGuidListByADResourceGuidList";
        private const string SP_AGENT_GET_AGENT_INFO_LIST_BY_AD_OBJECT_GUID_LIST = "OSCE_iES.sp_Agent_GetAgentInfoListByADResourceGuidList";
        private const string SP_AGENT_GET_AGENT_INFO_LIST_COUNT_BY_AD_OBJECT_GUID_LIST = "OSCE_iES.sp_Agent_GetAgentInfoListCountByADResourceGuidList";

        /// <summary>
        /// Combines a bulk-inserted GUID temp table with a column name, filter type and LIKE
        /// pattern built by GetAgentGuidListByCriteria.
        /// </summary>
        private const string SP_AGENT_GET_AGENT_GUID_LIST_BY_CRITERIA_AND_GUID_LIST = "OSCE_iES.sp_Agent_GetAgentGuidListByCriteriaAndGuidList";
        private const string SP_AGENT_GET_AGENT_FILTERED_ENABLE_AGENT_BY_AGENT_GUID_LIST = "OSCE_iES.sp_Agent_GetFilteredEnableAgentByAgentGuidList";
        /// <summary>
        /// DataTable columns string
        /// </summary>
        private const string COL_ENTITY_ID = "EntityID";
        /// <summary>
        /// Result-set column names; each parser reads a subset, and the DataRow indexer throws
        /// ArgumentException if a procedure leaves out a column its parser reads.
        /// </summary>
        private const string COL_SERVER_ID = "ServerID";
        private const string COL_MACHINE_NAME = "MachineName";
        private const string COL_MACHINE_GUID = "MachineGuid";
        private const string COL_IP_ADDRESS_LIST = "IPAddressList";
        private const string COL_PLATFORM_TYPE = "PlatformType";
        private const string COL_PLATFORM_TYPE_UI_STRING = "PlatformTypeUIString";
        private const string COL_ISOLATE_STATUS = "IsolateStatus";
        private const string COL_USER_NAME = "UserName";
        private const string COL_USER_GUID = "UserGuid";
        private const string COL_OS_NAME = "OSName";
        private const string COL_OS_TYPE_UI_STRING = "OSTypeUIString";
        /// <summary>
        /// Read by the criteria lookup and ParseAdAgentInfo, while ParseAgentInfo and
        /// ParseFilteredAgentInfo fill the same serverGuid key from ServerID.
        /// </summary>
        private const string COL_SERVER_GUID = "ServerGuid";
        /// <summary>
        /// IsOnline and Important must come back as int: ParseAdAgentInfo unboxes them with an
        /// (int) cast and maps 1 to true and every other value to false.
        /// </summary>
        private const string COL_IS_ONLINE = "IsOnline";
        private const string COL_IMPORTANT = "Important";

        /// <summary>
        /// Debug-level logger for entry markers, row counts and, in ParseFilteredAgentInfo, full
        /// row dumps.
        /// </summary>
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        #region Public Method
        /// <summary>
        /// 
        /// </summary>
        /// <param name="agentGuidList"></param>
        /// <param name="agentInfo"></param>
        /// <returns></returns>
        public CMEFErrorCode GetAgentInfo(List<string> agentGuidList, out Dictionary<string, ParmDictionary> agentInfo)
        {
            // Returns agent records keyed by lowercased agentId; the out dictionary is created
            // before the query, so callers get an empty dictionary rather than null on any
            // failure.
            m_log.Debug(">>");
            CMEFErrorCode response;
            ParmDictionary dic;
            DataTable dt;
            agentInfo = new Dictionary<string, ParmDictionary>();

            // The using statement is the body of the if, so dt is read and disposed only on
            // success; on failure the helper's code is returned unchanged and the dictionary stays
            // empty.
            if (CMEFErrorResult.IsSucceed(response = _GetAgentInfo(agentGuidList, out dt)))
            using (dt)
            {
                // A successful query with zero rows is turned into the not-found warning, which
                // separates an empty match from a database error.
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        dic = ParseAgentInfo(row);
                        // Keys are lowercased and assigned by indexer, so two rows whose agentId
                        // differ only in case leave just the later row; the key read here must
                        // match the agentId key that ParseAgentInfo writes.
                        agentInfo[dic.GetString("agentId").ToLower()] = dic;
                    }
                }
                else
                    response = CMEFErrorCode.SQLServer_Warning_Entity_Item_Not_Found;
            }

            return response;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public CMEFErrorCode GetAgentCount(out int count)
        {
            // Count stays 0 when the query fails or returns no rows, so 0 alone does not prove
            // success; check the returned code.
            count = 0;
            CMEFErrorCode response;
            DataTable dt;

            if (CMEFErrorResult.IsSucceed(response = _GetAgentCount(out dt)))
            using (dt)
            {
                m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));
                if (dt.Rows.Count > 0)
                {
                    // The first cell must be a boxed int; unboxing with (int) throws
                    // InvalidCastException for any other type, such as a bigint value boxed as
                    // long.
                    count = (int)dt.Rows[0][0];
                }
            }

            return response;
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="filterType"></param>
        /// <param name="filterValue"></param>
        /// <param name="agentGuid2ServerGuidDict"></param>
        /// <returns></returns>
        public CMEFErrorCode GetAgentGuid2ServerTuidListByCriteria(int filterType, string filterValue, out MyDictionary<string, string> agentGuid2ServerGuidDict)
        {
            m_log.Debug(">>");
            agentGuid2ServerGuidDict = new MyDictionary<string, string>();

            // A null or empty filterValue returns the not-found warning before any query, leaving
            // the dictionary empty.
            if(String.IsNullOrEmpty(filterValue))
            {
                return CMEFErrorCode.SQLServer_Warning_Entity_Item_Not_Found;
            }

            CMEFErrorCode response;
            DataTable dt;

            // filterValue reaches the procedure as given, with no wildcard escaping, unlike
            // GetAgentGuidListByCriteria.
            if (CMEFErrorResult.IsSucceed(response = _GetAgentGuid2ServerTuidDictByCriteria(filterType, filterValue, out dt)))
            using (dt)
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Both GUIDs are uppercased, so lookups into the returned dictionary must
                        // use uppercase keys; an EntityID of ab12 is stored as AB12.
                        string entityId = row[COL_ENTITY_ID].ToString().ToUpper();
                        string serverGuid = row[COL_SERVER_GUID].ToString().ToUpper();
                        agentGuid2ServerGuidDict.Add(entityId, serverGuid);
                    }
                }
                else
                    response = CMEFErrorCode.SQLServer_Warning_Entity_Item_Not_Found;
            }

            return response;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="agentGuidDt"></param>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <param name="filteredAgentInfoList"></param>
        /// <returns></returns>
        public CMEFErrorCode GetFilteredAgentInfoList(
            DataTable agentGuidDt, 
            int filterType,
            string filterValue,
            int offset, 
            int limit, 
            out List<ParmDictionary> filteredAgentInfoList,
            bool selectAll = false,
            bool selectEnabledEndpoint = false)
        {
            // Unlike GetAgentInfo, a successful query with no rows stays a success and yields an
            // empty list.
            filteredAgentInfoList = new List<ParmDictionary>();
            CMEFErrorCode response;
            DataTable dt;

            // agentGuidDt is bulk-inserted by the helper into a one-column CHAR(36) temp table;
            // selectAll and selectEnabledEndpoint default to false and reach the procedure only
            // when true.
            if (CMEFErrorResult.IsSucceed(response = _GetFilteredAgentInfoList(agentGuidDt, filterType, filterValue, offset, limit, out dt, selectAll, selectEnabledEndpoint)))
            using (dt)
            {
                m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));

                foreach (DataRow row in dt.Rows)
                {
                    // ParseFilteredAgentInfo writes the agent key as agentGuid, not the agentId
                    // key used by ParseAgentInfo.
                    filteredAgentInfoList.Add(ParseFilteredAgentInfo(row));
                }
            }

            return response;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="agentGuidDt"></param>
        /// <param name="filterType"></param>
        /// <param name="filterValue"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public CMEFErrorCode GetFilteredAgentInfoListCount(
            DataTable agentGuidDt, int filterType, string filterValue, out int count, bool selectEnabledEndpoint = false)
        {
            count = 0;
            CMEFErrorCode response;
            DataTable dt;

            // Sends the same GUID table, filter and enabled-endpoint flag as
            // GetFilteredAgentInfoList but no paging or selectAll, giving a total to set against
            // that method's pages.
            if (CMEFErrorResult.IsSucceed(response = _GetFilteredAgentInfoListCount(agentGuidDt, filterType, filterValue, out dt, selectEnabledEndpoint )))
            using (dt)
            {
                m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));
                if (dt.Rows.Count > 0)
                {
                    count = (int)dt.Rows[0][0];
                }
            }
            return response;
        }

        /// <summary>
        /// for wizard
        /// </summary>
        /// <param name="scanSummaryId"></param>
        /// <param name="filterType"></param>
        /// <param name="filterValue"></param>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <param name="userInfo"></param>
        /// <param name="filteredAgentInfoList"></param>
        /// <returns></returns>
        public CMEFErrorCode GetFilteredAgentInfoListByScanSummaryId(            
            long scanSummaryId, 
            int filterType, 
            string filterValue, 
            int offset, 
            int limit, 
            TMCM_UserInfo userInfo, 
            out List<ParmDictionary> filteredAgentInfoList)
        {
            // Scan summary variant: no temp table is built; the summary id and the user's GUID are
            // sent instead of a temp table name, to the same list procedure.
            filteredAgentInfoList = new List<ParmDictionary>();
            CMEFErrorCode response;
            DataTable dt;

            // The helper reads userInfo.userGuid, so a null userInfo throws NullReferenceException
            // there before any query runs.
            if (CMEFErrorResult.IsSucceed(response = _GetFilteredAgentInfoListByScanSummaryId(scanSummaryId, filterType, filterValue, offset, limit, userInfo, out dt)))
            using (dt)
            {
                m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));

                foreach (DataRow row in dt.Rows)
                {
                    filteredAgentInfoList.Add(ParseFilteredAgentInfo(row));
                }
            }

            return response;
        }

        /// <summary>
        /// Count counterpart of the scan summary list; same filter arguments without offset and
        /// limit, and 0 is also what a failed query leaves.
        /// </summary>
        public CMEFErrorCode GetFilteredAgentInfoListCountByScanSummaryId(
            long scanSummaryId,
            int filterType,
            string filterValue,
            TMCM_UserInfo userInfo,
            out int count)
        {
            count = 0;
            CMEFErrorCode response;
            DataTable dt;

            if (CMEFErrorResult.IsSucceed(response = _GetFilteredAgentInfoListCountByScanSummaryId(scanSummaryId, filterType, filterValue, userInfo, out dt)))
            using (dt)
            {
                m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));
                if (dt.Rows.Count > 0)
                {
                    count = (int)dt.Rows[0][0];
                }
            }
                return response;
        }
        
        /// <summary>
        /// for scheduled
        /// </summary>
        /// <param name="scanScheduleId"></param>
        /// <param name="filterType"></param>
        /// <param name="filterValue"></param>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <param name="userInfo"></param>
        /// <param name="filteredAgentInfoList"></param>
        /// <returns></returns>
        public CMEFErrorCode GetFilteredAgentInfoListByScanScheduleId(
            long scanScheduleId, 
            int filterType, 
            string filterValue, 
            int offset, 
            int limit, 
            TMCM_UserInfo userInfo, 
            out List<ParmDictionary> filteredAgentInfoList)
        {
            // Scheduled variant, identical to the scan summary path except that the id goes out as
            // @ScanScheduleId.
            filteredAgentInfoList = new List<ParmDictionary>();
            CMEFErrorCode response;
            DataTable dt;

            if (CMEFErrorResult.IsSucceed(response = _GetFilteredAgentInfoListByScanScheduleId(scanScheduleId, filterType, filterValue, offset, limit, userInfo, out dt)))
            using (dt)
            {
                m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));

                foreach (DataRow row in dt.Rows)
                {
                    filteredAgentInfoList.Add(ParseFilteredAgentInfo(row));
                }
            }

            return response;
        }

        /// <summary>
        /// Count counterpart of the scheduled list; userInfo must be non-null for the same reason
        /// as in the list method.
        /// </summary>
        public CMEFErrorCode GetFilteredAgentInfoListCountByScanScheduleId(
            long scanScheduleId,
            int filterType,
            string filterValue,
            TMCM_UserInfo userInfo,
            out int count)
        {
            count = 0;
            CMEFErrorCode response;
            DataTable dt;

            if (CMEFErrorResult.IsSucceed(response = _GetFilteredAgentInfoListCountByScanScheduleId(scanScheduleId, filterType, filterValue, userInfo, out dt)))
                using (dt)
                {
                    m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));
                    if (dt.Rows.Count > 0)
                    {
                        count = (int)dt.Rows[0][0];
                    }
                }
            return response;
        }

        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="agentGuidListDt"></param>
        /// <param name="filteredAgentTuidList"></param>
        /// <returns></returns>
        public CMEFErrorCode GetFilteredEnableAgentByAgentGuidList(
            DataTable agentGuidListDt, out List<string> filteredAgentTuidList)
        {
            // Collects the EntityID of each returned row, keeping DBNull as a null entry instead
            // of skipping it, so the list length equals the row count.
            filteredAgentTuidList = new List<string>();
            CMEFErrorCode response;
            DataTable dt;

            // The helper bulk-inserts agentGuidListDt into a CHAR(36) temp table before calling
            // the enabled-agent procedure.
            if (CMEFErrorResult.IsSucceed(response = _GetFilteredEnableAgentByAgentGuidList(agentGuidListDt, out dt)))
            using (dt)
            {
                m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));

                foreach (DataRow row in dt.Rows)
                {
                    // The (string) cast requires EntityID to hold strings; any other non-null type
                    // throws InvalidCastException.
                    filteredAgentTuidList.Add(Convert.IsDBNull(row[COL_ENTITY_ID]) ? null : (string)row[COL_ENTITY_ID]);
                }
            }

            return response;
        }

        public CMEFErrorCode GetAgentInfoListByADObjectGuidList(
            string CMAccountGuid,
            int offset,
            int limit,
            DataTable adObjectGuidList,
            out List<ParmDictionary> agentInfoList        
            )
        {
            agentInfoList = new List<ParmDictionary>();
            CMEFErrorCode response;
            DataTable dt;

            if (CMEFErrorResult.IsSucceed(response = _GetAgentInfoListByADObjectGuidList(CMAccountGuid, offset, limit, adObjectGuidList, out dt)))
            using (dt)
            {
                m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));

                foreach (DataRow row in dt.Rows)
                {
                    // ParseAdAgentInfo reads a different column set from the other parsers,
                    // including IsOnline and Important.
                    agentInfoList.Add(ParseAdAgentInfo(row));
                }
            }
            return response;

        }

        /// <summary>
        /// Count counterpart of the paged AD lookup, using the same temp table column type and
        /// account parameter.
        /// </summary>
        public CMEFErrorCode GetAgentInfoListCountByADObjectGuidList(
            string CMAccountGuid,
            DataTable adObjectGuidList,
            out int count)
        {
            count = 0;
            CMEFErrorCode response;
            DataTable dt;

            if (CMEFErrorResult.IsSucceed(response = _GetAgentInfoListCountByADObjectGuidList(CMAccountGuid, adObjectGuidList, out dt)))
            using (dt)
            {
                m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));
                if (dt.Rows.Count > 0)
                {
                    count = (int)dt.Rows[0][0];
                }
            }
            return response;

        }

        /// <summary>
        /// Groups agent GUIDs by server key, reading result columns by position rather than by
        /// name.
        /// </summary>
        public CMEFErrorCode GetServerTuid2AgentGuidListDictByADObjectGuidList(
            string CMAccountGuid,
            DataTable adObjectGuidList,
            out Dictionary<string, List<string>> serverTuid2AgentGuidListDict)

        {
            serverTuid2AgentGuidListDict = new Dictionary<string, List<string>>();
            CMEFErrorCode response;
            DataTable dt;

            if (CMEFErrorResult.IsSucceed(response = _GetServerTuid2AgentGuidListDictByADObjectGuidList(CMAccountGuid, adObjectGuidList, out dt)))
            using (dt)
            {
                m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));

                foreach (DataRow row in dt.Rows)
                {
                    // Rows (A1,S1), (A2,S1), (A3,S2) give S1 with [A1, A2] and S2 with [A3]; lists
                    // keep row order and keep repeats, and keys compare case-sensitively, so s1
                    // and S1 form separate groups. A DBNull in either column throws
                    // InvalidCastException at the (string) cast.
                    if (serverTuid2AgentGuidListDict.ContainsKey((string)row[1]))
                    {
                        serverTuid2AgentGuidListDict[(string)row[1]].Add((string)row[0]);
                    }
                    else
                    {
                        serverTuid2AgentGuidListDict.Add((string)row[1], new List<string>() { (string)row[0] });
                    }
                }
            }
            return response;

        }

        /// <summary>
        /// Narrows the caller's agent GUIDs by a substring match on one column; a null or empty
        /// filterValue returns the not-found warning before inputAgentGuidList is read.
        /// </summary>
        public CMEFErrorCode GetAgentGuidListByCriteria(
            int filterType,
            string filterValue,
            List<string> inputAgentGuidList,
            out List<string> agentGuidList)
        {
            agentGuidList = new List<string>();

            if(String.IsNullOrEmpty(filterValue))
            {
                return CMEFErrorCode.SQLServer_Warning_Entity_Item_Not_Found;
            }

            CMEFErrorCode response;

            string columnName = "";
            // Only filterType 1 maps to a column, MachineName; any other value still reaches the
            // procedure, with an empty column name next to the raw filterType.
            switch (filterType)
            {
                case 1:
                    {
                        columnName = COL_MACHINE_NAME;  // Machine name
                        break;
                    }
                default:
                    {
                        columnName = "";  // 不應該有其他類型
                        break;
                    }
            }

            // filterValue來源是使用者輸入的特定資訊，將使用者輸入的萬用字元以中括號做 escape，例： "%"=>"[%]"、"_"=>"[_]"、"\"=>"[\]"
            filterValue = "%" + filterValue.Replace("%", "[%]").Replace("_", "[_]").Replace("\\", "[\\]") + "%";

            // filterValue is already a LIKE pattern here: a_b% becomes a[_]b[%] after escaping and
            // %a[_]b[%]% after wrapping, matching any value that contains the literal a_b%. The %
            // replacement runs first, and the brackets it adds contain no _ or backslash, so later
            // replacements never escape them again.
            m_log.Debug(string.Format("[filterType]={0}; [filterValue]={1}", filterType, filterValue));

            // Copies inputAgentGuidList into a table with one string column named guid, the data
            // for the CHAR(36) temp table, disposed after the query; a null inputAgentGuidList
            // makes the foreach throw NullReferenceException.
            using (var dt = new System.Data.DataTable("Temp_GetAgentGuidListByCriteria"))
            {
                dt.Columns.Add("guid", typeof(string));
                foreach (string guid in inputAgentGuidList)
                {
                    var dr = dt.NewRow();
                    dr["guid"] = guid;
                    dt.Rows.Add(dr);
                }

                DataTable resultDt;
                // resultDt is read only on success; EntityID is cast straight to string, so a
                // DBNull there throws InvalidCastException, unlike
                // GetFilteredEnableAgentByAgentGuidList, which maps it to null.
                if (CMEFErrorResult.IsSucceed(response = _GetAgentGuidListByCriteria(columnName, filterType, filterValue, dt, out resultDt)))
                {
                    using (resultDt)
                    {
                        m_log.Debug(string.Format("[dt.Rows.Count]={0}", resultDt.Rows.Count));

                        foreach (DataRow row in resultDt.Rows)
                        {
                            agentGuidList.Add((string)row[COL_ENTITY_ID]);
                        }
                    }
                }
            }
            return response;
        }

        #endregion

        #region Private Method

        private CMEFErrorCode _GetAgentInfo(List<string> agentGuidList, out DataTable dt)
        {
            // Quotes each GUID and joins with commas: [a1, b2] becomes 'a1','b2', and an empty
            // list gives an empty string; a null list makes Select throw ArgumentNullException.
            string agentGuidListStr = string.Join(",", agentGuidList.Select(x => "'" + x + "'"));
            var parms = new Queue();

            parms.Enqueue(new object[] { "@AgentList", SqlDbType.VarChar, agentGuidListStr });

            return ExecuteReader(SP_AGENT_GET_AGENT_INFO, true, parms, out dt);
        }

        private CMEFErrorCode _GetAgentCount(out DataTable dt)
        {
            // The procedure takes no parameters, so an empty queue is passed.
            var parms = new Queue();

            return ExecuteReader(SP_AGENT_GET_AGENT_COUNT, true, parms, out dt);
        }

        private CMEFErrorCode _GetFilteredEnableAgentByAgentGuidList(DataTable agentTuidListDt, out DataTable dt)
        {
            CMEFErrorCode errorCode;
            string tempTable;
            // Sequence shared by every temp-table helper: CreateTempTable yields a name in
            // tempTable, BulkInsert fills it, and only then does ExecuteReader run with
            // @TempTableName; each step runs only if the previous one succeeded, and the first
            // failing code is returned.
            var tableColumns = new List<string[]> { new[] { "guid", "CHAR(36)" } };
            // dt gets an empty table first so the out parameter is assigned even when creation or
            // insert fails; callers skip it whenever the code is not a success.
            dt = new DataTable();
            if (CMEFErrorResult.IsSucceed(errorCode = CreateTempTable(out tempTable, tableColumns)))
            {
                if (CMEFErrorResult.IsSucceed(errorCode = BulkInsert(tempTable, agentTuidListDt)))
                {
                    var parms = new Queue();
                    parms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTable });
                    errorCode = ExecuteReader(SP_AGENT_GET_AGENT_FILTERED_ENABLE_AGENT_BY_AGENT_GUID_LIST, true, parms, out dt);
                }

                // Runs whenever creation succeeded, including after a failed insert or query; its
                // result is not checked and never changes errorCode.
                DropTempTable(tempTable);
            }
            return errorCode;
        }

        private CMEFErrorCode _GetAgentGuidListByCriteria(string columnName, int filterType, string filterValue, DataTable agentGuidListDt, out DataTable dt)
        {
            // Same create, insert, query and drop sequence as
            // _GetFilteredEnableAgentByAgentGuidList, with the column name, filter type and LIKE
            // pattern from GetAgentGuidListByCriteria added.
            dt = new DataTable();
            CMEFErrorCode errorCode;
            string tempTable;
            var tableColumns = new List<string[]> { new[] { "guid", "CHAR(36)" } };

            if (CMEFErrorResult.IsSucceed(errorCode = CreateTempTable(out tempTable, tableColumns)))
            {
                if (CMEFErrorResult.IsSucceed(errorCode = BulkInsert(tempTable, agentGuidListDt)))
                {
                    var parms = new Queue();
                    parms.Enqueue(new object[] { "@ColumnName", SqlDbType.VarChar, columnName }); // 查尋哪個欄位的Filter
                    parms.Enqueue(new object[] { "@FilterType", SqlDbType.SmallInt, filterType }); // 1: MachineName
                    parms.Enqueue(new object[] { "@FilterValue", SqlDbType.VarChar, filterValue }); // %windows% when filterType = 1, -1 when not filtered.
                    parms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTable });
                    errorCode = ExecuteReader(SP_AGENT_GET_AGENT_GUID_LIST_BY_CRITERIA_AND_GUID_LIST, true, parms, out dt);
                }
                DropTempTable(tempTable);
            }
            return errorCode;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filterType"></param>
        /// <param name="filterValue"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private CMEFErrorCode _GetAgentGuid2ServerTuidDictByCriteria(int filterType, string filterValue, out DataTable dt)
        {
            // No temp table here; filterValue goes out as VarChar exactly as the caller passed it.
            var parms = new Queue();
            parms.Enqueue(new object[] { "@FilterType", SqlDbType.SmallInt, filterType });
            parms.Enqueue(new object[] { "@FilterValue", SqlDbType.VarChar, filterValue });

            return ExecuteReader(SP_AGENT_GET_AGENT_GUID_LIST_BY_CRITERIA, true, parms, out dt);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private CMEFErrorCode _GetFilteredAgentInfoList(
            DataTable dataTable, 
            int filterType, 
            string filterValue, 
            int offset, 
            int limit, 
            out DataTable dt,
            bool selectAll,
            bool selectEnabledEndpoint)
        {
            CMEFErrorCode errorCode;
            string tempTable;
            var tableColumns = new List<string[]> { new[] { "guid", "CHAR(36)" } };
            dt = new DataTable();
            if (CMEFErrorResult.IsSucceed(errorCode = CreateTempTable(out tempTable, tableColumns)))
            {
                if (CMEFErrorResult.IsSucceed(errorCode = BulkInsert(tempTable, dataTable)))
                {
                    var parms = new Queue();
                    parms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTable });
                    parms.Enqueue(new object[] { "@FilterType", SqlDbType.SmallInt, filterType });
                    // FilterValue is sent as NVarChar here, while the criteria helpers send it as
                    // VarChar.
                    parms.Enqueue(new object[] { "@FilterValue", SqlDbType.NVarChar, filterValue });
                    parms.Enqueue(new object[] { "@Offset", SqlDbType.Int, offset });
                    parms.Enqueue(new object[] { "@Limit", SqlDbType.Int, limit });

                    // The two Bit flags are enqueued only when true; when false the parameter is
                    // left out entirely rather than sent as 0, so its value is whatever the
                    // procedure declares.
                    if (selectAll)
                    {
                        parms.Enqueue(new object[] { "@SelectAll", SqlDbType.Bit, 1 });
                    }

                    if (selectEnabledEndpoint)
                    {
                        parms.Enqueue(new object[] { "@SelectEnabledEndpoint", SqlDbType.Bit, 1 });
                    }

                    errorCode = ExecuteReader(SP_AGENT_GET_FILTERED_AGENT_INFO_LIST, true, parms, out dt);
                }

                DropTempTable(tempTable);
            }
            return errorCode;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="filterType"></param>
        /// <param name="filterValue"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private CMEFErrorCode _GetFilteredAgentInfoListCount(DataTable dataTable, int filterType, string filterValue, out DataTable dt, bool selectEnabledEndpoint)
        {
            // Mirrors _GetFilteredAgentInfoList without offset, limit or selectAll, against the
            // count procedure.
            CMEFErrorCode errorCode;
            string tempTable;
            var tableColumns = new List<string[]> { new[] { "guid", "CHAR(36)" } };
            dt = new DataTable();
            if (CMEFErrorResult.IsSucceed(errorCode = CreateTempTable(out tempTable, tableColumns)))
            {
                if (CMEFErrorResult.IsSucceed(errorCode = BulkInsert(tempTable, dataTable)))
                {
                    var parms = new Queue();
                    parms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTable });
                    parms.Enqueue(new object[] { "@FilterType", SqlDbType.SmallInt, filterType });
                    parms.Enqueue(new object[] { "@FilterValue", SqlDbType.NVarChar, filterValue });

                    if (selectEnabledEndpoint)
                    {
                        parms.Enqueue(new object[] { "@SelectEnabledEndpoint", SqlDbType.Bit, 1 });
                    }
                    errorCode = ExecuteReader(SP_AGENT_GET_FILTERED_AGENT_INFO_LIST_COUNT, true, parms, out dt);
                }
                DropTempTable(tempTable);
            }
            return errorCode;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="scanSummaryId"></param>
        /// <param name="filterType"></param>
        /// <param name="filterValue"></param>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <param name="userInfo"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private CMEFErrorCode _GetFilteredAgentInfoListByScanSummaryId(        
            long scanSummaryId, 
            int filterType, 
            string filterValue, 
            int offset, 
            int limit, 
            TMCM_UserInfo userInfo, 
            out DataTable dt)
        {
            // Same list procedure as the temp-table path, but called with @ScanSummaryId and
            // @CMAccountGuid instead of @TempTableName.
            var parms = new Queue();
            parms.Enqueue(new object[] { "@ScanSummaryId", SqlDbType.BigInt, scanSummaryId });
            parms.Enqueue(new object[] { "@FilterType", SqlDbType.SmallInt, filterType });
            parms.Enqueue(new object[] { "@FilterValue", SqlDbType.NVarChar, filterValue });
            parms.Enqueue(new object[] { "@Offset", SqlDbType.Int, offset });
            parms.Enqueue(new object[] { "@Limit", SqlDbType.Int, limit });
            parms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });

            return ExecuteReader(SP_AGENT_GET_FILTERED_AGENT_INFO_LIST, true, parms, out dt);
        }

        private CMEFErrorCode _GetFilteredAgentInfoListCountByScanSummaryId(
            long scanSummaryId,
            int filterType,
            string filterValue,
            TMCM_UserInfo userInfo,
            out DataTable dt)
        {
            // Count counterpart of the scan summary helper, with the same parameters minus offset
            // and limit.
            var parms = new Queue();
            parms.Enqueue(new object[] { "@ScanSummaryId", SqlDbType.BigInt, scanSummaryId });
            parms.Enqueue(new object[] { "@FilterType", SqlDbType.SmallInt, filterType });
            parms.Enqueue(new object[] { "@FilterValue", SqlDbType.NVarChar, filterValue });
            parms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });

            return ExecuteReader(SP_AGENT_GET_FILTERED_AGENT_INFO_LIST_COUNT, true, parms, out dt);
        }

        private CMEFErrorCode _GetFilteredAgentInfoListByScanScheduleId(
            long scanScheduleId, 
            int filterType, 
            string filterValue, 
            int offset, 
            int limit, 
            TMCM_UserInfo userInfo, 
            out DataTable dt)
        {
            // Same as the scan summary helper with @ScanScheduleId in place of @ScanSummaryId.
            var parms = new Queue();
            parms.Enqueue(new object[] { "@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });
            parms.Enqueue(new object[] { "@FilterType", SqlDbType.SmallInt, filterType });
            parms.Enqueue(new object[] { "@FilterValue", SqlDbType.NVarChar, filterValue });
            parms.Enqueue(new object[] { "@Offset", SqlDbType.Int, offset });
            parms.Enqueue(new object[] { "@Limit", SqlDbType.Int, limit });
            parms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });

            return ExecuteReader(SP_AGENT_GET_FILTERED_AGENT_INFO_LIST, true, parms, out dt);
        }

        private CMEFErrorCode _GetFilteredAgentInfoListCountByScanScheduleId(
            long scanScheduleId,
            int filterType,
            string filterValue,
            TMCM_UserInfo userInfo,
            out DataTable dt)
        {
            // Count counterpart of the scheduled helper, with the same parameters minus offset and
            // limit.
            var parms = new Queue();
            parms.Enqueue(new object[] { "@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });
            parms.Enqueue(new object[] { "@FilterType", SqlDbType.SmallInt, filterType });
            parms.Enqueue(new object[] { "@FilterValue", SqlDbType.NVarChar, filterValue });
            parms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });

            return ExecuteReader(SP_AGENT_GET_FILTERED_AGENT_INFO_LIST_COUNT, true, parms, out dt);
        }

        private CMEFErrorCode _GetAgentInfoListByADObjectGuidList(
            string CMAccountGuid, 
            int offset, 
            int limit, 
            DataTable adObjectGuidListDt, 
            out DataTable dt)
        {
            CMEFErrorCode errorCode;
            string tempTable;

            // AD object GUIDs go into a uniqueidentifier column, unlike the CHAR(36) tables used
            // for agent GUID lists.
            var tableColumns = new List<string[]> { new[] { "guid", "uniqueidentifier" } };
            dt = new DataTable();
            if (CMEFErrorResult.IsSucceed(errorCode = CreateTempTable(out tempTable, tableColumns)))
            {
                if (CMEFErrorResult.IsSucceed(errorCode = BulkInsert(tempTable, adObjectGuidListDt)))
                {
                    var parms = new Queue();
                    parms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTable });
                    parms.Enqueue(new object[] { "@Offset", SqlDbType.Int, offset });
                    parms.Enqueue(new object[] { "@Limit", SqlDbType.Int, limit });
                    parms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, CMAccountGuid });


                    errorCode = ExecuteReader(SP_AGENT_GET_AGENT_INFO_LIST_BY_AD_OBJECT_GUID_LIST, true, parms, out dt);
                }

                DropTempTable(tempTable);
            }
            return errorCode;
        }

        private CMEFErrorCode _GetAgentInfoListCountByADObjectGuidList(
            string CMAccountGuid, 
            DataTable adObjectGuidListDt, 
            out DataTable dt)
        {
            CMEFErrorCode errorCode;
            string tempTable;

            // Uses the same uniqueidentifier temp table column as the paged AD helper so both see
            // the same input.
            var tableColumns = new List<string[]> { new[] { "guid", "uniqueidentifier" } };
            dt = new DataTable();
            if (CMEFErrorResult.IsSucceed(errorCode = CreateTempTable(out tempTable, tableColumns)))
            {
                if (CMEFErrorResult.IsSucceed(errorCode = BulkInsert(tempTable, adObjectGuidListDt)))
                {
                    var parms = new Queue();
                    parms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTable });
                    parms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, CMAccountGuid });

                    errorCode = ExecuteReader(SP_AGENT_GET_AGENT_INFO_LIST_COUNT_BY_AD_OBJECT_GUID_LIST, true, parms, out dt);
                }

                DropTempTable(tempTable);
            }
            return errorCode;
        }

        private CMEFErrorCode _GetServerTuid2AgentGuidListDictByADObjectGuidList(
            string CMAccountGuid,
            DataTable adObjectGuidListDt,
            out DataTable dt)
        {
            CMEFErrorCode errorCode;
            string tempTable;

            // This AD helper declares CHAR(36) for its guid column, while the two preceding AD
            // helpers declare uniqueidentifier for their lists.
            var tableColumns = new List<string[]> { new[] { "guid", "CHAR(36)" } };
            dt = new DataTable();
            if (CMEFErrorResult.IsSucceed(errorCode = CreateTempTable(out tempTable, tableColumns)))
            {
                if (CMEFErrorResult.IsSucceed(errorCode = BulkInsert(tempTable, adObjectGuidListDt)))
                {
                    var parms = new Queue();
                    parms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTable });
                    parms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, CMAccountGuid });

                    errorCode = ExecuteReader(SP_AGENT_GET_AGENT_GUID_LIST_BY_AD_OBJECT_GUID_LIST, true, parms, out dt);
                }

                DropTempTable(tempTable);
            }
            return errorCode;
        }

        /// <summary>
        /// Parse the DataRow to ParmDictionary.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private ParmDictionary ParseAgentInfo(DataRow row)
        {
            // Maps a GetAgentInfo row; the agentId key written here is the one GetAgentInfo
            // lowercases for its dictionary key.
            ParmDictionary filteredInfo = new ParmDictionary();

            SetRowValueToParmDictionary(ref filteredInfo, "agentId", row[COL_ENTITY_ID]);
            SetRowValueToParmDictionary(ref filteredInfo, "serverGuid", row[COL_SERVER_ID]);
            SetRowValueToParmDictionary(ref filteredInfo, "ip", row[COL_IP_ADDRESS_LIST]);
            SetRowValueToParmDictionary(ref filteredInfo, "machineName", row[COL_MACHINE_NAME]);
            SetRowValueToParmDictionary(ref filteredInfo, "machineGuid", row[COL_MACHINE_GUID]);
            SetRowValueToParmDictionary(ref filteredInfo, "machineOS", row[COL_OS_TYPE_UI_STRING]);
            SetRowValueToParmDictionary(ref filteredInfo, "machineType", row[COL_PLATFORM_TYPE_UI_STRING]);
            SetRowValueToParmDictionary(ref filteredInfo, "userName", row[COL_USER_NAME]);
            SetRowValueToParmDictionary(ref filteredInfo, "userGuid", row[COL_USER_GUID]);

            // IsolateStatus is unboxed with (int), so it must be a non-null int; DBNull or another
            // type throws InvalidCastException, unlike the string fields, which turn DBNull into
            // null.
            filteredInfo.SetInt("isolateStatus", (int)row[COL_ISOLATE_STATUS]);

            return filteredInfo;
        }


        private ParmDictionary ParseFilteredAgentInfo(DataRow row)
        {
            // Logs each row's column names and values at debug level before mapping; string.Join
            // renders DBNull as an empty string.
            m_log.Debug(string.Format(">> [row columns]={0}", string.Join(",", row.Table.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray())));
            m_log.Debug(string.Format(">> [row values]={0}", string.Join(",", row.ItemArray)));

            ParmDictionary filteredInfo = new ParmDictionary();

            // Same fields as ParseAgentInfo except that the agent key is agentGuid and
            // isolateStatus is not read.
            SetRowValueToParmDictionary(ref filteredInfo, "agentGuid", row[COL_ENTITY_ID]);
            SetRowValueToParmDictionary(ref filteredInfo, "serverGuid", row[COL_SERVER_ID]);
            SetRowValueToParmDictionary(ref filteredInfo, "ip", row[COL_IP_ADDRESS_LIST]);
            SetRowValueToParmDictionary(ref filteredInfo, "machineName", row[COL_MACHINE_NAME]);
            SetRowValueToParmDictionary(ref filteredInfo, "machineGuid", row[COL_MACHINE_GUID]);
            SetRowValueToParmDictionary(ref filteredInfo, "machineOS", row[COL_OS_TYPE_UI_STRING]);
            SetRowValueToParmDictionary(ref filteredInfo, "machineType", row[COL_PLATFORM_TYPE_UI_STRING]);
            SetRowValueToParmDictionary(ref filteredInfo, "userName", row[COL_USER_NAME]);
            SetRowValueToParmDictionary(ref filteredInfo, "userGuid", row[COL_USER_GUID]);

            return filteredInfo;
        }

        private ParmDictionary ParseAdAgentInfo(DataRow row)
        {
            // Reads PlatformType and OSName instead of the UI-string columns, and fills serverGuid
            // from ServerGuid instead of ServerID.
            ParmDictionary filteredInfo = new ParmDictionary();

            SetRowValueToParmDictionary(ref filteredInfo, "agentGuid", row[COL_ENTITY_ID]);
            SetRowValueToParmDictionary(ref filteredInfo, "machineName", row[COL_MACHINE_NAME]);
            SetRowValueToParmDictionary(ref filteredInfo, "ip", row[COL_IP_ADDRESS_LIST]);
            SetRowValueToParmDictionary(ref filteredInfo, "machineType", row[COL_PLATFORM_TYPE]);
            SetRowValueToParmDictionary(ref filteredInfo, "userName", row[COL_USER_NAME]);
            SetRowValueToParmDictionary(ref filteredInfo, "machineOS", row[COL_OS_NAME]);

            SetRowValueToParmDictionary(ref filteredInfo, "serverGuid", row[COL_SERVER_GUID]);

            // IsOnline 1 gives true, while 0 or 2 give false; DBNull throws at the (int) unboxing.
            filteredInfo.SetBool("isOnline", ((int)row[COL_IS_ONLINE]) == 1 ? true : false);
            filteredInfo.SetBool("isImportant", ((int)row[COL_IMPORTANT]) == 1 ? true : false);
            return filteredInfo;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void SetRowValueToParmDictionary(ref ParmDictionary dic, string key, object value)
        {
             // DBNull becomes null; any other value is cast to string, so a column of another
             // type, such as a Guid or int, throws InvalidCastException.
             dic.SetString(key, Convert.IsDBNull(value) ? null : (string)value);
        }
        #endregion
    }
}
