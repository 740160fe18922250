/*
 * Reads and writes scan-summary records in SQL Server through stored procedures, returning a
 * CMEFErrorCode and handing results back as ParmDictionary lists, strings or counts. Each public
 * method logs its entry and calls a private helper. The helper builds a Queue of { name,
 * SqlDbType, value } triples and calls the base class's ExecuteReader or ExecuteNonQuery, and the
 * public method then maps each DataRow through one of the Parse methods. Batch methods stage the
 * caller's DataTable in a temp table in a fixed order: CreateTempTable, BulkInsert, a procedure
 * given only the table's name, and DropTempTable. The delete and purge calls throw BaseApiError on
 * any exception instead of returning a code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Log;
using log4net;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.BaseUtil.SqlDao
{
    /// <summary>
    /// All database work is done by MSSqlDao methods (ExecuteReader, ExecuteNonQuery,
    /// CreateTempTable, BulkInsert, DropTempTable), while this class supplies names, parameters and
    /// row mapping. The logger is its only instance field, so calls share no mutable state.
    /// </summary>
    public class ScanSummaryDao : MSSqlDao
    {
        /// <summary>
        /// Every public method writes a Debug line starting with "&gt;&gt;" and its key arguments
        /// before touching the database.
        /// </summary>
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private const int DIFF_DAYS = -60;
        public const string ALL_SERVER_FAILED_SCAN_SUMMARY_GUID = "99999999-0000-0000-0000-000000000001";

        /// <summary>
        /// The three CreateBulk methods pass these table names straight to BulkInsert, so their
        /// rows go in without a temp table or a procedure.
        /// </summary>
        private const string TABLE_AGENT_GUID_SCAN_SUMMARY = "OSCE_iES.tb_AgentGuidScanSummary";
        private const string TABLE_SERVER_GUID_SCAN_SUMMARY = "OSCE_iES.tb_ServerGuidScanSummary";
        private const string TABLE_SCAN_SUMMARY = "OSCE_iES.tb_ScanSummary";

        /// <summary>
        /// Procedure names used by the private helpers, each called with its parameters packed in a
        /// Queue.
        /// </summary>
        private const string SP_SCANSUMMARY_GET_SCANSUMMARY_BY_USER_GUID = "OSCE_iES.sp_ScanSummary_GetScanSummaryByUserGuid";
        private const string SP_SCANSUMMARY_GET_RUNNING_SCANSUMMARY_BY_SCAN_SCHEDULE_ID = "OSCE_iES.sp_ScanSummary_GetRunningScanSummaryByScanScheduleId";
        private const string SP_SCANSUMMARY_CREATE_ROW = "OSCE_iES.sp_ScanSummary_CreateRow";
        private const string SP_SCANSUMMARYRESPONSE_CREATE_ROW = "OSCE_iES.sp_ScanSummaryResponse_CreateRow";
        private const string SP_SCANSUMMARY_DELETE_ROW_BY_ID = "OSCE_iES.sp_ScanSummary_DeleteRowById";
        private const string SP_SCANSUMMARYAGENT_DELETE_ROW_BY_GUID = "OSCE_iES.sp_ScanSummaryAgent_DeleteRowByGuid";
        private const string SP_SCANSUMMARY_DELETE_ROWS_BY_IDS = "OSCE_iES.sp_ScanSummary_DeleteRowsByIds";
        private const string SP_SCANSUMMARY_PURGE_DATA = "OSCE_iES.sp_ScanSummary_PurgeData";
        private const string SP_SCANSUMMARY_GET_SCANSUMMARY_WITH_SERVER_GUID_BY_USER_GUID = "OSCE_iES.sp_ScanSummary_GetScanSummaryWithServerGuidByUserGuid";
        private const string SP_SCANSUMMARY_GET_SCANSUMMARY_LIST = "OSCE_iES.sp_ScanSummary_GetScanSummaryList";
        private const string SP_SCANSUMMARY_GET_SCANSUMMAY_COUNT_BY_USER_GUID = "OSCE_iES.sp_ScanSummary_GetScanSummaryCntByUserGuid";
        private const string SP_SCANSUMMARY_GET_CREATOR_INFO_BY_SCAN_SUMMARY_GUID = "OSCE_iES.sp_ScanSummary_GetCreatorInfo";
        private const string SP_SCANSUMMARY_GET_SCANSUMMARY_IN_IDS = "OSCE_iES.sp_ScanSummary_GetScanSummaryInIds";
        private const string SP_SCANSUMMARY_GET_SCANSUMMARY_IN_GUIDS = "OSCE_iES.sp_ScanSummary_GetScanSummaryInGuids";
        private const string SP_SCANSUMMARY_GET_SERVER_LIST_BY_SCAN_SUMMARY_GUID = "OSCE_iES.sp_ScanSummary_GetServerListByScanSummaryGuid";
        private const string SP_SCANSUMMARY_GET_UNREGISTERED_SERVER_LIST = "OSCE_iES.sp_ScanSummary_GetUnregisteredServerList";
        private const string SP_SCANSUMMARY_GET_SCAN_SUMMARY_ID_LIST = "OSCE_iES.sp_ScanSummary_GetScanSummaryIdList";
        private const string SP_SCANSUMMARY_GET_SCAN_SUMMARY_GUID_LIST = "OSCE_iES.sp_ScanSummary_GetScanSummaryGuidList";
        private const string SP_SCANSUMMARY_GET_SERVER_LIST_BY_SCAN_SUMMARY_GUID_LIST = "OSCE_iES.sp_ScanSummary_GetServerListByScanSummaryGuidList";
        private const string SP_SCANSUMMARY_GET_SCANSUMMARY_BY_UNCOMPLETE_STATUS = "OSCE_iES.sp_ScanSummary_GetScanSummaryByUncompleteStatus";
        private const string SP_SCANSUMMARY_GET_SCANSUMMARY_ID_BY_UNCOMPLETE_STATUS = "OSCE_iES.sp_ScanSummary_GetScanSummaryIdByUncompleteStatus";
        private const string SP_SCANSUMMARY_GET_STATUS_COUNT_BY_SCAN_SUMAMRY_ID_LIST = "OSCE_iES.sp_ScanSummary_GetStatusCountByScanSummaryIdList";
        private const string SP_SCANSUMMARY_GET_AGENT_COUNT_BY_SCAN_SUMMARY_ID = "OSCE_iES.sp_ScanSummary_GetAgentCountByScanSummaryId";
        private const string SP_SCANSUMMARY_UPDATE_SCAN_SUMMARY_STATUS_BY_ID = "OSCE_iES.sp_ScanSummary_UpdateScanSummaryStatusById";
        private const string SP_SCANSUMMARY_UPDATE_SCAN_SUMMARY_STATUS_BY_SCAN_SUMMARY_GUID = "OSCE_iES.sp_ScanSummary_UpdateScanSummaryStatusByScanSummaryGuid";
        private const string SP_SCANSUMMARY_UPDATE_SCAN_SUMMARY_STATUS_FROM_SERVER_GUID_SCAN_SUMMARY = "OSCE_iES.sp_ScanSummary_UpdateScanSummaryStatusFromServerGuidScanSummary";
        private const string SP_SCANSUMMARY_UPDATE_SERVER_GUID_SCAN_SUMMARY_STATUS_BY_DATA_TABLE = "OSCE_iES.sp_ScanSummary_UpdateServerGuidScanSummaryStatusByDataTable";
        private const string SP_SCANSUMMARY_PRE_UPDATE_SERVER_GUID_SCAN_SUMMARY_STATUS = "OSCE_iES.sp_ScanSummary_PreUpdateServerGuidScanSummaryStatus";
        private const string SP_SCANSUMMARY_GET_MATCHED_COUNT_BY_KEY_PAIR_SCAN_SUMMARY_GUID_LIST_AND_AGENT_GUID_LIST = "OSCE_iES.sp_ScanSummary_GetMatchedCountByKeyPairScanSummaryGuidListAndAgentGuidList";
        private const string SP_SCANSUMMARY_SEARCH_SCAN_SUMMARY_GUID_LIST_IN_ANOTHER_SCAN_SUMMARY_GUID_LIST_BY_SERVER_GUID = "OSCE_iES.sp_ScanSummary_SearchScanSummaryGuidListInAnotherScanSummaryGuidListByServerGuid";




        #region Column Name
        /// <summary>
        /// These names serve three roles: temp-table column layouts, result-row lookups and keys of
        /// the returned ParmDictionary. Because they are public, callers can read the returned
        /// dictionaries through them.
        /// </summary>
        public const string COL_SCAN_SUMMARY_ID = "ScanSummaryId";
        public const string COL_SCAN_SUMMARY_GUID = "ScanSummaryGuid";
        public const string COL_FILE_NAME = "FileName";
        public const string COL_FILE_CONTENT = "Content";
        public const string COL_FILE_TYPE = "FileType";
        public const string COL_SCAN_SCHEDULE_ID = "ScanScheduleId";
        public const string COL_NAME = "Name";
        public const string COL_STATUS = "Status";  // Scan Status
        public const string COL_SCAN_TYPE = "ScanType";
        public const string COL_TASK_TYPE = "TaskType";
        public const string COL_ENDPOINT_TYPE = "EndpointType";
        public const string COL_SUBMIT_TIME = "SubmitTime";
        public const string COL_FINISH_TIME = "FinishTime";
        public const string COL_CM_ACCOUNT_GUID = "CMAccountGuid";
        public const string COL_CM_ACCOUNT_NAME = "CMAccountName";
        public const string COL_SERVER_GUID = "ServerGuid";
        public const string COL_SERVER_GUID_LIST = "ServerGuidList";
        public const string COL_AGENT_COUNT = "AgentCount";
        public const string COL_CRITERIA_NAME = "CriteriaName";
        public const string COL_CRITERIA_CONTENT = "CriteriaContent";
        public const string COL_CRITERIA_ID = "CriteriaId";

        /// <summary>
        /// Per-status counters. ParseScanSummaryWithServerTuid reads them into progressInfo, and
        /// UpdateServerTuidScanSummaryStatusByDataTable uses them as temp-table columns.
        /// </summary>
        public const string COL_SAFE_COUNT = "SafeCount";
        public const string COL_RISK_COUNT = "RiskCount";
        public const string COL_PENDING_COUNT = "PendingCount";
        public const string COL_TIMEOUT_COUNT = "TimeoutCount";
        public const string COL_NONE_COUNT = "NoneCount";
        public const string COL_PROCESSING_COUNT = "ProcessingCount";
        public const string COL_ERROR_COUNT = "ErrorCount";
        public const string COL_ABORT_COUNT = "AbortCount";
        public const string COL_CONNECTION_FAIL_COUNT = "ConnectionFailCount";

        /// <summary>
        /// Read with ToString, so a database null becomes an empty string and does not throw.
        /// </summary>
        public const string COL_ERROR_SERVERS = "ErrorServers";
        #endregion

        /// <summary>
        /// Returns the caller's scan summaries for the given scan and task types, with paging by
        /// topN and bit flags for ordering, recent-only, purged rows and user checking. Rows are
        /// mapped with ParseScanSummary.
        /// </summary>
        public CMEFErrorCode GetScanSummaryListByUserGuid(string userGuid, List<ScanType> scanTypeList, List<int> taskTypeList, int topN, bool onlyRecentData, bool isDesc, bool showPurgedData, bool shouldCheckUser, out List<ParmDictionary> scanSummarys)
        {
            // scanTypeList is turned into a comma list of enum values twice, once for the log and
            // once for the query. A list holding types with values 1 and 3 becomes "1,3", and a
            // null list throws ArgumentNullException before any database call.
            m_log.Debug($">> [userGuid]={userGuid};[scanType]={string.Join(",", scanTypeList.Select(x => (int)x))}");
            scanSummarys = new List<ParmDictionary>();
            // taskTypeList is joined as plain ints, so [2,4] becomes "2,4" and an empty list sends
            // an empty string.
            var err = _GetScanSummaryByUserGuid(userGuid, string.Join(",", scanTypeList.Select(x => (int)x)), string.Join(",", taskTypeList), topN, onlyRecentData, isDesc, showPurgedData, shouldCheckUser, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                // Only entered on success. The table is disposed once its rows have been copied
                // into dictionaries.
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");

                    // Zero rows turns a successful call into NOT_FOUND_DATA_ERROR with an empty
                    // list. Most other list methods here return Success with an empty list
                    // instead.
                    if (dt.Rows.Count > 0)
                    {

                        foreach (DataRow row in dt.Rows)
                        {
                            scanSummarys.Add(ParseScanSummary(row));
                        }

                    }
                    else err = CMEFErrorCode.NOT_FOUND_DATA_ERROR;
                }
            }

            return err;
        }

        /// <summary>
        /// Same procedure and row mapping as GetScanSummaryListByUserGuid, but the filters come
        /// from queryKVP, and zero rows likewise becomes NOT_FOUND_DATA_ERROR.
        /// </summary>
        public CMEFErrorCode GetScanSummaryListByUserGuidByQueryKVP(string userGuid, int topN, ParmDictionary queryKVP, out List<ParmDictionary> scanSummarys)
        {
            m_log.Debug($">> [userGuid]={userGuid};");
            scanSummarys = new List<ParmDictionary>();
            var err = _GetScanSummaryByUserGuidByQueryKVP(userGuid, topN, queryKVP, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");

                    if (dt.Rows.Count > 0)
                    {

                        foreach (DataRow row in dt.Rows)
                        {
                            scanSummarys.Add(ParseScanSummary(row));
                        }

                    }
                    else err = CMEFErrorCode.NOT_FOUND_DATA_ERROR;
                }
            }

            return err;
        }

        /// <summary>
        /// Lists running summaries for one schedule. An empty result stays Success. Rows go through
        /// ParseScanSummaryWithCriteria, which adds the server list and criteria entity when the
        /// result has those columns.
        /// </summary>
        public CMEFErrorCode GetRunningScanSummaryListByScanScheduleId(string cmAccountGuid, long scanScheduleId, out List<ParmDictionary> scanSummaryDicList)
        {
            m_log.Debug($">> [CMAccountGuid]={cmAccountGuid};");

            scanSummaryDicList = new List<ParmDictionary>();
            // The helper parses cmAccountGuid with new Guid, so a malformed value throws
            // FormatException before the query runs.
            var err = _GetRunningScanSummaryListByScanScheduleId(cmAccountGuid, scanScheduleId, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");

                    foreach (DataRow row in dt.Rows)
                    {
                        scanSummaryDicList.Add(ParseScanSummaryWithCriteria(row));
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Returns summaries with per-server detail, optional offset/fetch paging and ordering.
        /// Each row is mapped with ParseScanSummaryWithServerTuid, which needs AgentCount, the nine
        /// count columns and ErrorServers in the result.
        /// </summary>
        public CMEFErrorCode GetScanSummaryListWithServerTuidByUserGuid(string userGuid, List<ScanType> scanTypeList, bool isDesc, bool isOffsetFetch, int offset, int limit, out List<ParmDictionary> scanSummarys)
        {
            m_log.Debug($">> [userGuid]={userGuid};[scanType]={string.Join(",", scanTypeList.Select(x => (int)x))}");
            scanSummarys = new List<ParmDictionary>();
            // userGuid is parsed into a Guid in the helper, so a malformed value throws instead of
            // returning an error code.
            var err = _GetScanSummaryWithServerTuidByUserGuid(userGuid, string.Join(",", scanTypeList.Select(x => (int)x)), isDesc, isOffsetFetch, offset, limit, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        scanSummarys.Add(ParseScanSummaryWithServerTuid(row));
                    }

                }
            }

            return err;
        }

        /// <summary>
        /// Runs the same query and mapping as the overload above. Only the order of the parameters
        /// differs, with offset and limit placed before scanTypeList.
        /// </summary>
        public CMEFErrorCode GetScanSummaryListWithServerTuidByUserGuid(string userGuid, int offset, int limit, List<ScanType> scanTypeList, bool isDesc, bool isOffsetFetch, out List<ParmDictionary> scanSummarys)
        {
            m_log.Debug($">> [userGuid]={userGuid};[scanType]={string.Join(",", scanTypeList.Select(x => (int)x))}");
            scanSummarys = new List<ParmDictionary>();

            var err = _GetScanSummaryWithServerTuidByUserGuid(userGuid, string.Join(",", scanTypeList.Select(x => (int)x)), isDesc, isOffsetFetch, offset, limit, out DataTable dt);
            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        scanSummarys.Add(ParseScanSummaryWithServerTuid(row));
                    }

                }
            }

            return err;
        }

        /// <summary>
        /// The filters come from queryKVP. The helper always switches offset/fetch paging on, so
        /// offset and limit are always applied.
        /// </summary>
        public CMEFErrorCode GetScanSummaryListWithServerTuidByQueryKVP(string userGuid, int offset, int limit, ParmDictionary queryKVP, out List<ParmDictionary> scanSummarys)
        {
            m_log.Debug($">> [userGuid]={userGuid};[offset]={offset};[limit]={limit};");
            scanSummarys = new List<ParmDictionary>();
            var err = _GetScanSummaryWithServerTuidByQueryKVP(userGuid, offset, limit, queryKVP, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        scanSummarys.Add(ParseScanSummaryWithServerTuid(row));
                    }

                }
            }

            return err;
        }

        /// <summary>
        /// Lists summaries across users by the optional filters in queryKVP. Rows are mapped with
        /// ParseScanSummary, so they carry no agent count or progress info. An empty result stays
        /// Success.
        /// </summary>
        public CMEFErrorCode GetScanSummaryListByQueryKVP(int offset, int limit, ParmDictionary queryKVP, out List<ParmDictionary> scanSummaryList)
        {
            m_log.Debug($">> [offset]={offset};[limit]={limit};");
            scanSummaryList = new List<ParmDictionary>();
            var err = _GetScanSummaryListByQueryKVP(offset, limit, queryKVP, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        scanSummaryList.Add(ParseScanSummary(row));
                    }

                }
            }
            return err;
        }

        /// <summary>
        /// Reads the first cell of the first row as the count. The cast unboxes, so the procedure
        /// must return a SQL int; a bigint would raise InvalidCastException. With no rows, count
        /// stays 0 and the code stays Success.
        /// </summary>
        public CMEFErrorCode GetScanSummaryCountByUserGuid(string userGuid, List<ScanType> scanTypeList, out int count)
        {
            m_log.Debug($">> [userGuid]={userGuid};[scanType]={string.Join(",", scanTypeList.Select(x => (int)x))}");
            count = 0;
            var err = _GetScanSummaryCountByUserGuid(userGuid, string.Join(",", scanTypeList.Select(x => (int)x)), out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        count = (int)dt.Rows[0][0];
                    }

                }
            }

            return err;
        }

        /// <summary>
        /// Sends its parameters to the same count procedure as GetScanSummaryCountByUserGuid,
        /// adding the optional schedule and filter parameters from queryKVP. The count is read the
        /// same way.
        /// </summary>
        public CMEFErrorCode GetScanSummaryCountByQueryKVP(string userGuid, ParmDictionary queryKVP, out int count)
        {
            m_log.Debug($">> [userGuid={userGuid}]");
            count = 0;
            var err = _GetScanSummaryCountByQueryKVP(userGuid, queryKVP, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        count = (int)dt.Rows[0][0];
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Each id string goes through Convert.ToInt64, so only numeric ids reach the list.
        /// ["12","7"] becomes "12,7", while "12a" throws FormatException before the database is
        /// called.
        /// </summary>
        public CMEFErrorCode GetScanSummaryInIdList(List<string> scanSummaryIdList, string userGuid, out List<ParmDictionary> scanSummaryList)
        {
            m_log.Debug($">> [userGuid]={userGuid};[scanSummaryIdList]={string.Join(",", scanSummaryIdList.Select(x => Convert.ToInt64(x)))}");
            scanSummaryList = new List<ParmDictionary>();

            // userGuid is sent as @CMAccountGuid, so the procedure receives the owner together
            // with the id list.
            var err = _GetScanSummaryInIds(string.Join(",", scanSummaryIdList.Select(x => Convert.ToInt64(x))), userGuid, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");

                    if (dt.Rows.Count > 0)
                    {

                        foreach (DataRow row in dt.Rows)
                        {
                            scanSummaryList.Add(ParseScanSummary(row));
                        }
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Each guid is wrapped in single quotes, so ["a1","b2"] becomes "'a1','b2'". The values
        /// are not parsed as GUIDs here and are passed on as given.
        /// </summary>
        public CMEFErrorCode GetScanSummaryInGuidList(List<string> scanSummaryGuidList, string userGuid, out List<ParmDictionary> scanSummaryList)
        {
            m_log.Debug($">> [userGuid]={userGuid};[scanSummaryGuidList]={string.Join(",", scanSummaryGuidList.Select(x => "'" + x + "'"))}");
            scanSummaryList = new List<ParmDictionary>();

            var err = _GetScanSummaryInGuids(string.Join(",", scanSummaryGuidList.Select(x => "'" + x + "'")), userGuid, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");

                    if (dt.Rows.Count > 0)
                    {

                        foreach (DataRow row in dt.Rows)
                        {
                            scanSummaryList.Add(ParseScanSummary(row));
                        }
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Changes the status of the listed summaries for this user and parses the rows the
        /// procedure returns with ParseScanSummary. Zero returned rows leaves the code unchanged
        /// and the list empty.
        /// </summary>
        public CMEFErrorCode UpdateScanSummaryScanStatusById(TMCM_UserInfo userInfo, List<Int64> scanSummaryIdList, int scanStatus, out List<ParmDictionary> scanSummaryInfoList)
        {
            m_log.Debug($">> [userGuid]={userInfo.userGuid};[scanSummaryIdList]={string.Join(",", scanSummaryIdList.Select(x => Convert.ToInt64(x)))},[ScanStatus]={scanStatus}");
            scanSummaryInfoList = new List<ParmDictionary>();

            // Convert.ToInt64 leaves Int64 values as they are, so [5,9] is sent as "5,9".
            var err = _UpdateScanSummaryScanStatusById(userInfo, string.Join(",", scanSummaryIdList.Select(x => Convert.ToInt64(x))), scanStatus, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");

                    if (dt.Rows.Count > 0)
                    {

                        foreach (DataRow row in dt.Rows)
                        {
                            scanSummaryInfoList.Add(ParseScanSummary(row));
                        }
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// agentCount stays 0 on failure or an empty result. Otherwise it is the first cell,
        /// unboxed as a SQL int.
        /// </summary>
        public CMEFErrorCode GetAgentCountByScanSummaryId(long scanSummaryId, out int agentCount)
        {
            m_log.Debug($">> [scanSummaryId]={ scanSummaryId};");
            agentCount = 0;

            var err = _GetAgentCountByScanSummaryId(scanSummaryId, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");

                    if (dt.Rows.Count > 0)
                    {
                        agentCount = (int)dt.Rows[0][0];
                    }
                }
            }

            return err;
        }

        public CMEFErrorCode GetServerListByScanSummaryGuid(string scanSummaryGuid, string agentGuid, out List<string> serverList)
        {
            m_log.Debug($">> [scanSummaryGuid]={scanSummaryGuid};");

            serverList = new List<string>();
            var err = _GetServerListByScanSummaryGuid(scanSummaryGuid, agentGuid, out DataTable dt);
            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        // The string cast throws InvalidCastException if a ServerGuid cell is a
                        // database null, so the procedure must return non-null values.
                        serverList.Add((string)row[COL_SERVER_GUID]);
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Takes no arguments and collects the ServerGuid column of every returned row.
        /// </summary>
        public CMEFErrorCode GetUnregisteredServerTuidList(out List<string> serverList)
        {
            m_log.Debug(">>");

            serverList = new List<string>();

            var err = _GetUnregisteredServerTuidList(out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        serverList.Add((string)row[COL_SERVER_GUID]);
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// The helper stages serverGuidTable in a temp table and runs the query. The IDs must come
        /// back as bigint for the long unboxing.
        /// </summary>
        public CMEFErrorCode GetScanSummaryIdListByServerTuidList(DataTable serverGuidTable, out List<long> scanSummaryIdList)
        {
            m_log.Debug($">> ");

            scanSummaryIdList = new List<long>();
            var err = _GetScanSummaryIdListByServerTuidList(serverGuidTable, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        scanSummaryIdList.Add((long)row[COL_SCAN_SUMMARY_ID]);
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// ToString works on whatever type the ScanSummaryGuid column holds; a uniqueidentifier
        /// becomes its hyphenated text, and a database null becomes an empty string.
        /// </summary>
        public CMEFErrorCode GetScanSummaryGuidListByScanSummaryIdList(DataTable scanSummaryIdTable, out List<string> scanSummaryGuidList)
        {
            m_log.Debug(">>");

            scanSummaryGuidList = new List<string>();
            var err = _GetScanSummaryGuidListByScanSummaryIdList(scanSummaryIdTable, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        scanSummaryGuidList.Add(row[COL_SCAN_SUMMARY_GUID].ToString());
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Mirror of GetScanSummaryGuidListByScanSummaryIdList. It stages GUIDs and reads back
        /// bigint IDs.
        /// </summary>
        public CMEFErrorCode GetScanSummaryIdListByGuidList(DataTable scanSummaryGuidTable, out List<long> scanSummaryIdList)
        {
            m_log.Debug(">>");

            scanSummaryIdList = new List<long>();
            var err = _GetScanSummaryIdListByGuidList(scanSummaryGuidTable, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        scanSummaryIdList.Add((long)row[COL_SCAN_SUMMARY_ID]);
                    }

                }
            }

            return err;
        }

        /// <summary>
        /// Returns only the procedure's code, with no rows. scanSummaryGuid must parse as a GUID,
        /// or new Guid throws before the call.
        /// </summary>
        public CMEFErrorCode UpdateScanSummaryStatusByScanSummaryGuid(TMCM_UserInfo userInfo, string scanSummaryGuid, int scanStatus)
        {
            m_log.Debug($">> [ScanSummaryGuid]={scanSummaryGuid},[ScanStatus]={scanStatus}");

            return _UpdateScanSummaryStatusByScanSummaryGuid(userInfo, scanSummaryGuid, scanStatus);
        }

        /// <summary>
        /// Stages the caller's GUIDs under the fixed name #ServerListByGuidList, in one CHAR(36)
        /// column. It then runs the procedure with that name and collects ServerGuid from each
        /// result row. tb is passed by ref but never reassigned.
        /// </summary>
        public CMEFErrorCode GetServerListByScanSummaryGuidList(ref DataTable tb, out List<string> serverList)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            List<string[]> columnList = new List<string[]>();
            string tempTableName = "#ServerListByGuidList";
            serverList = new List<string>();
            columnList.Add(new string[] { COL_SCAN_SUMMARY_GUID, "CHAR(36)" });

            // err2 and err both take the create result. A failed create is what the method
            // returns, and nothing after it runs, not even the drop.
            var err2 = err = CreateTempTable(tempTableName, columnList);

            if (CMEFErrorResult.IsSucceed(err2))
            {
                var err3 = err = BulkInsert(tempTableName, tb);

                if (CMEFErrorResult.IsSucceed(err3))
                {
                    // The procedure receives only the temp table's name as text, not its rows.
                    err = _GetServerListByScanSummaryGuidList(tempTableName, out DataTable dt);

                    if (CMEFErrorResult.IsSucceed(err))
                    {
                        using (dt)
                        {
                            m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");

                            foreach (DataRow row in dt.Rows)
                            {
                                serverList.Add((string)row[COL_SERVER_GUID]);
                            }
                        }
                    }
                }
                // The drop runs whenever the create succeeded, even if the insert or query failed,
                // so the fixed name is free for the next call on the connection. If the insert
                // fails, err holds its error code and the server list stays empty.
                DropTempTable(tempTableName);
            }

            return err;
        }

        /// <summary>
        /// Uses the ExecuteReader overload that takes no parameters. The IDs must come back as
        /// bigint.
        /// </summary>
        public CMEFErrorCode GetScanSummaryIdByUncompleteStatus(out List<Int64> scanSummaryIdList)
        {
            m_log.Debug(">>");
            scanSummaryIdList = new List<Int64>();

            var err = _GetScanSummaryIdByUncompleteStatus(out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        scanSummaryIdList.Add((long)row[COL_SCAN_SUMMARY_ID]);
                    }

                }
            }

            return err;
        }

        /// <summary>
        /// Stages ScanSummaryId values as bigint in a temp table whose name comes back from
        /// CreateTempTable rather than a literal. It then asks the procedure for the count in
        /// scanStatus.
        /// </summary>
        public CMEFErrorCode GetStatusCountByScanSummaryId(ref DataTable tb, int scanStatus, out int countScanStatus)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            // A value of -1 means no count was read, because of a create or insert failure, a
            // query error or an empty result. A create or insert failure returns its error code.
            countScanStatus = -1;

            List<string[]> columnList = new List<string[]>();
            // VAR_BIGINT and VAR_INT are column-type strings supplied by the base class.
            columnList.Add(new string[] { COL_SCAN_SUMMARY_ID, VAR_BIGINT });

            var err2 = err = CreateTempTable(out string tempTableName, columnList);
            if (CMEFErrorResult.IsSucceed(err2))
            {
                var err3 = err = BulkInsert(tempTableName, tb);

                if (CMEFErrorResult.IsSucceed(err3))
                {
                    err = _GetStatusCountByScanSummaryId(tempTableName, scanStatus, out DataTable dt);

                    if (CMEFErrorResult.IsSucceed(err))
                    {
                        using (dt)
                        {
                            m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");

                            if (dt.Rows.Count > 0)
                            {
                                // If the procedure returns one row holding 3, countScanStatus
                                // becomes 3. With no rows it stays -1 while err is still Success,
                                // so callers have to check both.
                                countScanStatus = (int)dt.Rows[0][0];
                            }
                        }
                    }

                }
                // Runs whenever creation succeeded, whatever the insert or query returned.
                DropTempTable(tempTableName);
            }

            return err;
        }

        public CMEFErrorCode GetScanSummaryListByUncompleteStatus(long startScanSummaryId, long endScanSummaryId, out List<ParmDictionary> serverGuidScanSummaryList)
        {
            m_log.Debug($">> [offset]={startScanSummaryId};[limit]={endScanSummaryId};");
            serverGuidScanSummaryList = new List<ParmDictionary>();
            var err = _GetScanSummaryListByUncompleteStatus(startScanSummaryId, endScanSummaryId, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        serverGuidScanSummaryList.Add(ParseScanSummaryGuidAndServerGuid(row));
                    }

                }
            }

            return err;

        }

        /// <summary>
        /// Stages the server GUIDs from tb under the fixed name #ServerListForPreUpdate and calls
        /// the procedure with that name and a timestamp. It returns only the code.
        /// </summary>
        public CMEFErrorCode PreUpdateServerTuidScanSummaryStatus(ref DataTable tb)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            List<string[]> columnList = new List<string[]>();
            string tempTableName = "#ServerListForPreUpdate";
            // Whole seconds since the Unix epoch in UTC, read once before the temp table is made,
            // so the procedure gets one time for the whole batch.
            long currentTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            columnList.Add(new string[] { COL_SERVER_GUID, "CHAR(36)" });

            var err2 = err = CreateTempTable(tempTableName, columnList);

            if (CMEFErrorResult.IsSucceed(err2))
            {
                var err3 = err = BulkInsert(tempTableName, tb);

                if (CMEFErrorResult.IsSucceed(err3))
                {
                    err = _PreUpdateServerTuidScanSummaryStatus(tempTableName, currentTime);
                }

                DropTempTable(tempTableName);
            }

            return err;
        }

        /// <summary>
        /// Builds a 14-column temp table: two CHAR(36) keys, Status, nine counts, then SubmitTime
        /// and FinishTime, the last twelve as VAR_INT. tb's columns have to fit this layout for
        /// BulkInsert, and the procedure then reads the staged rows by table name.
        /// </summary>
        public CMEFErrorCode UpdateServerTuidScanSummaryStatusByDataTable(ref DataTable tb)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            List<string[]> columnList = new List<string[]>();
            string tempTableName = "#ServerGuidScanSummary";
            columnList.Add(new string[] { COL_SCAN_SUMMARY_GUID, "CHAR(36)" });
            columnList.Add(new string[] { COL_SERVER_GUID, "CHAR(36)" });
            columnList.Add(new string[] { COL_STATUS, VAR_INT });
            columnList.Add(new string[] { COL_SAFE_COUNT, VAR_INT });
            columnList.Add(new string[] { COL_RISK_COUNT, VAR_INT });
            columnList.Add(new string[] { COL_PENDING_COUNT, VAR_INT });
            columnList.Add(new string[] { COL_TIMEOUT_COUNT, VAR_INT });
            columnList.Add(new string[] { COL_NONE_COUNT, VAR_INT });
            columnList.Add(new string[] { COL_PROCESSING_COUNT, VAR_INT });
            columnList.Add(new string[] { COL_ERROR_COUNT, VAR_INT });
            columnList.Add(new string[] { COL_ABORT_COUNT, VAR_INT });
            columnList.Add(new string[] { COL_CONNECTION_FAIL_COUNT, VAR_INT });
            columnList.Add(new string[] { COL_SUBMIT_TIME, VAR_INT });
            columnList.Add(new string[] { COL_FINISH_TIME, VAR_INT });

            var err2 = err = CreateTempTable(tempTableName, columnList);

            if (CMEFErrorResult.IsSucceed(err2))
            {
                var err3 = err = BulkInsert(tempTableName, tb);

                if (CMEFErrorResult.IsSucceed(err3))
                {
                    err = _UpdateServerTuidScanSummaryStatusByDataTable(tempTableName);
                }

                DropTempTable(tempTableName);
            }

            return err;
        }

        /// <summary>
        /// Stages ScanSummaryGuid values under the fixed name #ScanSummaryStatusByList and calls
        /// the procedure with that name. No rows come back, only the code.
        /// </summary>
        public CMEFErrorCode UpdateScanSummaryStatusFromServerTuidScanSummary(ref DataTable tb)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            List<string[]> columnList = new List<string[]>();
            string tempTableName = "#ScanSummaryStatusByList";

            columnList.Add(new string[] { COL_SCAN_SUMMARY_GUID, "CHAR(36)" });

            var err2 = err = CreateTempTable(tempTableName, columnList);
            if (CMEFErrorResult.IsSucceed(err2))
            {
                var err3 = err = BulkInsert(tempTableName, tb);

                if (CMEFErrorResult.IsSucceed(err3))
                {
                    err = _UpdateScanSummaryStatusFromServerTuidScanSummary(tempTableName);
                }

                DropTempTable(tempTableName);
            }

            return err;
        }

        /// <summary>
        /// Calls the private overload of the same name, and C# picks it because its out argument is
        /// a DataTable. Each returned row becomes a dictionary of creator GUID, creator name and
        /// summary ID.
        /// </summary>
        public CMEFErrorCode GetScanSummaryCreatorInfoAndScanSummaryIdByScanSummaryGuid(string scanSummaryGuid, out List<ParmDictionary> scanSummaryCreatorInfoList)
        {
            m_log.Debug($">> [scanSummaryGuid]={scanSummaryGuid};");
            CMEFErrorCode err = CMEFErrorCode.Success;
            scanSummaryCreatorInfoList = new List<ParmDictionary>();

            err = GetScanSummaryCreatorInfoAndScanSummaryIdByScanSummaryGuid(scanSummaryGuid, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        scanSummaryCreatorInfoList.Add(ParseScanSummaryCreatorInfo(row));
                    }
                }
            }

            return err;
        }

        public CMEFErrorCode CreateScanSummary(TMCM_UserInfo userInfo, string scanSummaryGuid, string name, int scanType, int taskType, int endpointType, int timeout, long criteriaId, long scanScheduleId, int status, string errorServers, out ParmDictionary scanSummaryInfo)
        {
            m_log.Debug($">> [CMAccountGuid]={userInfo.userGuid},[Name]={name}");

            CMEFErrorCode err = CMEFErrorCode.MSSQL_TIMEOUT_ERROR;

            scanSummaryInfo = new ParmDictionary();

            err = _CreateScanSummary(userInfo, scanSummaryGuid, name, scanType, taskType, endpointType, timeout, criteriaId, scanScheduleId, status, errorServers, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(err))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");

                    if (dt.Rows.Count > 0)
                    {
                        scanSummaryInfo = ParseScanSummary(dt.Rows[0]);
                    }
                    else err = CMEFErrorCode.NOT_FOUND_DATA_ERROR;
                }
            }

            return err;
        }

        /// <summary>
        /// Returns only the procedure's code; the table it returns is not read.
        /// </summary>
        public CMEFErrorCode CreateScanSummaryResponse(long scanSummaryId, string apiPayload, string apiResponse)
        {
            m_log.Debug($">> [ScanSummaryId]={scanSummaryId}");

            return _CreateScanSummaryResponse(scanSummaryId, apiPayload, apiResponse, out DataTable dt);

        }

        /// <summary>
        /// dt's rows go directly into the agent table. The ref parameter is never reassigned.
        /// </summary>
        public CMEFErrorCode CreateBulkAgentGuidScanSummary(ref DataTable dt)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            err = BulkInsert(TABLE_AGENT_GUID_SCAN_SUMMARY, dt);
            return err;
        }


        /// <summary>
        /// Same pattern as CreateBulkAgentGuidScanSummary, targeting the per-server table.
        /// </summary>
        public CMEFErrorCode CreateBulkServerTuidScanSummary(ref DataTable dt)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            err = BulkInsert(TABLE_SERVER_GUID_SCAN_SUMMARY, dt);
            return err;
        }

        /// <summary>
        /// Same pattern, targeting the main scan-summary table.
        /// </summary>
        public CMEFErrorCode CreateBulkScanSummary(ref DataTable dt)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            err = BulkInsert(TABLE_SCAN_SUMMARY, dt);
            return err;
        }

        /// <summary>
        /// Sends the caller's GUID with the ID, so the procedure receives the owner along with the
        /// row to remove.
        /// </summary>
        public CMEFErrorCode DeleteScanSummaryById(TMCM_UserInfo userInfo, long scanSummaryId)
        {
            m_log.Debug($">> [CMAccountGuid]={userInfo.userGuid},[ScanSummaryId]={scanSummaryId}");

            return _DeleteScanSummaryById(userInfo, scanSummaryId);
        }

        /// <summary>
        /// Failure here is thrown, not returned. Any exception becomes a BaseApiError carrying
        /// MSSQL_TIMEOUT_ERROR, with the original exception inside. That includes an empty result
        /// table at Rows[0] and a count that is not a SQL int.
        /// </summary>
        public CMEFErrorCode DeleteScanSummaryByDeleteKVPByIdList(List<Int64> scanSummaryIdList, ParmDictionary deleteKVP, out int deletedRowsCnt)
        {
            m_log.Debug($">> [scanSummaryIdList.Count]={scanSummaryIdList.Count}");
            CMEFErrorCode err = CMEFErrorCode.MSSQL_TIMEOUT_ERROR;

            try
            {
                err = _DeleteScanSummaryByDeleteKVPByIdList(scanSummaryIdList, deleteKVP, out DataTable dt);

                using (dt)
                {
                    // The first cell of the procedure's result is taken as the number of deleted
                    // rows.
                    deletedRowsCnt = (int)dt.Rows[0][0];
                }
            }
            catch (Exception ex)
            {
                throw new BaseApiError(CMEFErrorCode.MSSQL_TIMEOUT_ERROR, "Failed to delete scan summary", ex);
            }

            // Reached only when no exception occurred, so deletedRowsCnt is always assigned by
            // this point.
            m_log.Debug($"<< [deletedRowsCnt]={deletedRowsCnt}");

            return err;
        }

        public CMEFErrorCode PurgeScanSummaryByPurgeKVP(string unregesteredServerTuid, ParmDictionary purgeKVP, out int deletedRowsCnt)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.MSSQL_TIMEOUT_ERROR;

            try
            {
                err = _PurgeScanSummaryByPurgeKVP(unregesteredServerTuid, purgeKVP, out DataTable dt);

                using (dt)
                {
                    deletedRowsCnt = (int)dt.Rows[0][0];
                }
            }
            catch (Exception ex)
            {
                throw new BaseApiError(CMEFErrorCode.MSSQL_TIMEOUT_ERROR, "Failed to purge scan summary", ex);
            }

            return err;
        }

        public CMEFErrorCode DeleteScanSummaryAgentByGuid(TMCM_UserInfo userInfo, List<Tuple<string, string>> tupleListOfScanGuidAndAgentGuid)
        {
            m_log.Debug($">> [CMAccountGuid]={userInfo.userGuid}");
            CMEFErrorCode err = CMEFErrorCode.Success;

            // Deletes run one procedure call per pair, with no shared transaction. Every pair is
            // tried; the returned code is the first failure, and an empty list returns Success.
            foreach (var tuple in tupleListOfScanGuidAndAgentGuid)
            {
                // Item1 is sent as the scan summary GUID and Item2 as the agent GUID, in that
                // order.
                CMEFErrorCode deleteErr = _DeleteScanSummaryAgentByGuid(userInfo, tuple.Item1, tuple.Item2);
                err = CMEFErrorResult.IsFailed(err) ? err : deleteErr;
            }

            return err;
        }

        /// <summary>
        /// Stages pairs of ScanSummaryGuid and AgentGuid, both CHAR(36), so tb needs those two
        /// columns. countMatched stays -1 unless the procedure returns a row.
        /// </summary>
        public CMEFErrorCode GetMatchedCountByKeyPairScanSummaryGuidListAndAgentGuidList(ref DataTable tb, out Int32 countMatched)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            countMatched = -1;

            List<string[]> columnList = new List<string[]>();
            columnList.Add(new string[] { COL_SCAN_SUMMARY_GUID, "CHAR(36)" });
            // The agent column name is a literal here, not one of the COL_ constants.
            columnList.Add(new string[] { "AgentGuid", "CHAR(36)" });

            var err2 = err = CreateTempTable(out string tempTableName, columnList);

            if (CMEFErrorResult.IsSucceed(err2))
            {
                var err3 = err = BulkInsert(tempTableName, tb);

                if (CMEFErrorResult.IsSucceed(err3))
                {
                    err = _GetMatchedCountByKeyPairScanSummaryGuidListAndAgentGuidList(tempTableName, out DataTable dt);

                    if (CMEFErrorResult.IsSucceed(err))
                    {
                        using (dt)
                        {
                            m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");

                            if (dt.Rows.Count > 0)
                            {
                                countMatched = (int)dt.Rows[0][0];
                                m_log.Debug($"[countMatched]={countMatched}");
                            }
                        }
                    }
                }
                // Dropped whenever creation succeeded, even after a failed insert or query.
                DropTempTable(tempTableName);
            }

            return err;
        }

        /// <summary>
        /// Stages a GUID list, then asks the procedure which of those summaries match serverGuid.
        /// Each match comes back as a string and is logged one by one.
        /// </summary>
        public CMEFErrorCode SearchScanSummaryGuidListInAnotherScanSummaryGuidListByServerGuid(ref DataTable tb, string serverGuid, out List<string> matchedScanSummaryGuidList)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;

            matchedScanSummaryGuidList = new List<string>();

            List<string[]> columnList = new List<string[]>();
            columnList.Add(new string[] { COL_SCAN_SUMMARY_GUID, "CHAR(36)" });

            var err2 = err = CreateTempTable(out string tempTableName, columnList);

            if (CMEFErrorResult.IsSucceed(err2))
            {
                var err3 = err = BulkInsert(tempTableName, tb);

                if (CMEFErrorResult.IsSucceed(err3))
                {
                    err = _SearchScanSummaryGuidListInAnotherScanSummaryGuidListByServerGuid(tempTableName, serverGuid, out DataTable dt);

                    if (CMEFErrorResult.IsSucceed(err))
                    {
                        using (dt)
                        {
                            m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");

                            foreach (DataRow row in dt.Rows)
                            {
                                // The cell is unboxed as Guid, so the procedure's ScanSummaryGuid
                                // column must be a uniqueidentifier. A character column would
                                // throw InvalidCastException.
                                string matchedScanSummaryGuid = ((Guid)row[COL_SCAN_SUMMARY_GUID]).ToString();
                                matchedScanSummaryGuidList.Add(matchedScanSummaryGuid);
                                m_log.Debug($"[matchedScanSummaryGuidList]={matchedScanSummaryGuid}");
                            }
                        }
                    }
                }
                DropTempTable(tempTableName);

            }
            // Logged on every path, including a failed create.
            m_log.Debug("<<");

            return err;
        }

        /// <summary>
        /// Each bool becomes bit 1 or 0. userGuid goes as Char without parsing, so its format
        /// reaches the procedure unchanged.
        /// </summary>
        private CMEFErrorCode _GetScanSummaryByUserGuid(string userGuid, string scanTypes, string taskTypes, int topN, bool onlyRecentData, bool isDesc, bool showPurgedData, bool shouldCheckUser, out DataTable dt)
        {
            m_log.Debug($">> [userGuid]={userGuid};[scanTypes]={scanTypes};[isDesc]={isDesc};[onlyRecentData]={onlyRecentData};[topN]={topN};");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@UserGuid", SqlDbType.Char, userGuid });
            pms.Enqueue(new object[] { "@ScanTypeList", SqlDbType.NVarChar, scanTypes });
            pms.Enqueue(new object[] { "@TaskTypeList", SqlDbType.NVarChar, taskTypes });
            pms.Enqueue(new object[] { "@IsDESC", SqlDbType.Bit, isDesc ? 1 : 0 });
            pms.Enqueue(new object[] { "@OnlyRecentData", SqlDbType.Bit, onlyRecentData ? 1 : 0 });
            pms.Enqueue(new object[] { "@TopN", SqlDbType.Int, topN });
            pms.Enqueue(new object[] { "@ShowPurgedData", SqlDbType.Bit, showPurgedData ? 1 : 0 });
            pms.Enqueue(new object[] { "@ShouldCheckUser", SqlDbType.Bit, shouldCheckUser ? 1 : 0 });
            // @StatusPurged is always sent as 5 here, and also in the dictionary-driven variant
            // below.
            pms.Enqueue(new object[] { "@StatusPurged", SqlDbType.SmallInt, 5 });
            return ExecuteReader(SP_SCANSUMMARY_GET_SCANSUMMARY_BY_USER_GUID, true, pms, out dt);
        }

        /// <summary>
        /// Builds a call to the same procedure as _GetScanSummaryByUserGuid from a dictionary. The
        /// scan-type and task-type lists are read whether or not their keys exist. For each
        /// optional key that is absent, no parameter is sent, leaving that value to the procedure.
        /// </summary>
        private CMEFErrorCode _GetScanSummaryByUserGuidByQueryKVP(string userGuid, int topN, ParmDictionary queryKVP, out DataTable dt)
        {
            m_log.Debug(">>");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@UserGuid", SqlDbType.Char, userGuid });
            pms.Enqueue(new object[] { "@TopN", SqlDbType.Int, topN });

            List<int> scanTypeIntList = queryKVP.GetIntList("scanTypeIntList");
            // Select(x => x) keeps the ints as they are, so [1,2] is sent as "1,2".
            pms.Enqueue(new object[] { "@ScanTypeList", SqlDbType.NVarChar, string.Join(",", scanTypeIntList.Select(x => x)) });
            List<int> taskTypeIntList = queryKVP.GetIntList("taskTypeIntList");
            pms.Enqueue(new object[] { "@TaskTypeList", SqlDbType.NVarChar, string.Join(",", taskTypeIntList.Select(x => x)) });
            pms.Enqueue(new object[] { "@StatusPurged", SqlDbType.SmallInt, 5 });

            // Each optional flag is sent only when its key is present. isDesc true gives @IsDESC
            // 1, false gives 0.
            if (queryKVP.ContainsKey("isDesc"))
            {
                bool isDesc = queryKVP.GetBool("isDesc");
                pms.Enqueue(new object[] { "@IsDESC", SqlDbType.Bit, isDesc ? 1 : 0 });
            }

            if (queryKVP.ContainsKey("onlyRecentData"))
            {
                bool onlyRecentData = queryKVP.GetBool("onlyRecentData");
                pms.Enqueue(new object[] { "@OnlyRecentData", SqlDbType.Bit, onlyRecentData ? 1 : 0 });
            }

            if (queryKVP.ContainsKey("showPurgedData"))
            {
                bool showPurgedData = queryKVP.GetBool("showPurgedData");
                pms.Enqueue(new object[] { "@ShowPurgedData", SqlDbType.Bit, showPurgedData ? 1 : 0 });
            }

            if (queryKVP.ContainsKey("shouldCheckUser"))
            {
                bool shouldCheckUser = queryKVP.GetBool("shouldCheckUser");
                pms.Enqueue(new object[] { "@ShouldCheckUser", SqlDbType.Bit, shouldCheckUser ? 1 : 0 });
            }

            if (queryKVP.ContainsKey("FilterType"))
            {
                int filterType = queryKVP.GetInt("FilterType");
                pms.Enqueue(new object[] { "@FilterType", SqlDbType.Int, filterType });
            }

            if (queryKVP.ContainsKey("FilterValue"))
            {
                string filterValue = queryKVP.GetString("FilterValue");
                pms.Enqueue(new object[] { "@FilterValue", SqlDbType.NVarChar, filterValue });
            }

            return ExecuteReader(SP_SCANSUMMARY_GET_SCANSUMMARY_BY_USER_GUID, true, pms, out dt);
        }

        private CMEFErrorCode _GetAgentCountByScanSummaryId(long scanSummaryId, out DataTable dt)
        {
            m_log.Debug($">> [scanSummaryId]={scanSummaryId};");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@ScanSummaryId", SqlDbType.BigInt, scanSummaryId });
            return ExecuteReader(SP_SCANSUMMARY_GET_AGENT_COUNT_BY_SCAN_SUMMARY_ID, true, pms, out dt);

        }

        /// <summary>
        /// Sends the prepared id list and the owner GUID, both unparsed, as NVarChar and Char.
        /// </summary>
        private CMEFErrorCode _GetScanSummaryInIds(string scanSummaryIds, string userGuid, out DataTable dt)
        {
            m_log.Debug($">> [scanSummaryIds]={scanSummaryIds};[userGuid]={userGuid};");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@ScanSummaryIds", SqlDbType.NVarChar, scanSummaryIds });
            pms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userGuid });
            return ExecuteReader(SP_SCANSUMMARY_GET_SCANSUMMARY_IN_IDS, true, pms, out dt);

        }

        /// <summary>
        /// The quoted GUID list is sent as one NVarChar value, together with the owner GUID.
        /// </summary>
        private CMEFErrorCode _GetScanSummaryInGuids(string scanSummaryGuids, string userGuid, out DataTable dt)
        {
            m_log.Debug($">> [scanSummaryGuids]={scanSummaryGuids};[userGuid]={userGuid};");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@ScanSummaryGuids", SqlDbType.NVarChar, scanSummaryGuids });
            pms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userGuid });
            return ExecuteReader(SP_SCANSUMMARY_GET_SCANSUMMARY_IN_GUIDS, true, pms, out dt);
        }

        /// <summary>
        /// scanSummaryGuid is parsed into a Guid first, so a malformed value throws FormatException
        /// before anything is sent.
        /// </summary>
        private CMEFErrorCode _CreateScanSummary(TMCM_UserInfo userInfo, string scanSummaryGuid, string name, int scanType, int taskType, int endpointType, int timeout, long criteriaId, long scanScheduleId, int status, string errorServers, out DataTable dt)
        {
            m_log.Debug($">> [CMAccountGuid]={userInfo.userGuid},[Name]={name}");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@ScanSummaryGuid", SqlDbType.UniqueIdentifier, new Guid(scanSummaryGuid) });
            pms.Enqueue(new object[] { "@CriteriaId", SqlDbType.BigInt, criteriaId });

            // Only positive schedule IDs are sent: 15 goes as @ScanScheduleId, while 0 and -1 send
            // no such parameter.
            if (scanScheduleId > 0)
            {
                pms.Enqueue(new object[] { "@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });
            }

            pms.Enqueue(new object[] { "@Name", SqlDbType.NVarChar, name });
            pms.Enqueue(new object[] { "@Status", SqlDbType.SmallInt, status });
            pms.Enqueue(new object[] { "@ScanType", SqlDbType.SmallInt, scanType });
            pms.Enqueue(new object[] { "@TaskType", SqlDbType.SmallInt, taskType });
            pms.Enqueue(new object[] { "@EndpointType", SqlDbType.SmallInt, endpointType });
            pms.Enqueue(new object[] { "@Timeout", SqlDbType.Int, timeout });
            pms.Enqueue(new object[] { "@ErrorServers", SqlDbType.NVarChar, errorServers });
            pms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });
            pms.Enqueue(new object[] { "@CMAccountName", SqlDbType.NVarChar, userInfo.username });

            return ExecuteReader(SP_SCANSUMMARY_CREATE_ROW, true, pms, out dt);

        }

        /// <summary>
        /// Returns only the code from ExecuteNonQuery. No rows are read.
        /// </summary>
        private CMEFErrorCode _DeleteScanSummaryById(TMCM_UserInfo userInfo, long scanSummaryId)
        {
            m_log.Debug($">> [ScanSummaryId]={scanSummaryId}");

            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@ScanSummaryId", SqlDbType.BigInt, scanSummaryId });
            pms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });

            return ExecuteNonQuery(SP_SCANSUMMARY_DELETE_ROW_BY_ID, true, pms);
        }

        /// <summary>
        /// Only the ID list is sent, as comma-separated text: [3,8] gives "3,8", and an empty list
        /// sends an empty string.
        /// </summary>
        private CMEFErrorCode _DeleteScanSummaryByDeleteKVPByIdList(List<Int64> scanSummaryIdList, ParmDictionary deleteKVP, out DataTable deletedRowsCntDt)
        {
            m_log.Debug(">>");

            Queue pms = new Queue();
            string csvScanSummaryId = string.Join(",", scanSummaryIdList.Select(x => Convert.ToInt64(x)));
            pms.Enqueue(new object[] { "@CsvScanSummaryIds", SqlDbType.NVarChar, csvScanSummaryId });

            return ExecuteReader(SP_SCANSUMMARY_DELETE_ROWS_BY_IDS, true, pms, out deletedRowsCntDt);
        }

        /// <summary>
        /// Sends only the server value, as Char. The result table carries the purged row count.
        /// </summary>
        private CMEFErrorCode _PurgeScanSummaryByPurgeKVP(string unregisteredServerTuid, ParmDictionary purgeKVP, out DataTable deletedRowsCntDt)
        {
            m_log.Debug(">>");

            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@UnregisteredServerTuid", SqlDbType.Char, unregisteredServerTuid });
            return ExecuteReader(SP_SCANSUMMARY_PURGE_DATA, true, pms, out deletedRowsCntDt);
        }

        /// <summary>
        /// All three values go as Char without GUID parsing.
        /// </summary>
        private CMEFErrorCode _DeleteScanSummaryAgentByGuid(TMCM_UserInfo userInfo, string scanSummaryGuid, string agentGuid)
        {
            m_log.Debug($">> [ScanSummaryGuid]={scanSummaryGuid},[AgentGuid]={agentGuid}");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@ScanSummaryGuid", SqlDbType.Char, scanSummaryGuid });
            pms.Enqueue(new object[] { "@AgentGuid", SqlDbType.Char, agentGuid });
            pms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });
            return ExecuteNonQuery(SP_SCANSUMMARYAGENT_DELETE_ROW_BY_GUID, true, pms);
        }

        /// <summary>
        /// The status goes as Int, while other status parameters in this class use SmallInt.
        /// </summary>
        private CMEFErrorCode _UpdateScanSummaryScanStatusById(TMCM_UserInfo userInfo, string csvScanSummaryId, int scanStatus, out DataTable dt)
        {
            m_log.Debug($">> [CsvScanSummaryId]={csvScanSummaryId},[ScanStatus]={scanStatus}");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@CsvScanSummaryId", SqlDbType.NVarChar, csvScanSummaryId });
            pms.Enqueue(new object[] { "@ScanStatus", SqlDbType.Int, scanStatus });
            pms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });
            return ExecuteReader(SP_SCANSUMMARY_UPDATE_SCAN_SUMMARY_STATUS_BY_ID, true, pms, out dt);
        }

        /// <summary>
        /// The summary GUID is parsed here, unlike the Char GUIDs in the delete helpers.
        /// </summary>
        private CMEFErrorCode _UpdateScanSummaryStatusByScanSummaryGuid(TMCM_UserInfo userInfo, string scanSummaryGuid, int scanStatus)
        {
            Queue pms = new Queue();

            pms.Enqueue(new object[] { "@ScanSummaryGuid", SqlDbType.UniqueIdentifier, new Guid(scanSummaryGuid) });
            pms.Enqueue(new object[] { "@ScanStatus", SqlDbType.Int, scanStatus });
            pms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });
            return ExecuteNonQuery(SP_SCANSUMMARY_UPDATE_SCAN_SUMMARY_STATUS_BY_SCAN_SUMMARY_GUID, true, pms);
        }

        /// <summary>
        /// Passes only the temp table's name, so the procedure reaches the staged rows through that
        /// name.
        /// </summary>
        private CMEFErrorCode _UpdateScanSummaryStatusFromServerTuidScanSummary(string tempTableName)
        {
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTableName });
            return ExecuteNonQuery(SP_SCANSUMMARY_UPDATE_SCAN_SUMMARY_STATUS_FROM_SERVER_GUID_SCAN_SUMMARY, true, pms);
        }

        /// <summary>
        /// Sends the temp table's name and the batch timestamp as BigInt.
        /// </summary>
        private CMEFErrorCode _PreUpdateServerTuidScanSummaryStatus(string tempTableName, long currentTime)
        {
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTableName });
            pms.Enqueue(new object[] { "@CurrentTime", SqlDbType.BigInt, currentTime });
            return ExecuteNonQuery(SP_SCANSUMMARY_PRE_UPDATE_SERVER_GUID_SCAN_SUMMARY_STATUS, true, pms);
        }

        /// <summary>
        /// Like the other temp-table helpers, it sends only the table's name and returns only the
        /// code.
        /// </summary>
        private CMEFErrorCode _UpdateServerTuidScanSummaryStatusByDataTable(string tempTableName)
        {
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTableName });
            return ExecuteNonQuery(SP_SCANSUMMARY_UPDATE_SERVER_GUID_SCAN_SUMMARY_STATUS_BY_DATA_TABLE, true, pms);
        }

        /// <summary>
        /// The payload and response are sent as SqlDbType.Text.
        /// </summary>
        private CMEFErrorCode _CreateScanSummaryResponse(long scanSummaryId, string apiPayload, string apiResponse, out DataTable dt)
        {
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@ScanSummaryId", SqlDbType.BigInt, scanSummaryId });
            pms.Enqueue(new object[] { "@ApiPayload", SqlDbType.Text, apiPayload });
            pms.Enqueue(new object[] { "@ApiResponse", SqlDbType.Text, apiResponse });
            return ExecuteReader(SP_SCANSUMMARYRESPONSE_CREATE_ROW, true, pms, out dt);
        }

        /// <summary>
        /// cmAccountGuid is parsed into a Guid, so a malformed value throws before the query.
        /// </summary>
        private CMEFErrorCode _GetRunningScanSummaryListByScanScheduleId(string cmAccountGuid, long scanScheduleId, out DataTable dt)
        {
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.UniqueIdentifier, new Guid(cmAccountGuid) });
            pms.Enqueue(new object[] { "@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });
            return ExecuteReader(SP_SCANSUMMARY_GET_RUNNING_SCANSUMMARY_BY_SCAN_SCHEDULE_ID, true, pms, out dt);

        }

        /// <summary>
        /// userGuid is parsed into a Guid, and every bool becomes bit 1 or 0 alongside the paging
        /// values.
        /// </summary>
        private CMEFErrorCode _GetScanSummaryWithServerTuidByUserGuid(string userGuid, string scanTypes, bool isDesc, bool isOffsetFetch, int offset, int limit, out DataTable dt)
        {
            m_log.Debug($">> [userGuid]={userGuid};[scanTypes]={scanTypes};[isDesc]={isDesc};[isOffsetFetch]={isOffsetFetch};[offset]={offset};[limit]={limit};");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@UserGuid", SqlDbType.UniqueIdentifier, new Guid(userGuid) });
            pms.Enqueue(new object[] { "@ScanTypeList", SqlDbType.NVarChar, scanTypes });
            pms.Enqueue(new object[] { "@IsDESC", SqlDbType.Bit, isDesc ? 1 : 0 });
            pms.Enqueue(new object[] { "@IsOffsetFetch", SqlDbType.Bit, isOffsetFetch ? 1 : 0 });
            pms.Enqueue(new object[] { "@Offset", SqlDbType.Int, offset });
            pms.Enqueue(new object[] { "@Limit", SqlDbType.Int, limit });
            return ExecuteReader(SP_SCANSUMMARY_GET_SCANSUMMARY_WITH_SERVER_GUID_BY_USER_GUID, true, pms, out dt);
        }

        /// <summary>
        /// Shares its procedure with _GetScanSummaryWithServerTuidByUserGuid but builds the
        /// parameters from a dictionary. Every filter key is optional.
        /// </summary>
        private CMEFErrorCode _GetScanSummaryWithServerTuidByQueryKVP(string userGuid, int offset, int limit, ParmDictionary queryKVP, out DataTable dt)
        {
            // Fixed at true, so @IsOffsetFetch is always 1 and offset and limit always page the
            // result.
            bool isOffsetFetch = true;
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@UserGuid", SqlDbType.UniqueIdentifier, new Guid(userGuid) });

            if (queryKVP.ContainsKey("scanTypeIntList"))
            {
                List<int> scanTypeIntList = queryKVP.GetIntList("scanTypeIntList");
                string scanTypeIntString = string.Join(",", scanTypeIntList.Select(x => x));
                pms.Enqueue(new object[] { "@ScanTypeList", SqlDbType.NVarChar, scanTypeIntString });
            }

            if (queryKVP.ContainsKey("isDesc"))
            {
                bool isDesc = queryKVP.GetBool("isDesc");
                pms.Enqueue(new object[] { "@IsDESC", SqlDbType.Bit, isDesc ? 1 : 0 });
            }

            if (queryKVP.ContainsKey("scanScheduleId"))
            {
                long scanScheduleId = queryKVP.GetLong("scanScheduleId");
                pms.Enqueue(new object[] { "@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });
            }

            // @IsScheduleTask is 1 exactly when scanScheduleId is present. {scanScheduleId: 42}
            // sends @ScanScheduleId 42 and @IsScheduleTask 1, and without the key only
            // @IsScheduleTask 0 is sent.
            int isScheduleTask = queryKVP.ContainsKey("scanScheduleId") ? 1 : 0;
            pms.Enqueue(new object[] { "@IsScheduleTask", SqlDbType.Bit, isScheduleTask });

            pms.Enqueue(new object[] { "@IsOffsetFetch", SqlDbType.Bit, isOffsetFetch ? 1 : 0 });
            pms.Enqueue(new object[] { "@Offset", SqlDbType.Int, offset });
            pms.Enqueue(new object[] { "@Limit", SqlDbType.Int, limit });

            if (queryKVP.ContainsKey("FilterType"))
            {
                int filterType = queryKVP.GetInt("FilterType");
                pms.Enqueue(new object[] { "@FilterType", SqlDbType.Int, filterType });
            }

            if (queryKVP.ContainsKey("FilterValue"))
            {
                string filterValue = queryKVP.GetString("FilterValue");
                pms.Enqueue(new object[] { "@FilterValue", SqlDbType.NVarChar, filterValue });
            }

            return ExecuteReader(SP_SCANSUMMARY_GET_SCANSUMMARY_WITH_SERVER_GUID_BY_USER_GUID, true, pms, out dt);
        }

        /// <summary>
        /// Every filter is optional; only offset and limit are always sent. The GUID list is joined
        /// without quotes, unlike GetScanSummaryInGuidList: ["a1","b2"] gives "a1,b2".
        /// </summary>
        private CMEFErrorCode _GetScanSummaryListByQueryKVP(int offset, int limit, ParmDictionary queryKVP, out DataTable dt)
        {
            Queue pms = new Queue();
            if (queryKVP.ContainsKey("scanSummaryGuidList"))
            {
                List<string> scanSummaryGuidList = queryKVP.GetStringList("scanSummaryGuidList");
                string scanSummaryGuidListString = string.Join(",", scanSummaryGuidList.Select(x => x));
                pms.Enqueue(new object[] { "@CsvScanSummaryGuidList", SqlDbType.NVarChar, scanSummaryGuidListString });
            }

            if (queryKVP.ContainsKey("isDesc"))
            {
                bool isDesc = queryKVP.GetBool("isDesc");
                pms.Enqueue(new object[] { "@IsDESC", SqlDbType.Bit, isDesc ? 1 : 0 });
            }

            if (queryKVP.ContainsKey("status"))
            {
                // GetShort reads the status as a 16-bit value to match the SmallInt parameter.
                short status = queryKVP.GetShort("status");
                pms.Enqueue(new object[] { "@Status", SqlDbType.SmallInt, status });
            }

            if (queryKVP.ContainsKey("serverTuid"))
            {
                string serverTuid = queryKVP.GetString("serverTuid");
                pms.Enqueue(new object[] { "@ServerTuid", SqlDbType.Char, serverTuid });
            }

            pms.Enqueue(new object[] { "@Offset", SqlDbType.Int, offset });
            pms.Enqueue(new object[] { "@Limit", SqlDbType.Int, limit });
            return ExecuteReader(SP_SCANSUMMARY_GET_SCANSUMMARY_LIST, true, pms, out dt);
        }

        private CMEFErrorCode _GetServerListByScanSummaryGuidList(string tempTableName, out DataTable dt)
        {
            m_log.Debug(">>");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTableName });
            return ExecuteReader(SP_SCANSUMMARY_GET_SERVER_LIST_BY_SCAN_SUMMARY_GUID_LIST, true, pms, out dt);
        }

        /// <summary>
        /// Calls the ExecuteReader overload without a parameter queue.
        /// </summary>
        private CMEFErrorCode _GetScanSummaryIdByUncompleteStatus(out DataTable dt)
        {
            m_log.Debug(">>");
            return ExecuteReader(SP_SCANSUMMARY_GET_SCANSUMMARY_ID_BY_UNCOMPLETE_STATUS, true, out dt);
        }

        private CMEFErrorCode _GetStatusCountByScanSummaryId(string tempTableName, int scanStatus, out DataTable dt)
        {
            m_log.Debug(">>");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTableName });
            pms.Enqueue(new object[] { "@Status", SqlDbType.SmallInt, scanStatus });

            return ExecuteReader(SP_SCANSUMMARY_GET_STATUS_COUNT_BY_SCAN_SUMAMRY_ID_LIST, true, pms, out dt);
        }

        private CMEFErrorCode _GetScanSummaryListByUncompleteStatus(long startScanSummaryId, long endScanSummaryId, out DataTable dt)
        {
            Queue pms = new Queue();

            pms.Enqueue(new object[] { "@Begin", SqlDbType.BigInt, startScanSummaryId });
            pms.Enqueue(new object[] { "@End", SqlDbType.BigInt, endScanSummaryId });

            return ExecuteReader(SP_SCANSUMMARY_GET_SCANSUMMARY_BY_UNCOMPLETE_STATUS, true, pms, out dt);
        }

        /// <summary>
        /// userGuid is parsed into a Guid, and the scan types go as one comma list.
        /// </summary>
        private CMEFErrorCode _GetScanSummaryCountByUserGuid(string userGuid, string scanTypes, out DataTable dt)
        {
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@UserGuid", SqlDbType.UniqueIdentifier, new Guid(userGuid) });
            pms.Enqueue(new object[] { "@ScanTypeList", SqlDbType.NVarChar, scanTypes });

            return ExecuteReader(SP_SCANSUMMARY_GET_SCANSUMMAY_COUNT_BY_USER_GUID, true, pms, out dt);
        }

        private CMEFErrorCode _GetScanSummaryCountByQueryKVP(string userGuid, ParmDictionary queryKVP, out DataTable dt)
        {
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@UserGuid", SqlDbType.UniqueIdentifier, new Guid(userGuid) });

            if (queryKVP.ContainsKey("scanTypeIntList"))
            {
                List<int> scanTypeIntList = queryKVP.GetIntList("scanTypeIntList");
                string scanTypeIntString = string.Join(",", scanTypeIntList.Select(x => x));
                pms.Enqueue(new object[] { "@ScanTypeList", SqlDbType.NVarChar, scanTypeIntString });
            }

            if (queryKVP.ContainsKey("scanScheduleId"))
            {
                long scanScheduleId = queryKVP.GetLong("scanScheduleId");
                pms.Enqueue(new object[] { "@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });
            }

            int isScheduleTask = queryKVP.ContainsKey("scanScheduleId") ? 1 : 0;
            pms.Enqueue(new object[] { "@IsScheduleTask", SqlDbType.Bit, isScheduleTask });

            if (queryKVP.ContainsKey("FilterType"))
            {
                int filterType = queryKVP.GetInt("FilterType");
                pms.Enqueue(new object[] { "@FilterType", SqlDbType.Int, filterType });
            }

            if (queryKVP.ContainsKey("FilterValue"))
            {
                string filterValue = queryKVP.GetString("FilterValue");
                pms.Enqueue(new object[] { "@FilterValue", SqlDbType.NVarChar, filterValue });
            }

            return ExecuteReader(SP_SCANSUMMARY_GET_SCANSUMMAY_COUNT_BY_USER_GUID, true, pms, out dt);
        }

        /// <summary>
        /// The summary GUID is always parsed. The agent GUID is parsed and sent only when it is not
        /// null.
        /// </summary>
        private CMEFErrorCode _GetServerListByScanSummaryGuid(string scanSummaryGuid, string agentGuid, out DataTable dt)
        {
            m_log.Debug($">> [scanSummaryGuid]={scanSummaryGuid} [agentGuid]={agentGuid}");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@ScanSummaryGuid", SqlDbType.UniqueIdentifier, new Guid(scanSummaryGuid) });

            if (agentGuid != null)
            {
                pms.Enqueue(new object[] { "@AgentGuid", SqlDbType.UniqueIdentifier, new Guid(agentGuid) });
            }

            return ExecuteReader(SP_SCANSUMMARY_GET_SERVER_LIST_BY_SCAN_SUMMARY_GUID, true, pms, out dt);
        }

        /// <summary>
        /// Like _GetScanSummaryIdByUncompleteStatus, this takes no parameters.
        /// </summary>
        private CMEFErrorCode _GetUnregisteredServerTuidList(out DataTable dt)
        {
            m_log.Debug(">>");
            return ExecuteReader(SP_SCANSUMMARY_GET_UNREGISTERED_SERVER_LIST, true, out dt);
        }

        /// <summary>
        /// Runs the whole temp-table cycle inside the helper and returns the result table. dt stays
        /// null when creation or insert fails, and the public caller reads dt only after checking
        /// the code.
        /// </summary>
        private CMEFErrorCode _GetScanSummaryIdListByServerTuidList(DataTable serverGuidTable, out DataTable dt)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            dt = null;
            List<string[]> columnList = new List<string[]>();
            columnList.Add(new string[] { COL_SERVER_GUID, "CHAR(36)" });

            // The assignment inside the condition keeps the create result in err, so a failed
            // create is returned directly.
            if (CMEFErrorResult.IsSucceed(err = CreateTempTable(out string tempTableName, columnList)))
            {
                if (CMEFErrorResult.IsSucceed(err = BulkInsert(tempTableName, serverGuidTable)))
                {
                    Queue pms = new Queue();
                    // The temp table's name goes as @ServerGuidTmpTable.
                    pms.Enqueue(new object[] { "@ServerGuidTmpTable", SqlDbType.NVarChar, tempTableName });
                    err = ExecuteReader(SP_SCANSUMMARY_GET_SCAN_SUMMARY_ID_LIST, true, pms, out dt);
                }

                DropTempTable(tempTableName);
            }

            return err;
        }

        private CMEFErrorCode _GetScanSummaryGuidListByScanSummaryIdList(DataTable scanSummaryIdTable, out DataTable dt)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            dt = null;
            var columnList = new List<string[]>();
            columnList.Add(new string[] { COL_SCAN_SUMMARY_ID, VAR_BIGINT });

            if (CMEFErrorResult.IsSucceed(err = CreateTempTable(out string tempTableName, columnList)))
            {
                if (CMEFErrorResult.IsSucceed(err = BulkInsert(tempTableName, scanSummaryIdTable)))
                {
                    Queue pms = new Queue();
                    pms.Enqueue(new object[] { "@ScanSummaryIdTmpTable", SqlDbType.NVarChar, tempTableName });
                    err = ExecuteReader(SP_SCANSUMMARY_GET_SCAN_SUMMARY_GUID_LIST, true, pms, out dt);
                }

                DropTempTable(tempTableName);
            }

            return err;
        }

        /// <summary>
        /// Same cycle with one CHAR(36) ScanSummaryGuid column.
        /// </summary>
        private CMEFErrorCode _GetScanSummaryIdListByGuidList(DataTable scanSummaryGuidTable, out DataTable dt)
        {
            m_log.Debug(">>");
            CMEFErrorCode err = CMEFErrorCode.Success;
            dt = null;
            var columnList = new List<string[]>();
            columnList.Add(new string[] { COL_SCAN_SUMMARY_GUID, "CHAR(36)" });

            if (CMEFErrorResult.IsSucceed(err = CreateTempTable(out string tempTableName, columnList)))
            {
                if (CMEFErrorResult.IsSucceed(err = BulkInsert(tempTableName, scanSummaryGuidTable)))
                {
                    Queue pms = new Queue();
                    pms.Enqueue(new object[] { "@ScanSummaryGuidTmpTable", SqlDbType.NVarChar, tempTableName });
                    // The temp table's name is passed as @ScanSummaryGuidTmpTable.
                    err = ExecuteReader(SP_SCANSUMMARY_GET_SCAN_SUMMARY_ID_LIST, true, pms, out dt);
                }

                DropTempTable(tempTableName);
            }

            return err;
        }

        /// <summary>
        /// The data half of the public method with the same name. It parses the GUID, so a
        /// malformed value throws before the query.
        /// </summary>
        private CMEFErrorCode GetScanSummaryCreatorInfoAndScanSummaryIdByScanSummaryGuid(string scanSummaryGuid, out DataTable dt)
        {
            m_log.Debug($">> [scanSummaryGuid]={scanSummaryGuid};");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@ScanSummaryGuid", SqlDbType.UniqueIdentifier, new Guid(scanSummaryGuid) });
            return ExecuteReader(SP_SCANSUMMARY_GET_CREATOR_INFO_BY_SCAN_SUMMARY_GUID, true, pms, out dt);

        }

        /// <summary>
        /// Sends only the name of the temp table holding the GUID pairs.
        /// </summary>
        private CMEFErrorCode _GetMatchedCountByKeyPairScanSummaryGuidListAndAgentGuidList(string tempTableName, out DataTable dt)
        {
            m_log.Debug(">>");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTableName });

            return ExecuteReader(SP_SCANSUMMARY_GET_MATCHED_COUNT_BY_KEY_PAIR_SCAN_SUMMARY_GUID_LIST_AND_AGENT_GUID_LIST, true, pms, out dt);
        }

        /// <summary>
        /// serverGuid goes as Char, unparsed, next to the temp table's name.
        /// </summary>
        private CMEFErrorCode _SearchScanSummaryGuidListInAnotherScanSummaryGuidListByServerGuid(string tempTableName, string serverGuid, out DataTable dt)
        {
            m_log.Debug($">> [ServerGuid]=[{serverGuid}]");
            Queue pms = new Queue();
            pms.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTableName });
            pms.Enqueue(new object[] { "@ServerGuid", SqlDbType.Char, serverGuid });

            return ExecuteReader(SP_SCANSUMMARY_SEARCH_SCAN_SUMMARY_GUID_LIST_IN_ANOTHER_SCAN_SUMMARY_GUID_LIST_BY_SERVER_GUID, true, pms, out dt);
        }



        /// <summary>
        /// Each cast unboxes, so column types must match exactly: a bigint ID, a uniqueidentifier
        /// GUID, smallint status and type columns widened to int, and int times. Only
        /// ScanScheduleId may be null; a null in any other column throws InvalidCastException.
        /// </summary>
        private ParmDictionary ParseScanSummary(DataRow row)
        {
            ParmDictionary scanSummaryDic = new ParmDictionary();

            scanSummaryDic.SetLong(COL_SCAN_SUMMARY_ID, (Int64)row[COL_SCAN_SUMMARY_ID]);
            scanSummaryDic.SetString(COL_SCAN_SUMMARY_GUID, ((Guid)row[COL_SCAN_SUMMARY_GUID]).ToString());
            scanSummaryDic.SetString(COL_NAME, (string)row[COL_NAME]);
            scanSummaryDic.SetInt(COL_STATUS, (Int16)row[COL_STATUS]);
            scanSummaryDic.SetInt(COL_TASK_TYPE, (Int16)row[COL_TASK_TYPE]);
            scanSummaryDic.SetInt(COL_SCAN_TYPE, (Int16)row[COL_SCAN_TYPE]);
            scanSummaryDic.SetInt(COL_ENDPOINT_TYPE, (Int16)row[COL_ENDPOINT_TYPE]);
            scanSummaryDic.SetInt(COL_SUBMIT_TIME, (Int32)row[COL_SUBMIT_TIME]);
            scanSummaryDic.SetInt(COL_FINISH_TIME, (Int32)row[COL_FINISH_TIME]);
            // Stored under the key "ScheduleId", not COL_SCAN_SCHEDULE_ID. A null schedule gives
            // -1 and 42 gives 42.
            scanSummaryDic.SetLong("ScheduleId", !System.DBNull.Value.Equals(row[COL_SCAN_SCHEDULE_ID]) ? (long)row[COL_SCAN_SCHEDULE_ID] : -1);
            scanSummaryDic.SetString(COL_CM_ACCOUNT_GUID, (string)row[COL_CM_ACCOUNT_GUID]);
            scanSummaryDic.SetString(COL_CM_ACCOUNT_NAME, (string)row[COL_CM_ACCOUNT_NAME]);

            return scanSummaryDic;
        }

        /// <summary>
        /// Reads the same fields as ParseScanSummary except TaskType. It adds the server list and
        /// criteria entity only when the result set has those columns.
        /// </summary>
        private ParmDictionary ParseScanSummaryWithCriteria(DataRow row)
        {
            ParmDictionary scanSummaryDic = new ParmDictionary();

            scanSummaryDic.SetLong(COL_SCAN_SUMMARY_ID, (Int64)row[COL_SCAN_SUMMARY_ID]);
            scanSummaryDic.SetString(COL_SCAN_SUMMARY_GUID, ((Guid)row[COL_SCAN_SUMMARY_GUID]).ToString());
            scanSummaryDic.SetString(COL_NAME, (string)row[COL_NAME]);
            scanSummaryDic.SetInt(COL_STATUS, (Int16)row[COL_STATUS]);
            scanSummaryDic.SetInt(COL_SCAN_TYPE, (Int16)row[COL_SCAN_TYPE]);
            scanSummaryDic.SetInt(COL_ENDPOINT_TYPE, (Int16)row[COL_ENDPOINT_TYPE]);
            scanSummaryDic.SetInt(COL_SUBMIT_TIME, (Int32)row[COL_SUBMIT_TIME]);
            scanSummaryDic.SetInt(COL_FINISH_TIME, (Int32)row[COL_FINISH_TIME]);
            scanSummaryDic.SetLong("ScheduleId", !System.DBNull.Value.Equals(row[COL_SCAN_SCHEDULE_ID]) ? (long)row[COL_SCAN_SCHEDULE_ID] : -1);
            scanSummaryDic.SetString(COL_CM_ACCOUNT_GUID, (string)row[COL_CM_ACCOUNT_GUID]);
            scanSummaryDic.SetString(COL_CM_ACCOUNT_NAME, (string)row[COL_CM_ACCOUNT_NAME]);

            if (row.Table.Columns.Contains(COL_SERVER_GUID_LIST))
            {
                // ToString turns a null into an empty string and so an empty list. Otherwise the
                // text is split on commas, empty pieces are dropped and each piece is trimmed: "a,
                // b,,c" gives [a, b, c].
                List<string> serverLists = string.IsNullOrEmpty(row[COL_SERVER_GUID_LIST].ToString()) ? new List<string>() : ((string)row[COL_SERVER_GUID_LIST]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                scanSummaryDic.SetStringList(COL_SERVER_GUID_LIST, serverLists);
            }

            // Only CriteriaName is tested for presence; CriteriaId and CriteriaContent are then
            // read too and must exist. Null values map to -1 or an empty string.
            if(row.Table.Columns.Contains(COL_CRITERIA_NAME))
            {
                ParmDictionary scanCriteriaEntityDic = new ParmDictionary();
                scanCriteriaEntityDic.SetLong("criteriaId", !System.DBNull.Value.Equals(row[COL_CRITERIA_ID]) ? (long)row[COL_CRITERIA_ID] : -1);
                scanCriteriaEntityDic.SetString("criteriaName", !System.DBNull.Value.Equals(row[COL_CRITERIA_NAME]) ? (string)row[COL_CRITERIA_NAME] : string.Empty);
                scanCriteriaEntityDic.SetString("criteriaContent", !System.DBNull.Value.Equals(row[COL_CRITERIA_CONTENT]) ? (string)row[COL_CRITERIA_CONTENT] : string.Empty);

                scanSummaryDic.SetParmDictionary("scanCriteriaEntity", scanCriteriaEntityDic);
            }


            return scanSummaryDic;
        }


        /// <summary>
        /// Reads the same fields as ParseScanSummaryWithCriteria, plus AgentCount, a nested
        /// progressInfo dictionary of nine counts, and errorServers. Unlike the criteria columns,
        /// the count columns must be present and non-null int.
        /// </summary>
        private ParmDictionary ParseScanSummaryWithServerTuid(DataRow row)
        {
            ParmDictionary scanSummaryDic = new ParmDictionary();

            scanSummaryDic.SetLong(COL_SCAN_SUMMARY_ID, (Int64)row[COL_SCAN_SUMMARY_ID]);
            scanSummaryDic.SetString(COL_SCAN_SUMMARY_GUID, ((Guid)row[COL_SCAN_SUMMARY_GUID]).ToString());
            scanSummaryDic.SetString(COL_NAME, (string)row[COL_NAME]);
            scanSummaryDic.SetInt(COL_STATUS, (Int16)row[COL_STATUS]);
            scanSummaryDic.SetInt(COL_SCAN_TYPE, (Int16)row[COL_SCAN_TYPE]);
            scanSummaryDic.SetInt(COL_ENDPOINT_TYPE, (Int16)row[COL_ENDPOINT_TYPE]);
            scanSummaryDic.SetInt(COL_SUBMIT_TIME, (Int32)row[COL_SUBMIT_TIME]);
            scanSummaryDic.SetInt(COL_FINISH_TIME, (Int32)row[COL_FINISH_TIME]);
            scanSummaryDic.SetLong("ScheduleId", !System.DBNull.Value.Equals(row[COL_SCAN_SCHEDULE_ID]) ? (long)row[COL_SCAN_SCHEDULE_ID] : -1);
            scanSummaryDic.SetString(COL_CM_ACCOUNT_GUID, (string)row[COL_CM_ACCOUNT_GUID]);
            scanSummaryDic.SetString(COL_CM_ACCOUNT_NAME, (string)row[COL_CM_ACCOUNT_NAME]);
            scanSummaryDic.SetInt(COL_AGENT_COUNT, (Int32)row[COL_AGENT_COUNT]);

            if (row.Table.Columns.Contains(COL_SERVER_GUID_LIST))
            {
                List<string> serverLists = string.IsNullOrEmpty(row[COL_SERVER_GUID_LIST].ToString()) ? new List<string>() : ((string)row[COL_SERVER_GUID_LIST]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                scanSummaryDic.SetStringList(COL_SERVER_GUID_LIST, serverLists);
            }

            if (row.Table.Columns.Contains(COL_CRITERIA_NAME))
            {
                ParmDictionary scanCriteriaEntityDic = new ParmDictionary();
                scanCriteriaEntityDic.SetLong("criteriaId", !System.DBNull.Value.Equals(row[COL_CRITERIA_ID]) ? (long)row[COL_CRITERIA_ID] : -1);
                scanCriteriaEntityDic.SetString("criteriaName", !System.DBNull.Value.Equals(row[COL_CRITERIA_NAME]) ? (string)row[COL_CRITERIA_NAME] : string.Empty);
                scanCriteriaEntityDic.SetString("criteriaContent", !System.DBNull.Value.Equals(row[COL_CRITERIA_CONTENT]) ? (string)row[COL_CRITERIA_CONTENT] : string.Empty);

                scanSummaryDic.SetParmDictionary("scanCriteriaEntity", scanCriteriaEntityDic);
            }

            // The nested keys are camelCase, unlike the column-named keys at the top level.
            ParmDictionary progressInfoDic = new ParmDictionary();
            progressInfoDic.SetInt("safeCount", (Int32)row[COL_SAFE_COUNT]);
            progressInfoDic.SetInt("riskCount", (Int32)row[COL_RISK_COUNT]);
            progressInfoDic.SetInt("pendingCount", (Int32)row[COL_PENDING_COUNT]);
            progressInfoDic.SetInt("timeoutCount", (Int32)row[COL_TIMEOUT_COUNT]);
            progressInfoDic.SetInt("noneCount", (Int32)row[COL_NONE_COUNT]);
            progressInfoDic.SetInt("processingCount", (Int32)row[COL_PROCESSING_COUNT]);
            progressInfoDic.SetInt("errorCount", (Int32)row[COL_ERROR_COUNT]);
            progressInfoDic.SetInt("abortCount", (Int32)row[COL_ABORT_COUNT]);
            progressInfoDic.SetInt("connectionFailCount", (Int32)row[COL_CONNECTION_FAIL_COUNT]);
            scanSummaryDic.SetParmDictionary("progressInfo", progressInfoDic);

            scanSummaryDic.SetString("errorServers", row[COL_ERROR_SERVERS].ToString());
            // matchedAgentCount is read from RiskCount, so it always equals progressInfo's
            // riskCount.
            scanSummaryDic.SetInt("matchedAgentCount", (Int32)row[COL_RISK_COUNT]);

            return scanSummaryDic;
        }

        /// <summary>
        /// Returns a two-key dictionary. ServerGuid must be a non-null string and ScanSummaryGuid a
        /// uniqueidentifier.
        /// </summary>
        private ParmDictionary ParseScanSummaryGuidAndServerGuid(DataRow row)
        {
            ParmDictionary scanSummaryGuidAndServerGuidDic = new ParmDictionary();
            scanSummaryGuidAndServerGuidDic.SetString(COL_SERVER_GUID, (string)row[COL_SERVER_GUID]);
            scanSummaryGuidAndServerGuidDic.SetString(COL_SCAN_SUMMARY_GUID, ((Guid)row[COL_SCAN_SUMMARY_GUID]).ToString());

            return scanSummaryGuidAndServerGuidDic;
        }

        /// <summary>
        /// Returns a dictionary of creator GUID, creator name and summary ID. The GUID and name
        /// must be non-null strings and the ID a bigint.
        /// </summary>
        private ParmDictionary ParseScanSummaryCreatorInfo(DataRow row)
        {
            ParmDictionary scanSummaryCreatorInfo = new ParmDictionary();
            scanSummaryCreatorInfo.SetString(COL_CM_ACCOUNT_GUID, (string)row[COL_CM_ACCOUNT_GUID]);
            scanSummaryCreatorInfo.SetString(COL_CM_ACCOUNT_NAME, (string)row[COL_CM_ACCOUNT_NAME]);
            scanSummaryCreatorInfo.SetLong(COL_SCAN_SUMMARY_ID, (Int64)row[COL_SCAN_SUMMARY_ID]);

            return scanSummaryCreatorInfo;
        }
    }
}
