/*
 * Reads and writes scan schedule records and their server and agent links in SQL Server through
 * named stored procedures. Each public method calls a private helper that enqueues parameters as
 * name, SqlDbType and value triples and runs a procedure through the inherited ExecuteReader,
 * ExecuteNonQuery, BulkInsert and temp table helpers. The public method then turns the returned
 * DataTable into ParmDictionary or plain lists and disposes the table. Queries that take a list of
 * ids first load the ids into a temporary table, pass the table's name to the procedure and then
 * drop it. Failures come back as CMEFErrorCode values, except in the delete and purge methods,
 * which wrap any exception in a BaseApiError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Type;
using Core.Common.CommonDefinition.Log;
using Core.Utility.BaseUtil.SqlDao.Interface;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.BaseUtil.SqlDao
{
    /// <summary>
    /// The SQL helpers called without qualification here (ExecuteReader, ExecuteNonQuery,
    /// BulkInsert, CreateTempTable, DropTempTable) are not declared in this class, so they come
    /// from MSSqlDao. Every method returns a CMEFErrorCode that callers test with
    /// CMEFErrorResult.IsSucceed instead of relying on exceptions.
    /// </summary>
    public class ScanScheduleDao : MSSqlDao, IScanScheduleDao
    {
        /// <summary>
        /// Shared by all methods; each entry point logs a "&gt;&gt;" line with its key inputs and,
        /// after a query, the number of returned rows, so a call can be followed through the debug
        /// log.
        /// </summary>
        private readonly log4net.ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        #region Constant
        private const int DIFF_DAYS = -60;
        /// <summary>
        /// Destination tables for the two bulk-insert methods; the DataTable passed to them must
        /// have columns that BulkInsert can map onto these tables.
        /// </summary>
        private const string TABLE_AGENT_GUID_SCAN_SCHEDULE = "OSCE_iES.tb_AgentGuidScanSchedule";
        private const string TABLE_SERVER_GUID_SCAN_SCHEDULE = "OSCE_iES.tb_ServerGuidScanSchedule";

        /// <summary>
        /// The GET_ROWS procedure serves both list queries and GET_ROWS_CNT serves both count
        /// queries, so the two callers of each must send parameters the procedure accepts under the
        /// same names.
        /// </summary>
        private const string SP_SCANSCHEDULE_GET_ROWS = @"OSCE_iES.sp_ScanSchedule_GetRows";
        private const string SP_SCANSCHEDULE_GET_ROWS_CNT = @"OSCE_iES.sp_ScanSchedule_GetRowsCnt";
        private const string SP_SCANSCHEDULE_GET_ROW_BY_CMJOBGUID = @"OSCE_iES.sp_ScanSchedule_GetRowByCmJobGuid";
        private const string SP_SCANSCHEDULE_GET_ROW_BY_SCAN_SCHEDULE_ID =
            @"OSCE_iES.sp_ScanSchedule_GetRowByScanScheduleId";
        private const string SP_SCANSCHEDULE_CREATE_ROW = @"OSCE_iES.sp_ScanSchedule_CreateRow";
        /// <summary>
        /// Used by both DeleteScanScheduleByIds and DeleteScanScheduleByDeleteKVP; the first also
        /// sends the account guid and the second sends only the id list.
        /// </summary>
        private const string SP_SCANSCHEDULE_DELETE_ROWS_BY_IDS = "OSCE_iES.sp_ScanSchedule_DeleteRowsByIds";
        private const string SP_SCANSCHEDULE_PURGE_DATA = "OSCE_iES.sp_ScanSchedule_PurgeData";
        private const string SP_SCANSCHEDULE_GET_SERVER_LIST_BY_SCAN_SCHEDULE_ID =
            @"OSCE_iES.sp_ScanSchedule_GetServerListByScanScheduleId";
        private const string SP_SCANSCHEDULE_GET_SERVER_INFO_LIST_BY_SCAN_SCHEDULE_ID_LIST =
            @"OSCE_iES.sp_ScanSchedule_GetServerInfoListByScanScheduleIdList";
        private const string SP_SCANSCHEDULE_GET_UNREGISTERED_SERVER_LIST =
            @"OSCE_iES.sp_ScanSchedule_GetUnregisteredServerList";
        private const string SP_SCANSCHEDULE_GET_SCAN_SCHEDULE_ID_LIST = @"OSCE_iES.sp_ScanSchedule_GetScanScheduleIdList";
        private const string SP_SCANSCHEDULE_GET_AGENT_LIST_BY_SCAN_SCHEDULE_ID =
            @"OSCE_iES.sp_ScanSchedule_GetAgentListByScanScheduleId";
        private const string SP_SCANSCHEDULE_GET_AGENT_COUNT_BY_SCAN_SCHEDULE_ID =
            @"OSCE_iES.sp_ScanSchedule_GetAgentCountByScanScheduleId";
        private const string SP_SCANSCHEDULE_UPDATE_STATUS_BY_ID = @"OSCE_iES.sp_ScanSchedule_UpdateStatusById";
        private const string SP_SCANSCHEDULE_UPDATE_4_CM_JOB_BY_ID = @"OSCE_iES.sp_ScanSchedule_Update4CmJobById";

        /// <summary>
        /// Result-set column names that ParseScanSchedule, ParseAgentInfo and ParseServerInfo index
        /// into; renaming a column in a procedure's output requires changing it here as well.
        /// </summary>
        public const string COL_SCAN_SCHEDULE_ID = @"ScanScheduleId";
        public const string COL_SCAN_SCHEDULE_GUID = @"ScanScheduleGuid";
        public const string COL_CRITERIA_ID = @"CriteriaId";
        public const string COL_CM_JOB_GUID = @"CmJobGuid";
        public const string COL_CM_CRON_EXPRESSION = @"CmCronExpression";
        public const string COL_CM_UPDATED_STATUS = @"CMJobUpdatedStatus";
        public const string COL_CM_UPDATED_TIME = @"CMJobUpdatedTime";
        public const string COL_NAME = @"Name";
        public const string COL_USER_TIMEZONE = @"UserTimezone";
        public const string COL_SCAN_CRITERIA = @"ScanCriteria";
        public const string COL_STATUS = @"Status";
        public const string COL_REPEAT_TYPE = @"RepeatType";
        public const string COL_REPEAT_VALUE = @"RepeatValue";
        public const string COL_ENDPOINT_TYPE = @"EndpointType";
        public const string COL_START_DATE = @"StartDate";
        public const string COL_END_DATE = @"EndDate";
        public const string COL_SCAN_TYPE = @"ScanType";
        public const string COL_CREATED_TIME = @"CreatedTime";
        public const string COL_UPDATED_TIME = @"UpdatedTime";
        public const string COL_CM_ACCOUNT_GUID = @"CMAccountGuid";
        public const string COL_CM_ACCOUNT_NAME = @"CMAccountName";

        /// <summary>
        /// Columns of the server and agent link rows; ServerGuid is also the single column of the
        /// temp table built in _GetScanScheduleIdListByServerTuidList.
        /// </summary>
        public const string COL_SERVER_GUID = @"ServerGuid";
        public const string COL_AGENT_GUID = @"AgentGuid";
        public const string COL_SERVERLIST_ID = @"ServerListId";
        public const string COL_SCAN_SUMMARY_STATUS = @"ScanSummaryStatus";
        #endregion
        #region Parse

        /// <summary>
        /// Returns one page of a user's schedules filtered by scan type. Every row becomes a
        /// dictionary through ParseScanSchedule. An empty result is reported as ErrorSQLNoRowFound
        /// rather than success, so callers must treat that code as "no schedules" and not as a
        /// failure.
        /// </summary>
        public CMEFErrorCode GetScanScheduleListByUserGuid(string cmAccountGuid, List<ScanType> scanTypeList,
            int offset, int limit, out List<ParmDictionary> scanSchedules)
        {
            // Enum values are cast to int before joining, so a list of two scan types with values
            // 1 and 3 is logged and sent as "1,3"; an empty list becomes an empty string.
            m_log.Debug($">> [userGuid]={cmAccountGuid};[scanType]={string.Join(@",", scanTypeList.Select(x => (int) x))}");
            scanSchedules = new List<ParmDictionary>();
            CMEFErrorCode error;
            // Assigning inside the condition keeps the helper's error code, so a failed query
            // returns that code unchanged and dt is never read.
            if (CMEFErrorResult.IsSucceed(error = _GetScanScheduleListByUserGuid(cmAccountGuid,
                    string.Join(@",", scanTypeList.Select(x => (int) x)), offset, limit, out DataTable dt)))
            {
                // The table is disposed only after every row has been parsed into scanSchedules.
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            scanSchedules.Add(ParseScanSchedule(row));
                        }
                    }
                    else
                    {
                        // The out list is still the empty list created above when this code is
                        // returned.
                        error = CMEFErrorCode.ErrorSQLNoRowFound;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Same flow as GetScanScheduleListByUserGuid, but the filters, paging and criteria options
        /// come from queryKVP; see _GetScanScheduleListByQueryKVP for which keys are read and their
        /// defaults.
        /// </summary>
        public CMEFErrorCode GetScanScheduleListByQueryKVP(string cmAccountGuid, ParmDictionary queryKVP, out List<ParmDictionary> scanScheduleDicList)
        {
            m_log.Debug($">> [userGuid={cmAccountGuid}]");
            scanScheduleDicList = new List<ParmDictionary>();
            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(error = _GetScanScheduleListByQueryKVP(cmAccountGuid, queryKVP, out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            scanScheduleDicList.Add(ParseScanSchedule(row));
                        }
                    }
                    else
                    {
                        error = CMEFErrorCode.ErrorSQLNoRowFound;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Reads the first row of the count procedure: column 0 is the total and column 1 the
        /// enabled count, which may be DBNull. A row of (5, DBNull) gives totalCount 5 and
        /// enableCount 0. Unlike the list methods, an empty result keeps both counts at zero and
        /// still returns the success code.
        /// </summary>
        public CMEFErrorCode GetScanScheduleCountByQueryKVP(string cmAccountGuid, ParmDictionary queryKVP, out int totalCount, out int enableCount)
        {
            totalCount = 0;
            enableCount = 0;

            CMEFErrorCode error;

            if (CMEFErrorResult.IsSucceed(error = _GetScanScheduleCountByQueryKVP(cmAccountGuid, queryKVP, out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        totalCount = (int)dt.Rows[0][0];
                        // Column 0 is cast without a DBNull check, so the procedure must always
                        // return a value there; only column 1 falls back to 0.
                        enableCount = DBNull.Value.Equals(dt.Rows[0][1]) ? 0 : (int)dt.Rows[0][1];
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Count counterpart of GetScanScheduleListByUserGuid; it joins the scan types into the
        /// same comma-separated form and reads the same two cells as
        /// GetScanScheduleCountByQueryKVP.
        /// </summary>
        public CMEFErrorCode GetScanScheduleCountByUserGuid(string cmAccountGuid, List<ScanType> scanTypeList,
            out int totalCount, out int enableCount)
        {
            m_log.Debug($">> [userGuid]={cmAccountGuid};[scanType]={string.Join(@",", scanTypeList.Select(x => (int) x))}");
            totalCount = 0;
            enableCount = 0;

            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(error = _GetScanScheduleCountByUserGuid(cmAccountGuid, 
                    string.Join(@",", scanTypeList.Select(x => (int) x)), out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        totalCount = (int) dt.Rows[0][0];
                        enableCount = DBNull.Value.Equals(dt.Rows[0][1]) ? 0 : (int) dt.Rows[0][1];
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Looks up one schedule by id within the given account. Only the first returned row is
        /// parsed; no row gives ErrorSQLNoRowFound and an empty dictionary.
        /// </summary>
        public CMEFErrorCode GetScanScheduleByScanScheduleId(long scanScheduleId, string cmAccountGuid, out ParmDictionary scanScheduleDic)
        {
            m_log.Debug($">> [scanScheduleId={scanScheduleId}]");
            scanScheduleDic = new ParmDictionary();

            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(error = _GetScanScheduleByScanScheduleId(scanScheduleId, cmAccountGuid,
                    out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        scanScheduleDic = ParseScanSchedule(dt.Rows[0]);
                    }
                    else
                    {
                        error = CMEFErrorCode.ErrorSQLNoRowFound;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Same as GetScanScheduleByScanScheduleId, but the row is selected by the job guid within
        /// the account.
        /// </summary>
        public CMEFErrorCode GetScanScheduleByCmJobGuid(string cmJobGuid, string cmAccountGuid, out ParmDictionary scanScheduleDic)
        {
            m_log.Debug($">> [cmJobGuid={cmJobGuid}]");
            scanScheduleDic = new ParmDictionary();

            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(error = _GetScanScheduleByCmJobGuid(cmJobGuid, cmAccountGuid, out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        scanScheduleDic = ParseScanSchedule(dt.Rows[0]);
                    }
                    else
                    {
                        error = CMEFErrorCode.ErrorSQLNoRowFound;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Collects the ServerGuid column of every linked row. There is no empty-result check here,
        /// so a schedule with no servers yields an empty list and the success code.
        /// </summary>
        public CMEFErrorCode GetServerTuidListByScanScheduleId(long scanScheduleId, out List<string> serverList)
        {
            m_log.Debug($">> [scanScheduleId]={scanScheduleId};");
            serverList = new List<string>();
            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(error = _GetServerTuidListByScanScheduleId(scanScheduleId, out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        // The direct cast requires ServerGuid to be a non-null string column; a
                        // DBNull value throws InvalidCastException.
                        serverList.Add((string)row[COL_SERVER_GUID]);
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// The caller builds scanScheduleIdTable; it is bulk-inserted into a temp table whose
        /// single column is named ScanScheduleId, so its layout must match that column. No matching
        /// rows gives ErrorSQLNoRowFound.
        /// </summary>
        public CMEFErrorCode GetServerInfoListByScanScheduleIdList(DataTable scanScheduleIdTable, out List<ParmDictionary> serverInfoDictList)
        {
            m_log.Debug($">>");
            serverInfoDictList = new List<ParmDictionary>();
            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(error = _GetServerInfoListByScanScheduleIdList(scanScheduleIdTable, out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            serverInfoDictList.Add(ParseServerInfo(row));
                        }
                    }
                    else
                    {
                        error = CMEFErrorCode.ErrorSQLNoRowFound;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Lists server guids returned by the unregistered-server procedure, which takes no
        /// parameters; an empty result is an empty list with the success code.
        /// </summary>
        public CMEFErrorCode GetUnregisteredServerTuidList(out List<string> serverList)
        {
            m_log.Debug($">>");
            serverList = new List<string>();
            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(error = _GetUnregisteredServerTuidList(out DataTable dt)))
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
            return error;
        }

        /// <summary>
        /// The ids are found through serverGuidTable, which is bulk-inserted into a temp table with
        /// one ServerGuid column; an empty result is returned as an empty list with the success
        /// code.
        /// </summary>
        public CMEFErrorCode GetScanScheduleIdListByServerTuidList(
            DataTable serverGuidTable,
            List<string> serverTuidList,
            out List<long> scanScheduleIdList)
        {
            m_log.Debug($">>");
            scanScheduleIdList = new List<long>();
            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(
                error = _GetScanScheduleIdListByServerTuidList(serverGuidTable, out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The cast to long requires the procedure to return ScanScheduleId as a
                        // bigint.
                        scanScheduleIdList.Add((long) dr[COL_SCAN_SCHEDULE_ID]);
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Takes the agent count from the first cell of the first row; with no rows the count stays
        /// 0 and the helper's code is returned.
        /// </summary>
        public CMEFErrorCode GetAgentCountByScanScheduleId(long scanScheduleId, out int agentCount)
        {
            m_log.Debug($">> [scanScheduleId]={scanScheduleId};");
            agentCount = 0;
            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(error = _GetAgentCountByScanScheduleId(scanScheduleId, out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        agentCount = (int) dt.Rows[0][0];
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Returns only the AgentGuid column of each row that the agent-list procedure returns for
        /// the schedule.
        /// </summary>
        public CMEFErrorCode GetAgentGuidListByScanScheduleId(long scanScheduleId, out List<string> agentGuidList)
        {
            m_log.Debug($">> [scanScheduleId]={scanScheduleId};");
            agentGuidList = new List<string>();
            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(error = _GetAgentGuidListByScanScheduleId(scanScheduleId, out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        agentGuidList.Add((string) row[COL_AGENT_GUID]);
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Runs the same procedure as GetAgentGuidListByScanScheduleId, but keeps three columns per
        /// row through ParseAgentInfo, keyed by the column names rather than by camelCase keys.
        /// </summary>
        public CMEFErrorCode GetAgentListByScanScheduleId(long scanScheduleId, out List<ParmDictionary> agentDicList)
        {
            m_log.Debug($">> [scanScheduleId]={scanScheduleId};");
            agentDicList = new List<ParmDictionary>();
            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(error = _GetAgentGuidListByScanScheduleId(scanScheduleId, out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    foreach (DataRow row in dt.Rows)
                    {
                        agentDicList.Add(ParseAgentInfo(row));
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Thin wrapper: the affected row count comes from ExecuteNonQuery, so a caller can detect
        /// that no row matched the id and account.
        /// </summary>
        public CMEFErrorCode SetScanScheduleStatusByScanScheduleId(TMCM_UserInfo userInfo, long scanScheduleId, int status,
            out int iAffectedRowCount)
        {
            m_log.Debug($">> [scanScheduleId]={scanScheduleId}");
            return _SetScanScheduleStatusByScanScheduleId(userInfo, scanScheduleId, status,
                out iAffectedRowCount);
        }

        /// <summary>
        /// Only the recognized keys in updatedKVP are forwarded; see
        /// _SetScanSchedule4CmJobByScanScheduleId for the key-to-parameter mapping.
        /// ParmDictionary.ToString is only used for the log line.
        /// </summary>
        public CMEFErrorCode SetScanSchedule4CmJobByScanScheduleId(string cmAccountGuid, long scanScheduleId,
            ParmDictionary updatedKVP)
        {
            m_log.Debug($">> [scanScheduleId={scanScheduleId}][updatedKVP={updatedKVP.ToString()}]");
            return _SetScanSchedule4CmJobByScanScheduleId(cmAccountGuid, scanScheduleId, updatedKVP);
        }

        /// <summary>
        /// Inserts a schedule and returns the stored row parsed by ParseScanSchedule, so
        /// scanScheduleInsertedInfo carries database-assigned values such as scanScheduleId. If the
        /// procedure returns no row the result is ErrorSQLNoRowFound even though the insert call
        /// itself succeeded.
        /// </summary>
        public CMEFErrorCode CreateScanSchedule(TMCM_UserInfo userInfo, string scanScheduleGuid, string cmJobGuid,
            string cmCronExpression, string name,
            int userTimezone, string scanCriteria, int repeatType, string repeatValue, int endpointType,
            int startDate, int endDate, int scanType, long criteriaId, int status, int timeout, out ParmDictionary scanScheduleInsertedInfo)
        {
            m_log.Debug($">> [CMAccountGuid]={userInfo.userGuid},[Name]={name}");
            scanScheduleInsertedInfo = new ParmDictionary();

            CMEFErrorCode error;
            if (CMEFErrorResult.IsSucceed(error = _CreateScanSchedule(userInfo, scanScheduleGuid, cmJobGuid, 
                cmCronExpression, name, userTimezone, scanCriteria, repeatType, repeatValue, endpointType, startDate, endDate, scanType, criteriaId, status, timeout, out DataTable dt)))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        scanScheduleInsertedInfo = ParseScanSchedule(dt.Rows[0]);
                    }
                    else
                    {
                        error = CMEFErrorCode.ErrorSQLNoRowFound;
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Copies every row of dt into the agent-link table in one BulkInsert call; dt is passed by
        /// ref but is not reassigned here.
        /// </summary>
        public CMEFErrorCode CreateBulkAgentGuidScanSchedule(ref DataTable dt)
        {
            m_log.Debug($">>");

            return BulkInsert(TABLE_AGENT_GUID_SCAN_SCHEDULE, dt);
        }

        /// <summary>
        /// Same as CreateBulkAgentGuidScanSchedule, but the rows go to the server-link table.
        /// </summary>
        public CMEFErrorCode CreateBulkServerTuidScanSchedule(ref DataTable dt)
        {
            m_log.Debug($">>");

            return BulkInsert(TABLE_SERVER_GUID_SCAN_SCHEDULE, dt);
        }

        /// <summary>
        /// Deletes the listed schedules for the user's account and returns the rows the procedure
        /// reports as deleted, parsed like any schedule row. The count equals the number of
        /// returned rows, and zero rows gives ErrorSQLNoRowFound. Any exception, including a parse
        /// cast failure, is rethrown as a BaseApiError with InternalServerError and the original as
        /// the inner exception.
        /// </summary>
        public CMEFErrorCode DeleteScanScheduleByIds(TMCM_UserInfo userInfo, List<long> scanScheduleIds, out int deletedRowsCnt, out List<ParmDictionary> scanScheduleDicList)
        {
            m_log.Debug($">> [CMAccountGuid]={userInfo.userGuid}, [scanScheduleIds]={scanScheduleIds}");
            deletedRowsCnt = 0;
            try
            {
                scanScheduleDicList = new List<ParmDictionary>();
                // The ids are sent as one comma-separated string, so the list 7, 9 becomes "7,9"
                // and an empty list becomes an empty string.
                var deleteStr =
                    string.Join(@",",
                        scanScheduleIds.Select<long, long>(x => Convert.ToInt64(x)));

                CMEFErrorCode error;
                if (CMEFErrorResult.IsSucceed(error = _DeleteScanScheduleByIds(userInfo, deleteStr,
                        out DataTable dt)))
                {
                    using (dt)
                    {
                        m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                scanScheduleDicList.Add(ParseScanSchedule(row));
                            }

                            deletedRowsCnt = dt.Rows.Count;
                        }
                        else
                        {
                            error = CMEFErrorCode.ErrorSQLNoRowFound;
                        }
                    }
                }
                return error;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.InternalServerError, "Failed to delete scan summary", e);
            }
        }

        /// <summary>
        /// Deletes by id list without an account filter. The deleted count is the number of rows in
        /// the returned table, and the helper's error code is returned whether or not any row came
        /// back.
        /// </summary>
        public CMEFErrorCode DeleteScanScheduleByDeleteKVP(List<long> scanScheduleIds,
            ParmDictionary deleteKVP, out int deletedRowsCnt)
        {
            m_log.Debug($">> [scanScheduleIds]={scanScheduleIds}");
            try
            {
                var error = _DeleteScanScheduleByDeleteKVP(scanScheduleIds, deleteKVP, out DataTable dt);
                using (dt)
                {
                    // If the helper returns no table, reading Rows throws here, and the catch
                    // turns that into a BaseApiError.
                    deletedRowsCnt = dt.Rows.Count;
                }
                return error;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.InternalServerError, "Failed to delete scan schedule",
                    e);
            }
        }

        /// <summary>
        /// Purges data tied to one unregistered server guid. The deleted count is read from the
        /// first cell, so the procedure must return at least one row; otherwise the indexer throws
        /// and the catch rethrows a BaseApiError.
        /// </summary>
        public CMEFErrorCode PurgeScanScheduleByPurgeKVP(string unregisteredServerTuid, ParmDictionary purgeKVP, out int deletedRowsCnt)
        {
            m_log.Debug($">> [unregisteredServerTuid]={unregisteredServerTuid}");
            try
            {
                var error = _PurgeScanScheduleByPurgeKVP(unregisteredServerTuid, purgeKVP, out DataTable dt);
                using (dt)
                {
                    deletedRowsCnt = (int)dt.Rows[0][0];
                }
                return error;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.InternalServerError, "Failed to purge scan schedule",
                    e);
            }
        }

        #endregion Parse

        #region dBase Access

        /// <summary>
        /// Each queued entry is a name, SqlDbType and value triple. The guid is sent as Char, the
        /// scan types as the comma-separated string built by the caller, and offset and limit as
        /// given.
        /// </summary>
        private CMEFErrorCode _GetScanScheduleListByUserGuid(string cmAccountGuid, string scanTypes, int offset, int limit, out DataTable dt)
        {
            m_log.Debug($">> [userGuid]={cmAccountGuid};[scanTypes]={scanTypes};[offset]={offset};[limit]={limit};");
            var param = new Queue();
            param.Enqueue(new object[] { @"@CMAccountGuid", SqlDbType.Char, cmAccountGuid });
            param.Enqueue(new object[] { @"@ScanTypeList", SqlDbType.NVarChar, scanTypes});
            param.Enqueue(new object[] { @"@Offset", SqlDbType.Int, offset});
            param.Enqueue(new object[] { @"@Limit", SqlDbType.Int, limit});

            return ExecuteReader(SP_SCANSCHEDULE_GET_ROWS, true, param, out dt);
        }

        private CMEFErrorCode _GetScanScheduleListByQueryKVP(string cmAccountGuid, ParmDictionary queryKVP, out DataTable dt)
        {
            m_log.Debug($">> [userGuid]={cmAccountGuid};");

            var param = new Queue();
            param.Enqueue(new object[] { @"@CMAccountGuid", SqlDbType.Char, cmAccountGuid });
            if (queryKVP.ContainsKey("scanTypeIntList"))
            {
                var scanTypeList = queryKVP.GetIntList("scanTypeIntList");
                // The ints are joined as they are, so a scanTypeIntList of 2 and 4 becomes "2,4",
                // the same form the user-guid path builds from enum values.
                var scanTypes = string.Join(@",", scanTypeList.Select(x => x));
                param.Enqueue(new object[] { @"@ScanTypeList", SqlDbType.NVarChar, scanTypes });
            }

            if (queryKVP.ContainsKey("scanScheduleId"))
            {
                var scanScheduleId = queryKVP.GetLong("scanScheduleId");
                param.Enqueue(new object[] { @"@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });
            }

            if (queryKVP.ContainsKey("isShowAllCriteria"))
            {
                // The int stored under isShowAllCriteria is sent as a Bit, so 0 is false and any
                // other value is true.
                param.Enqueue(new object[]
                    {@"@ShowAllCriteria", SqlDbType.Bit, queryKVP.GetInt("isShowAllCriteria")});
            }

            if (queryKVP.ContainsKey("FilterType"))
            {
                var filterType = queryKVP.GetInt("FilterType");
                param.Enqueue(new object[] { @"@FilterType", SqlDbType.Int, filterType });
            }

            if (queryKVP.ContainsKey("FilterValue"))
            {
                var filterValue = queryKVP.GetString("FilterValue");
                param.Enqueue(new object[] { @"@FilterValue", SqlDbType.NVarChar, filterValue });
            }

            // Paging defaults apply when a key is absent: with neither key present the procedure
            // receives offset 0 and limit 1.
            var offset = queryKVP.ContainsKey("offset") ? queryKVP.GetInt("offset") : 0;
            var limit = queryKVP.ContainsKey("limit") ? queryKVP.GetInt("limit") : 1;
            param.Enqueue(new object[] { @"@Offset", SqlDbType.Int, offset });
            param.Enqueue(new object[] { @"@Limit", SqlDbType.Int, limit });

            return ExecuteReader(SP_SCANSCHEDULE_GET_ROWS, true, param, out dt);
        }

        /// <summary>
        /// Builds the same optional filter parameters as _GetScanScheduleListByQueryKVP except
        /// isShowAllCriteria and paging, so counts are taken over all matching rows rather than one
        /// page.
        /// </summary>
        private CMEFErrorCode _GetScanScheduleCountByQueryKVP(string cmAccountGuid, ParmDictionary queryKVP, out DataTable dt)
        {
            m_log.Debug($">> [userGuid]={cmAccountGuid};");

            var param = new Queue();
            param.Enqueue(new object[] { @"@CMAccountGuid", SqlDbType.Char, cmAccountGuid });
            if (queryKVP.ContainsKey("scanTypeIntList"))
            {
                var scanTypeList = queryKVP.GetIntList("scanTypeIntList");
                var scanTypes = string.Join(@",", scanTypeList.Select(x => x));
                param.Enqueue(new object[] {@"@ScanTypeList", SqlDbType.NVarChar, scanTypes});
            }

            if (queryKVP.ContainsKey("scanScheduleId"))
            {
                var scanScheduleId = queryKVP.GetLong("scanScheduleId");
                param.Enqueue(new object[] {@"@ScanScheduleId", SqlDbType.BigInt, scanScheduleId});
            }

            if (queryKVP.ContainsKey("FilterType"))
            {
                var filterType = queryKVP.GetInt("FilterType");
                param.Enqueue(new object[] { @"@FilterType", SqlDbType.Int, filterType });
            }

            if (queryKVP.ContainsKey("FilterValue"))
            {
                var filterValue = queryKVP.GetString("FilterValue");
                param.Enqueue(new object[] { @"@FilterValue", SqlDbType.NVarChar, filterValue });
            }

            return ExecuteReader(SP_SCANSCHEDULE_GET_ROWS_CNT, true, param, out dt);
        }

        /// <summary>
        /// Sends only the account guid and the comma-separated scan types to the count procedure.
        /// </summary>
        private CMEFErrorCode _GetScanScheduleCountByUserGuid(string cmAccountGuid, string scanTypes,out DataTable dt)
        {
            m_log.Debug($">> [CMAccountGuid]={cmAccountGuid};");
            var param = new Queue();
            param.Enqueue(new object[] { @"@CMAccountGuid", SqlDbType.Char, cmAccountGuid });
            param.Enqueue(new object[] { @"@ScanTypeList", SqlDbType.NVarChar, scanTypes });

            return ExecuteReader(SP_SCANSCHEDULE_GET_ROWS_CNT, true, param, out dt);
        }

        /// <summary>
        /// Both parameters go as Char; the job guid is matched within the given account.
        /// </summary>
        private CMEFErrorCode _GetScanScheduleByCmJobGuid(string cmJobGuid, string cmAccountGuid, out DataTable dt)
        {
            m_log.Debug($">> [cmJobGuid={cmJobGuid}]");
            var param = new Queue();
            param.Enqueue(new object[] { @"@CmJobGuid", SqlDbType.Char, cmJobGuid });
            param.Enqueue(new object[] { @"@CMAccountGuid", SqlDbType.Char, cmAccountGuid });
            return ExecuteReader(SP_SCANSCHEDULE_GET_ROW_BY_CMJOBGUID, true, param, out dt);
        }

        /// <summary>
        /// The account guid is sent with the id, so an id that belongs to another account returns
        /// no row.
        /// </summary>
        private CMEFErrorCode _GetScanScheduleByScanScheduleId(long scanScheduleId, string cmAccountGuid, out DataTable dt)
        {
            m_log.Debug($">> [scanScheduleId={scanScheduleId}]");
            var param = new Queue();

            param.Enqueue(new object[] { @"@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });
            param.Enqueue(new object[] { @"@CMAccountGuid", SqlDbType.Char, cmAccountGuid });
            return ExecuteReader(SP_SCANSCHEDULE_GET_ROW_BY_SCAN_SCHEDULE_ID, true, param, out dt);
        }

        /// <summary>
        /// Parameters are queued in a fixed order under explicit names. Several int arguments are
        /// declared as SmallInt, so values outside -32768..32767 cannot be stored as those
        /// parameters.
        /// </summary>
        private CMEFErrorCode _CreateScanSchedule(TMCM_UserInfo userInfo, string scanScheduleGuid, string cmJobGuid, string cmCronExpression, string name, int userTimezone, string scanCriteria,
            int repeatType, string repeatValue, int endpointType, int startDate, int endDate, int scanType, long criteriaId, int status, int timeout, out DataTable dt)
        {
            m_log.Debug($">> [CMAccountGuid]={userInfo.userGuid},[Name]={name}");
            var param = new Queue();
            // new Guid throws FormatException for a malformed string, and ArgumentNullException
            // for null, before any database call is made.
            param.Enqueue(new object[] { @"@ScanScheduleGuid", SqlDbType.UniqueIdentifier, new Guid(scanScheduleGuid) });
            param.Enqueue(new object[] { @"@CMJobGuid", SqlDbType.Char, cmJobGuid });
            param.Enqueue(new object[] { @"@CMCronExpression", SqlDbType.VarChar, cmCronExpression });
            //新版Console scanCriteria已失效
            param.Enqueue(new object[] { @"@CriteriaId", SqlDbType.BigInt, criteriaId });
            param.Enqueue(new object[] { @"@Name", SqlDbType.NVarChar, name });
            param.Enqueue(new object[] { @"@UserTimezone", SqlDbType.SmallInt, userTimezone });
            param.Enqueue(new object[] { @"@Status", SqlDbType.SmallInt, status });
            param.Enqueue(new object[] { @"@RepeatType", SqlDbType.SmallInt, repeatType });
            param.Enqueue(new object[] { @"@RepeatValue", SqlDbType.NVarChar, repeatValue });
            param.Enqueue(new object[] { @"@EndpointType", SqlDbType.SmallInt, endpointType });
            param.Enqueue(new object[] { @"@StartDate", SqlDbType.Int, startDate });
            param.Enqueue(new object[] { @"@EndDate", SqlDbType.Int, endDate });
            param.Enqueue(new object[] { @"@ScanType", SqlDbType.SmallInt, scanType });
            param.Enqueue(new object[] { @"@Timeout", SqlDbType.SmallInt, timeout });
            // The owner columns come from userInfo, not from separate arguments, so the caller's
            // identity sets both account guid and account name.
            param.Enqueue(new object[] { @"@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });
            param.Enqueue(new object[] { @"@CMAccountName", SqlDbType.NVarChar, userInfo.username });
            return ExecuteReader(SP_SCANSCHEDULE_CREATE_ROW, true, param, out dt);
        }

        /// <summary>
        /// Despite the out parameter's name, callers read the deleted schedule rows from this
        /// table, not a count.
        /// </summary>
        private CMEFErrorCode _DeleteScanScheduleByIds(TMCM_UserInfo userInfo, string csvScanScheduleIds, out DataTable deletedRowsCntDt)
        {
            m_log.Debug($">> [csvScanScheduleIds]={csvScanScheduleIds}");
            var param = new Queue();
            param.Enqueue(new object[] { @"@CsvScanScheduleIds", SqlDbType.NVarChar, csvScanScheduleIds });
            param.Enqueue(new object[] { @"@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });
            return ExecuteReader(SP_SCANSCHEDULE_DELETE_ROWS_BY_IDS, true, param, out deletedRowsCntDt);
        }

        /// <summary>
        /// Sends only the comma-separated id list, in the same form as DeleteScanScheduleByIds, so
        /// no account scoping is applied here.
        /// </summary>
        private CMEFErrorCode _DeleteScanScheduleByDeleteKVP(List<long> scanScheduleIdList, ParmDictionary deleteKVP, out DataTable deletedRowsCntDt)
        {
            m_log.Debug($">>");
            var param = new Queue();

            var deleteStr =
                string.Join(@",",
                    scanScheduleIdList.Select<long, long>(x => Convert.ToInt64(x)));
            param.Enqueue(new object[] { @"@CsvScanScheduleIds", SqlDbType.NVarChar, deleteStr });

            return ExecuteReader(SP_SCANSCHEDULE_DELETE_ROWS_BY_IDS, true, param, out deletedRowsCntDt);
        }

        /// <summary>
        /// Sends only the server guid as Char; the procedure decides what is purged and returns the
        /// count read by the caller.
        /// </summary>
        private CMEFErrorCode _PurgeScanScheduleByPurgeKVP(string unregisteredServerTuid, ParmDictionary purgeKVP, out DataTable deletedRowsCntDt)
        {
            m_log.Debug($">>");
            var param = new Queue();

            param.Enqueue(new object[] { @"@UnregisteredServerTuid", SqlDbType.Char, unregisteredServerTuid });

            return ExecuteReader(SP_SCANSCHEDULE_PURGE_DATA, true, param, out deletedRowsCntDt);
        }

        /// <summary>
        /// Uses the ExecuteNonQuery overload that reports affected rows; the status is sent as Int
        /// here while the other update path sends it as SmallInt.
        /// </summary>
        private CMEFErrorCode _SetScanScheduleStatusByScanScheduleId(TMCM_UserInfo userInfo, long scanScheduleId, int status, out int iAffectedRowCount)
        {
            m_log.Debug($">> [scanScheduleId]={scanScheduleId},[status]={status}");
            var param = new Queue();

            param.Enqueue(new object[] { @"@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });
            param.Enqueue(new object[] { @"@Status", SqlDbType.Int, status });
            param.Enqueue(new object[] { @"@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });


            return ExecuteNonQuery(SP_SCANSCHEDULE_UPDATE_STATUS_BY_ID, true, param, out iAffectedRowCount);
        }

        private CMEFErrorCode _SetScanSchedule4CmJobByScanScheduleId(string cmAccountGuid, long scanScheduleId, ParmDictionary updatedKVP)
        {
            m_log.Debug($">> [scanScheduleId]={scanScheduleId},[updatedKVP={updatedKVP.ToString()}]");
            var param = new Queue();

            param.Enqueue(new object[] { @"@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });
            param.Enqueue(new object[] { @"@CMAccountGuid", SqlDbType.Char, cmAccountGuid });

            if (updatedKVP.ContainsKey(@"cmJobGuid"))
            {
                param.Enqueue(new object[] { @"@CMJobGuid", SqlDbType.Char, updatedKVP.GetString(@"cmJobGuid") });
            }

            if (updatedKVP.ContainsKey(@"cmJobStatus"))
            {
                param.Enqueue(new object[] { @"@CmJobStatus", SqlDbType.Int, updatedKVP.GetInt(@"cmJobStatus")});
            }


            if (updatedKVP.ContainsKey(@"status"))
            {
                param.Enqueue(new object[] { @"@Status", SqlDbType.SmallInt, updatedKVP.GetShort(@"status")});
            }

            return ExecuteNonQuery(SP_SCANSCHEDULE_UPDATE_4_CM_JOB_BY_ID, true, param);
        }

        private CMEFErrorCode _GetServerTuidListByScanScheduleId(long scanScheduleId, out DataTable dt)
        {
            m_log.Debug($">> [scanScheduleId]={scanScheduleId};");
            var param = new Queue();
            param.Enqueue(new object[] { @"@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });

            return ExecuteReader(SP_SCANSCHEDULE_GET_SERVER_LIST_BY_SCAN_SCHEDULE_ID, true, param, out dt);
        }

        /// <summary>
        /// Loads the id table into a new temp table, runs the procedure with that table's name,
        /// then drops it. dt stays null if creating the table or the bulk insert fails, and the
        /// failing step's code is returned.
        /// </summary>
        private CMEFErrorCode _GetServerInfoListByScanScheduleIdList(DataTable scanScheduleIdTable, out DataTable dt)
        {
            m_log.Debug($">>");
            dt = null;
            CMEFErrorCode error;

            if (CMEFErrorResult.IsSucceed(
                error = CreateTempTable(out var tempTableName, new List<string[]>
                {
                    new string[] {COL_SCAN_SCHEDULE_ID, @"CHAR(36)"},
                })))
            {
                // The bulk insert must finish before the procedure runs, because the procedure
                // reads the rows from the temp table named in @TempTableName.
                if (CMEFErrorResult.IsSucceed(error = BulkInsert(tempTableName, scanScheduleIdTable)))
                {
                    var param = new Queue();
                    param.Enqueue(new object[] { @"@TempTableName", SqlDbType.NVarChar, tempTableName });
                    error = ExecuteReader(SP_SCANSCHEDULE_GET_SERVER_INFO_LIST_BY_SCAN_SCHEDULE_ID_LIST, true,
                        param, out dt);
                }

                // The drop runs whether the insert and query succeeded or not, but only when the
                // table was actually created.
                DropTempTable(tempTableName);
            }

            return error;
        }

        /// <summary>
        /// Uses the ExecuteReader overload without a parameter queue, since this procedure takes no
        /// arguments.
        /// </summary>
        private CMEFErrorCode _GetUnregisteredServerTuidList(out DataTable dt)
        {
            m_log.Debug($">>");

            return ExecuteReader(SP_SCANSCHEDULE_GET_UNREGISTERED_SERVER_LIST, true, out dt);
        }

        /// <summary>
        /// Same create, bulk insert, query and drop sequence as
        /// _GetServerInfoListByScanScheduleIdList, with a ServerGuid column instead of
        /// ScanScheduleId.
        /// </summary>
        private CMEFErrorCode _GetScanScheduleIdListByServerTuidList(DataTable serverGuidTable, out DataTable dt)
        {
            m_log.Debug($">>");
            dt = null;
            CMEFErrorCode error;

            if (CMEFErrorResult.IsSucceed(
                error = CreateTempTable(out var tempTableName, new List<string[]>
                {
                    new string[] {COL_SERVER_GUID, @"CHAR(36)"},
                })))
            {
                if (CMEFErrorResult.IsSucceed(error = BulkInsert(tempTableName, serverGuidTable)))
                {
                    var param = new Queue();
                    param.Enqueue(new object[] { @"@TempTableName", SqlDbType.NVarChar, tempTableName });
                    error = ExecuteReader(SP_SCANSCHEDULE_GET_SCAN_SCHEDULE_ID_LIST, true, param, out dt);
                }

                DropTempTable(tempTableName);
            }

            return error;
        }

        /// <summary>
        /// Shared by GetAgentGuidListByScanScheduleId and GetAgentListByScanScheduleId, which
        /// differ only in how many columns of each row they keep.
        /// </summary>
        private CMEFErrorCode _GetAgentGuidListByScanScheduleId(long scanScheduleId, out DataTable dt)
        {
            m_log.Debug($">> [scanScheduleId]={scanScheduleId};");
            var param = new Queue();
            param.Enqueue(new object[] { @"@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });

            return ExecuteReader(SP_SCANSCHEDULE_GET_AGENT_LIST_BY_SCAN_SCHEDULE_ID, true, param, out dt);
        }

        /// <summary>
        /// The count procedure must return the count as an int in the first cell, since the caller
        /// casts it directly.
        /// </summary>
        private CMEFErrorCode _GetAgentCountByScanScheduleId(long scanScheduleId, out DataTable dt)
        {
            m_log.Debug($">> [scanScheduleId]={scanScheduleId};");
            var param = new Queue();
            param.Enqueue(new object[] { @"@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });

            return ExecuteReader(SP_SCANSCHEDULE_GET_AGENT_COUNT_BY_SCAN_SCHEDULE_ID, true, param, out dt);
        }

        #endregion dBase Access

        #region Private Method

        /// <summary>
        /// Turns one schedule row into a dictionary with camelCase keys. Core columns are cast
        /// directly and must be present and non-null with the exact CLR types used here, such as
        /// short for the SmallInt columns. Optional columns are read only when the result set has
        /// them, so different procedures can share this parser. Nullable values fall back to -1 or
        /// an empty string.
        /// </summary>
        private ParmDictionary ParseScanSchedule(DataRow row)
        {
            ParmDictionary rowKVP = new ParmDictionary();
            rowKVP.SetLong(@"scanScheduleId", (long)row[COL_SCAN_SCHEDULE_ID]);
            // The guid column must arrive as a uniqueidentifier; it is stored as its default
            // string form.
            rowKVP.SetString(@"scanScheduleGuid", ((Guid)row[COL_SCAN_SCHEDULE_GUID]).ToString());
            // Checking the column first lets rows from procedures that do not return the job
            // columns parse without an exception.
            if (row.Table.Columns.Contains(COL_CM_JOB_GUID))
            {
                rowKVP.SetString(@"cmJobGuid", (string)row[COL_CM_JOB_GUID]);
            }

            if (row.Table.Columns.Contains(COL_CM_CRON_EXPRESSION))
            {
                rowKVP.SetString(@"cmCronExpression", (string)row[COL_CM_CRON_EXPRESSION]);
            }
            // A null criteria id is stored as -1, so callers test for -1 rather than for a missing
            // key; for example a DBNull CriteriaId gives criteriaId -1.
            rowKVP.SetLong(@"criteriaId", 
                !DBNull.Value.Equals(row[COL_CRITERIA_ID]) ? (long)row[COL_CRITERIA_ID] : -1L);
            rowKVP.SetString(@"name", (string)row[COL_NAME]);
            // SmallInt columns arrive as short and must be unboxed as short before widening to
            // int; unboxing them directly as int would throw InvalidCastException.
            rowKVP.SetInt(@"userTimezone", (short)row[COL_USER_TIMEZONE]);
            rowKVP.SetInt(@"status", (short)row[COL_STATUS]);
            rowKVP.SetInt(@"repeatType", (short)row[COL_REPEAT_TYPE]);
            rowKVP.SetString(@"repeatValue", (string)row[COL_REPEAT_VALUE]);
            rowKVP.SetInt(@"endpointType", (short)row[COL_ENDPOINT_TYPE]);
            rowKVP.SetInt(@"startDate", (int)row[COL_START_DATE]);
            rowKVP.SetInt(@"endDate", (int)row[COL_END_DATE]);
            rowKVP.SetInt(@"scanType", (short)row[COL_SCAN_TYPE]);
            // AgentCount is only present in some result sets; when present it must be a non-null
            // int.
            if (row.Table.Columns.Contains(@"AgentCount"))
            {
                rowKVP.SetInt(@"agentCount", (int)row[@"AgentCount"]);
            }
            // CriteriaName is the marker for the nested criteria entity, and once it is present
            // CriteriaId and CriteriaContent must also be columns of the row. A row with null
            // criteria values yields criteriaId -1 and empty name and content.
            if (row.Table.Columns.Contains(@"CriteriaName") )
            {
                ParmDictionary downloadCriteriaKVP = new ParmDictionary();
                downloadCriteriaKVP.SetLong(@"criteriaId", 
                    !DBNull.Value.Equals(row[COL_CRITERIA_ID]) ? (long)row[COL_CRITERIA_ID] : -1L);
                downloadCriteriaKVP.SetString(@"criteriaName",
                    !DBNull.Value.Equals(row[@"CriteriaName"]) ? (string)row[@"CriteriaName"] : string.Empty);
                downloadCriteriaKVP.SetString(@"criteriaContent",
                    !DBNull.Value.Equals(row[@"CriteriaContent"]) ? (string) row[@"CriteriaContent"] : string.Empty);
                rowKVP.SetParmDictionary(@"scanCriteriaEntity", downloadCriteriaKVP);
            }
            // ScanSummaryId marks the latest-summary columns, which must then all be present. Each
            // null value falls back to -1, or to an empty string for the guid, so a schedule that
            // has never run gets a summary entity of -1 values instead of no entity.
            if (row.Table.Columns.Contains(@"ScanSummaryId"))
            {
                ParmDictionary latestScanSummaryKVP = new ParmDictionary();
                latestScanSummaryKVP.SetLong(@"scanSummaryId",
                    !DBNull.Value.Equals(row[@"ScanSummaryId"]) ? (long)row[@"ScanSummaryId"] : -1L);
                latestScanSummaryKVP.SetString(@"scanSummaryGuid",
                    !DBNull.Value.Equals(row[@"ScanSummaryGuid"]) ? ((Guid)row[@"ScanSummaryGuid"]).ToString() : string.Empty);
                // The summary status is read from its own column, separate from the schedule's
                // Status column, and is stored as a short with -1 for null.
                latestScanSummaryKVP.SetShort(@"status",
                    !DBNull.Value.Equals(row[COL_SCAN_SUMMARY_STATUS]) ? (short)row[COL_SCAN_SUMMARY_STATUS] : (short)-1);
                // The RiskCount column is exposed to callers under the key matchedAgentCount.
                latestScanSummaryKVP.SetInt(@"matchedAgentCount",
                    !DBNull.Value.Equals(row[@"RiskCount"]) ? (int)row[@"RiskCount"] : -1);
                latestScanSummaryKVP.SetInt(@"submitTime",
                    !DBNull.Value.Equals(row[@"SubmitTime"]) ?  (int)row[@"SubmitTime"] : -1);
                latestScanSummaryKVP.SetInt(@"finishTime",
                    !DBNull.Value.Equals(row[@"FinishTime"]) ? (int)row[@"FinishTime"] : -1);

                rowKVP.SetParmDictionary(@"latestScanSummaryEntity", latestScanSummaryKVP);
            }
            // The account name column, when returned, is exposed under the key creator.
            if (row.Table.Columns.Contains(COL_CM_ACCOUNT_NAME))
            {
                rowKVP.SetString(@"creator", (string)row[COL_CM_ACCOUNT_NAME]);
            }
            return rowKVP;
        }

        /// <summary>
        /// Unlike ParseScanSchedule, the dictionary keys are the column names themselves, for
        /// example "ScanScheduleId" rather than "scanScheduleId", so consumers must use those
        /// names. ServerListId must be an int and ScanScheduleId a bigint.
        /// </summary>
        private ParmDictionary ParseAgentInfo(DataRow row)
        {
            ParmDictionary rowKVP = new ParmDictionary();
            rowKVP.SetLong(COL_SCAN_SCHEDULE_ID, (long)row[COL_SCAN_SCHEDULE_ID]);
            rowKVP.SetInt(COL_SERVERLIST_ID, (int)row[COL_SERVERLIST_ID]);
            rowKVP.SetString(COL_AGENT_GUID, (string)row[COL_AGENT_GUID]);

            return rowKVP;
        }

        /// <summary>
        /// Keys are again the column names; the schedule guid must be a uniqueidentifier and is
        /// stored as a string, while the server guid is already a string column.
        /// </summary>
        private ParmDictionary ParseServerInfo(DataRow row)
        {
            ParmDictionary rowKVP = new ParmDictionary();
            rowKVP.SetString(COL_SERVER_GUID, (string) row[COL_SERVER_GUID]);
            rowKVP.SetLong(COL_SCAN_SCHEDULE_ID, (long)row[COL_SCAN_SCHEDULE_ID]);
            rowKVP.SetString(COL_SCAN_SCHEDULE_GUID, ((Guid) row[COL_SCAN_SCHEDULE_GUID]).ToString());
            rowKVP.SetString(COL_NAME, (string) row[COL_NAME]);

            return rowKVP;
        }
        #endregion Private Method

    }
}
