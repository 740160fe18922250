/*
 * Wraps scan summary database access for the rest of the program. Most methods open a
 * ScanSummaryDao in a using block, make one DAO call that returns a CMEFErrorCode plus out data,
 * and turn a failed code into a BaseApiError, often after logging it. List-style reads treat
 * CMEFErrorCode.Sql_NoResult as a warning and return whatever the DAO placed in the out parameter,
 * while counts, lookups by list, updates, creates and deletes throw on any failure. Methods that
 * receive lists first copy them into one- or multi-column DataTables, which the DAO then takes as
 * table input. The shared state is the logger, a server utility used to resolve ServerListId
 * values, and a row cap read from configuration when an instance is built.
 */
using System;
using System.Collections.Generic;
using System.Data;

using log4net;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;
using Core.Common.CommonDefinition.Log;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.CommandUtil.MyDataTable;
using Core.Utility.CommandUtil.Util.Interface;

namespace Core.Utility.CommandUtil.Util
{
    /// <summary>
    /// A new ScanSummaryDao is created inside each call and disposed before the call returns, so no
    /// DAO instance outlives a method and calls on one instance share nothing but the three fields
    /// below.
    /// </summary>
    public class ScanSummaryUtil : Interface.IScanSummaryUtil
    {
        /// <summary>
        /// Shared by every method; messages beginning with "&gt;&gt;" mark entry, and those
        /// beginning with "&lt;&lt;" are written just before the method leaves by throwing or
        /// skipping.
        /// </summary>
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        /// Built once per instance and used only by CreateBulkServerTuidScanSummary, which calls it
        /// once per server to read that server's ServerListId.
        /// </summary>
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();

        // /Utility/CommandUtil/ScanSummaryUtil/SelectTopN
        private const string CATEGORY   = "/Utility/CommandUtil/ScanSummaryUtil/";

        /*
         * Don't show all scan summary in one time to GUI.
         */
        private const string KEY        = "SelectTopN";
        /// <summary>
        /// Evaluated in the field initializer, so a configured value that is not an integer makes
        /// Convert.ToInt32 throw FormatException while the object is being constructed. The text
        /// "1000" is passed as the third argument of GetDefaultConfig. Only
        /// GetScanSummaryByUserGuid and GetScanSummaryByUserGuidByQueryKVP send this cap to the
        /// DAO; the offset/limit methods use the caller's limit instead.
        /// </summary>
        private int m_defaultTopNLimit  = Convert.ToInt32(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig(CATEGORY, KEY, Convert.ToString(1000)));

        #region Interface IScanSummary
        /// <summary>
        /// Returns the user's scan summaries filtered by scan types and task types, capped at
        /// m_defaultTopNLimit rows. The five flags go straight to the DAO unchanged, in the same
        /// order, so their filtering effect lives in the DAO query.
        /// </summary>
        public List<ParmDictionary> GetScanSummaryByUserGuid(string userGuid, List<ScanType> scanTypeList, List<int> taskTypeList, bool onlyRecentData = true, bool isDesc = true, bool showPurgedData = true,bool shouldCheckUser = true)
        {
            m_log.Debug(">>");

            // This empty list is replaced by the DAO's out value before it is read, because an out
            // argument must be assigned by the callee.
            List<ParmDictionary> scanSummaryList = new List<ParmDictionary>();

            Guid userGuidResult = new Guid();
            // Only the format of the text is checked; the parsed Guid is not passed on, and the
            // DAO receives the original string, including any casing or braces the caller used.
            if (!Guid.TryParse(userGuid, out userGuidResult))
            {
                m_log.Error(string.Format("<< Invalid User Guid({0})", userGuid));
                throw new BaseApiError(CMEFErrorCode.InvalidUserGuid, string.Format("Invalid User Guid({0})", userGuid));
            }

            // The using block disposes the DAO on both the normal and the throwing path, so the
            // exception raised below still releases it.
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // The cap rides in the fourth position; with the value read from configuration at
                // 1000, at most 1000 summaries reach the GUI even if the user owns more.
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryListByUserGuid(userGuid, scanTypeList, taskTypeList, m_defaultTopNLimit, onlyRecentData, isDesc, showPurgedData, shouldCheckUser, out scanSummaryList);
                // Two outcomes are separated here: Sql_NoResult is an expected empty result, every
                // other failure code becomes a BaseApiError carrying that same code so callers can
                // map it.
                if (CMEFErrorResult.IsFailed(errCode) == true)
                {
                    if (errCode != CMEFErrorCode.Sql_NoResult)
                    {
                        m_log.Error(string.Format("<< [statusCode]={0}; Cannot get any scan summary from DB", errCode));
                        throw new BaseApiError(errCode, "Cannot get any scan summary from DB");
                    }
                    else
                    {
                        // The no-result case does not throw; execution falls through to the
                        // return, giving the caller the DAO's out list.
                        m_log.Warn (" [Code]=CMEF_E_SQL_NO_RESULT;[Msg]=There are no scan summary in DB.");
                    }
                }
            }

            // Callers should test for an empty list rather than catch an exception when the user
            // has no summaries.
            return scanSummaryList;
        }
        /// <summary>
        /// [2018/12/25] 根據不同queryKVP進行DB條件查詢
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="queryKVP"></param>
        /// <returns></returns>
        public List<ParmDictionary> GetScanSummaryByUserGuidByQueryKVP(string userGuid, ParmDictionary queryKVP)
        {
            m_log.Debug(">>");
            List<ParmDictionary> scanSummaryList;
            Guid userGuidResult = new Guid();
            // Same format-only check as in GetScanSummaryByUserGuid, but the failure is thrown
            // without a log line first.
            if (!Guid.TryParse(userGuid, out userGuidResult))
            {
                throw new BaseApiError(CMEFErrorCode.InvalidUserGuid, string.Format("Invalid User Guid({0})", userGuid));
            }

            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // The query key/value pairs are passed through untouched, so which keys are
                // honoured is decided entirely by the DAO; the config cap still limits the number
                // of rows.
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryListByUserGuidByQueryKVP(userGuid, m_defaultTopNLimit, queryKVP, out scanSummaryList);
                if (CMEFErrorResult.IsFailed(errCode) == true)
                {
                    if (errCode != CMEFErrorCode.Sql_NoResult)
                    {
                        throw new BaseApiError(errCode, "Cannot get any scan summary from DB");
                    }
                    else
                    {
                        m_log.Warn(" [Code]=CMEF_E_SQL_NO_RESULT;[Msg]=There are no scan summary in DB.");
                    }
                }
            }

            return scanSummaryList;
        }
        /// <summary>
        /// Looks up summaries tied to one scan schedule for the given account; the account GUID is
        /// not format-checked here, unlike the user GUID methods.
        /// </summary>
        public List<ParmDictionary> GetRunningScanSummaryListByScanScheduleId(string cmAccountGuid, Int64 scanScheduleId)
        {
            m_log.Debug(">>");
            List<ParmDictionary> result = new List<ParmDictionary>();

            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // Sql_NoResult here means no matching running rows, and the method returns the
                // DAO's out list instead of throwing.
                CMEFErrorCode errCode = ssSqlDao.GetRunningScanSummaryListByScanScheduleId(cmAccountGuid, scanScheduleId, out result);
                if (CMEFErrorResult.IsFailed(errCode) == true)
                {
                    if (errCode != CMEFErrorCode.Sql_NoResult)
                    {
                        m_log.Error(string.Format("<< SQL Exception - [statusCode]={0}; Cannot get any scan summary from DB", errCode));
                        throw new BaseApiError(errCode, "Cannot get any scan summary from DB");
                    }
                    else
                    {
                        m_log.Warn(" [Code]=CMEF_E_SQL_NO_RESULT; There are no scan schedule in DB.");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Paged variant: the caller's offset and limit replace the config cap, and isOffsetFetch
        /// is forwarded so the DAO decides whether paging applies at all.
        /// </summary>
        public List<ParmDictionary> GetScanSummaryWithServerTuidByUserGuid(string userGuid, List<ScanType> scanTypeList, bool isDesc, bool isOffsetFetch, int offset, int limit)
        {
            m_log.Debug(">>");
            List<ParmDictionary> scanSummaryList = new List<ParmDictionary>();

            Guid userGuidResult = new Guid();
            if (!Guid.TryParse(userGuid, out userGuidResult))
            {
                m_log.Error(string.Format("<< Invalid User Guid({0})", userGuid));
                throw new BaseApiError(CMEFErrorCode.InvalidUserGuid, string.Format("Invalid User Guid({0})", userGuid));
            }

            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // Arguments keep the public signature's order, so the isDesc flag and paging
                // values move to the DAO unchanged.
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryListWithServerTuidByUserGuid(userGuid, scanTypeList, isDesc, isOffsetFetch, offset, limit, out scanSummaryList);
                if (CMEFErrorResult.IsFailed(errCode) == true)
                {
                    if (errCode != CMEFErrorCode.Sql_NoResult)
                    {
                        m_log.Error(string.Format("<< SQL Exception - [statusCode]={0}; Cannot get any scan summary from DB", errCode));
                        throw new BaseApiError(errCode, "Cannot get any scan summary from DB");
                    }
                    else
                    {
                        m_log.Warn(" [Code]=CMEF_E_SQL_NO_RESULT; There are no scan summary in DB.");
                    }
                }
            }
            return scanSummaryList;
        }
        /// <summary>
        ///  [DB Query 條件搜尋 - 2018/12/17] API v2.x : 
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <param name="queryKVP"></param>
        /// <returns></returns>
        public List<ParmDictionary> GetScanSummaryWithServerTuidByQueryKVP(string userGuid, int offset, int limit, ParmDictionary queryKVP)
        {
            m_log.Debug(">>");
            // Left unassigned on purpose; the out parameter below guarantees it holds the DAO's
            // value before the return.
            List<ParmDictionary> scanSummaryList;

            Guid userGuidResult = new Guid();
            if (!Guid.TryParse(userGuid, out userGuidResult))
            {
                throw new BaseApiError(CMEFErrorCode.InvalidUserGuid, string.Format("Invalid User Guid({0})", userGuid));
            }

            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // Combines the caller's paging with query key/value filters; an invalid user GUID
                // has already thrown before this DAO is opened.
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryListWithServerTuidByQueryKVP(userGuid, offset, limit, queryKVP, out scanSummaryList);
                if (CMEFErrorResult.IsFailed(errCode) == true)
                {
                    if (errCode != CMEFErrorCode.Sql_NoResult)
                    {
                        throw new BaseApiError(errCode, "Cannot get any scan summary from DB");
                    }
                    else
                    {
                        m_log.Warn(" [Code]=CMEF_E_SQL_NO_RESULT; There are no scan summary in DB.");
                    }
                }
            }
            return scanSummaryList;
        }

        // Use for GET /scans API
        public List<ParmDictionary> GetScanSummaryListByQueryKVP(int offset, int limit, ParmDictionary queryKVP)
        {
            // Unlike the methods above, no user GUID is involved, so the query covers rows
            // selected only by queryKVP and the paging values.
            m_log.Debug(">>");
            List<ParmDictionary> scanSummaryList;

            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // Shares this DAO method with GetCompletedScanSummaryList, which reaches it with a
                // key/value set it builds itself.
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryListByQueryKVP(offset, limit, queryKVP, out scanSummaryList);
                if (CMEFErrorResult.IsFailed(errCode) == true)
                {
                    if (errCode != CMEFErrorCode.Sql_NoResult)
                    {
                        m_log.Error(string.Format("<< SQL Exception - [statusCode]={0}; Cannot get any scan summary from DB", errCode));
                        throw new BaseApiError(errCode, "Cannot get any scan summary from DB");
                    }
                    else
                    {
                        m_log.Warn("[Code]=CMEF_E_SQL_NO_RESULT; [Msg]=There are no scan summary in DB.");
                    }
                }
            }
            return scanSummaryList;
        }
        // Get complete scan summaries to send report, 20180312
        public List<ParmDictionary> GetCompletedScanSummaryList(int offset, int limit, string serverTuid)
        {
            // Used to gather finished summaries for one server, page by page; offset and limit are
            // passed through, so a caller loops by advancing offset until a short or empty page.
            m_log.Debug(">>");
            List<ParmDictionary> scanSummaryList;

            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // The DAO is opened before this dictionary is built; both exist only inside the
                // using block.
                ParmDictionary queryKVP = new ParmDictionary();
                // The status is stored as a short, so the DAO must read the "status" key as a
                // short value; ScanStatus.Complete is cast before storing.
                queryKVP.SetShort("status",(short)ScanStatus.Complete);
                queryKVP.SetString("serverTuid", serverTuid);
                // Same DAO query as GetScanSummaryListByQueryKVP, fed with exactly two filters:
                // the completed status and the given serverTuid.
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryListByQueryKVP(offset, limit, queryKVP, out scanSummaryList);
                if (CMEFErrorResult.IsFailed(errCode) == true)
                {
                    if (errCode != CMEFErrorCode.Sql_NoResult)
                    {
                        throw new BaseApiError(errCode, "Cannot get any scan summary from DB.");
                    }
                    else
                    {
                        m_log.Warn("There are no scan summary in DB.");
                    }
                }
            }
            return scanSummaryList;
        }
        /// <summary>
        /// Returns the IDs of summaries the DAO considers not complete; a caller can then fetch
        /// them in ranges with GetScanSummaryListByUncompleteStatus.
        /// </summary>
        public List<Int64> GetScanSummaryIdByUncompleteStatus()
        {
            m_log.Debug(">>");
            List<Int64> scanSummaryIdList;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // Takes no input; on Sql_NoResult the DAO's out list is returned and the caller
                // sees no pending work.
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryIdByUncompleteStatus(out scanSummaryIdList);
                if (CMEFErrorResult.IsFailed(errCode) == true)
                {
                    if (errCode != CMEFErrorCode.Sql_NoResult)
                    {
                        m_log.Error(string.Format("<< SQL Exception - [statusCode]={0};[Msg]=Failed to get uncomplete ServerGuidScanSummary id list", errCode));
                        throw new BaseApiError(errCode, "Failed to get uncomplete ServerGuidScanSummary id list");
                    }
                    else
                    {
                        m_log.Warn(" [Code]=CMEF_E_SQL_NO_RESULT;[Msg]=There are no scan summary in DB.");
                    }
                }
            }
            return scanSummaryIdList;
        }
        /// <summary>
        /// Reads the not-complete summaries whose IDs fall between the two bounds; whether the
        /// bounds are inclusive is decided by the DAO.
        /// </summary>
        public List<ParmDictionary> GetScanSummaryListByUncompleteStatus(long startScanSummaryId, long endScanSummaryId)
        {
            m_log.Debug(">>");
            List<ParmDictionary> scanSummaryList;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // Both bounds are passed unchanged, so a start greater than the end is left to the
                // DAO to handle.
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryListByUncompleteStatus(startScanSummaryId, endScanSummaryId, out scanSummaryList);
                if (CMEFErrorResult.IsFailed(errCode) == true)
                {
                    if (errCode != CMEFErrorCode.Sql_NoResult)
                    {
                        m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to get uncomplete ServerGuidScanSummary list", errCode));
                        throw new BaseApiError(errCode, "Failed to get uncomplete ServerGuidScanSummary list");
                    }
                    else
                    {
                        m_log.Warn(" [Code]=CMEF_E_SQL_NO_RESULT;[Msg]=There are no scan summary in DB.");
                    }
                }
            }
            return scanSummaryList;
        }
        /// <summary>
        /// Counts a user's summaries of the given scan types; unlike the list reads, the user GUID
        /// is not format-checked here.
        /// </summary>
        public int GetScanSummaryCountByUserGuid(string userGuid, List<ScanType> scanTypeList)
        {
            m_log.Debug(">>");
            int count;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryCountByUserGuid(userGuid, scanTypeList, out count);
                // Any failure, including Sql_NoResult, throws; a count of zero must therefore
                // arrive as a successful DAO result.
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to get ScanSummary count in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to get ScanSummary count in CM");
                }
            }
            return count;
        }
        /// <summary>
        ///  [DB Query 條件搜尋 - 2018/12/24] API v2.x : 
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="queryKVP"></param>
        /// <returns></returns>
        public int GetScanSummaryCountByQueryKVP(string userGuid, ParmDictionary queryKVP)
        {
            // Counting counterpart of the queryKVP list reads, so paging metadata can be produced
            // from the same filters.
            m_log.Debug(">>");
            int count;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // The userGuid is passed without the TryParse check used by the list methods, so
                // format errors surface from the DAO's code.
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryCountByQueryKVP(userGuid, queryKVP, out count);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to get ScanSummary count in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to get ScanSummary count in CM");
                }
            }
            return count;
        }
        /// <summary>
        /// Returns how many agents are linked to one summary; the initial zero is overwritten by
        /// the DAO's out value.
        /// </summary>
        public int GetAgentCountByScanSummaryId(long scanSummaryId)
        {
            m_log.Debug(">>");
            // Any failed code, even Sql_NoResult, turns into an exception, so a returned count
            // always comes from a successful query.
            int agentCount = 0;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                CMEFErrorCode errCode = ssSqlDao.GetAgentCountByScanSummaryId(scanSummaryId, out agentCount);
                if (CMEFErrorResult.IsFailed(errCode) == true)
                {
                    m_log.Error("<< Failed to get agent count with ScanSummaryId in CM");
                    throw new BaseApiError(errCode, "Failed to get agent count with ScanSummaryId in CM");
                }
            }
            return agentCount;
        }
        /// <summary>
        /// Looks up server identifiers for one summary and one agent GUID; both strings go to the
        /// DAO unchecked.
        /// </summary>
        public List<string> GetServerListByScanSummaryGuid(string scanSummaryGuid, string agentGuid)
        {
            m_log.Debug(">> ");
            List<string> agentList = new List<string>();
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // The result list is the DAO's out value; the empty list created above is
                // discarded.
                CMEFErrorCode errCode = ssSqlDao.GetServerListByScanSummaryGuid(scanSummaryGuid, agentGuid, out agentList);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to get ScanSummary creator info in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to get ScanSummary creator info in CM");
                }
            }
            return agentList;
        }
        /// <summary>
        /// Batch form of the lookup above: every summary GUID becomes one row of a single-column
        /// table sent in one DAO call.
        /// </summary>
        public List<string> GetServerListByScanSummaryGuidList(List<string> scanSummaryGuidList)
        {
            m_log.Debug(">>");
            List<string> agentList;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // The column name "ScanSummaryGuid" is what the DAO reads from the table, so
                // renaming it here would break the lookup.
                DataTable dt = new DataTable();
                dt.Columns.Add(new DataColumn("ScanSummaryGuid", typeof(string)));

                // A null list throws NullReferenceException at the foreach; an empty list sends a
                // table with no rows; duplicates become duplicate rows.
                foreach (string scanSummaryGuid in scanSummaryGuidList)
                {
                    DataRow drow = dt.NewRow();
                    drow["ScanSummaryGuid"] = scanSummaryGuid;
                    dt.Rows.Add(drow);
                }

                // The table is passed by ref, so the DAO may replace the reference; any failure,
                // including no result, throws.
                CMEFErrorCode errCode = ssSqlDao.GetServerListByScanSummaryGuidList(ref dt, out agentList);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to get ServerList in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to get ServerList in CM");
                }
            }
            return agentList;
        }
        /// <summary>
        /// Needs no input; asks the DAO for server identifiers that are no longer registered, for
        /// use in cleanup flows.
        /// </summary>
        public List<string> GetUnregisteredServerTuidList()
        {
            m_log.Debug(">>");
            List<string> agentList;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {

                // The logged text and the exception text name different tables, so searching logs
                // for the exception message will not find this entry.
                CMEFErrorCode errCode = ssSqlDao.GetUnregisteredServerTuidList(out agentList);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0}; [msg]=Failed to get Unregistered ScanSummary server guid info in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to get Unregistered ScanSchedule server guid info in CM");
                }
            }
            return agentList;
        }
        /// <summary>
        /// 2018/9/24 - UC10 Delete Data
        /// </summary>
        /// <param name="serverTuidList"></param>
        /// <returns></returns>
        public List<Int64> GetScanSummaryIdListByServerTuidList(List<string> serverTuidList)
        {
            // Maps server identifiers to the summary IDs that reference them, used when deleting
            // data for removed servers.
            m_log.Debug(">>");
            List<Int64> scanSummaryIdList;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // ServerGuidDataTable is disposed with its own using, nested inside the DAO block,
                // so both are released on failure.
                using (ServerGuidDataTable dt = new ServerGuidDataTable())
                {
                    // 將多個Row(s)加入DataTable
                    dt.AddRows(serverTuidList);

                    // The wrapped DataTable is handed over through its Table property; any failed
                    // code throws.
                    CMEFErrorCode errCode = ssSqlDao.GetScanSummaryIdListByServerTuidList(dt.Table, out scanSummaryIdList);
                    if (CMEFErrorResult.IsFailed(errCode))
                    {
                        m_log.Error(string.Format("<< [statusCode]={0};[errorMsg]=Failed to get ScanSummaryIdList by serverTuidList in CM", errCode));
                        throw new BaseApiError(errCode, "Failed to get ScanSummaryIdList by serverTuidList in CM");
                    }
                }
            }
            return scanSummaryIdList;
        }
        /// <summary>
        /// 2019/1/2 - UC10 Delete Data
        /// </summary>
        /// <param name="scanSummaryIdList"></param>
        /// <returns></returns>
        public List<string> GetScanSummaryGuidListByScanSummaryIdList(List<Int64> scanSummaryIdList)
        {
            // Inverse-style lookup that turns summary IDs into their GUIDs in one DAO call.
            m_log.Debug(">>");
            List<string> scanSummaryGuidList;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                using (ScanSummaryIdDataTable dt = new ScanSummaryIdDataTable())
                {
                    // AddRows loads every ID into the wrapped table before it is sent; the table
                    // type, not this method, defines the column.
                    dt.AddRows(scanSummaryIdList);

                    CMEFErrorCode errCode = ssSqlDao.GetScanSummaryGuidListByScanSummaryIdList(dt.Table, out scanSummaryGuidList);
                    if (CMEFErrorResult.IsFailed(errCode))
                    {
                        m_log.Error(string.Format("<< [statusCode]={0};[errorMsg]=Failed to get ScanSummaryGudList by scanSummaryIdList in CM", errCode));
                        throw new BaseApiError(errCode, "Failed to get ScanSummaryGuidList by scanSummaryIdList in CM");
                    }
                }
            }
            return scanSummaryGuidList;
        }
        /// <summary>
        /// Turns summary GUIDs into IDs; DeleteScanSummaryByDeleteKVPByGuidList relies on it before
        /// deleting.
        /// </summary>
        public List<Int64> GetScanSummaryIdListByScanSummaryGuidList(List<string> scanSummaryGuidList)
        {
            m_log.Debug(">>");
            List<Int64> scanSummaryIdList;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                using (ScanSummaryGuidDataTable dt = new ScanSummaryGuidDataTable())
                {
                    // 將多個Row(s)加入DataTable
                    dt.AddRows(scanSummaryGuidList);

                    // The log and exception text mention serverTuidList, though the input here is
                    // a summary GUID list.
                    CMEFErrorCode errCode = ssSqlDao.GetScanSummaryIdListByGuidList(dt.Table, out scanSummaryIdList);
                    if (CMEFErrorResult.IsFailed(errCode))
                    {
                        m_log.Error(string.Format("<< [statusCode]={0};[errorMsg]=Failed to get ScanSummaryIdList by serverTuidList in CM", errCode));
                        throw new BaseApiError(errCode, "Failed to get ScanSummaryIdList by serverTuidList in CM");
                    }
                }
            }
            return scanSummaryIdList;
        }
        /// <summary>
        /// Sets one summary's status by GUID, passing the user info so the DAO can apply it;
        /// nothing is returned on success.
        /// </summary>
        public void UpdateScanSummaryStatusByScanSummaryGuid(TMCM_UserInfo userInfo, string scanSummaryGuid, int scanStatus)
        {
            m_log.Debug(">>");
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                CMEFErrorCode errCode = ssSqlDao.UpdateScanSummaryStatusByScanSummaryGuid(userInfo, scanSummaryGuid, scanStatus);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to update ScanSummary Status in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to update ScanSummary Status in CM");
                }
            }
        }
        /// <summary>
        /// registerServerList must be non-null, since its Count is read for the log line before
        /// anything else runs.
        /// </summary>
        public void PreUpdateServerTuidScanSummaryStatus(List<string> registerServerList)
        {
            m_log.Debug(string.Format(">> [registerServerList.Count]={0}", registerServerList.Count));

            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // The single column is named "ServerGuid"; each server string becomes one row, in
                // the list's order.
                DataTable dt = new DataTable();
                dt.Columns.Add(new DataColumn("ServerGuid", typeof(string)));

                foreach (string serverGuid in registerServerList)
                {
                    DataRow drow = dt.NewRow();
                    drow["ServerGuid"] = serverGuid;
                    dt.Rows.Add(drow);
                }

                // Sends the whole table in one DAO call, so all servers are prepared together or
                // the method throws.
                CMEFErrorCode errCode = ssSqlDao.PreUpdateServerTuidScanSummaryStatus(ref dt);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to pre update ScanSummary status in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to pre update ScanSummary status in CM");
                }
            }
            return;
        }
        /// <summary>
        /// Returns creator details together with the summary ID for one GUID; any failure,
        /// including no result, throws.
        /// </summary>
        public List<ParmDictionary> GetScanSummaryCreatorInfoAndScanSummaryIdByScanSummaryGuid(string scanSummaryGuid)
        {
            m_log.Debug(">>");
            List<ParmDictionary> creatorInfoList;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryCreatorInfoAndScanSummaryIdByScanSummaryGuid(scanSummaryGuid, out creatorInfoList);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to get ScanSummary creator info in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to get ScanSummary creator info in CM");
                }
            }
            return creatorInfoList;
        }
        /// <summary>
        /// The IDs arrive as strings and are forwarded untouched with the user GUID; conversion, if
        /// any, happens in the DAO.
        /// </summary>
        public List<ParmDictionary> GetScanSummaryInIdList(List<string> scanSummaryIdList, string userGuid)
        {
            m_log.Debug(">>");
            List<ParmDictionary> creatorInfoList;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryInIdList(scanSummaryIdList, userGuid, out creatorInfoList);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to get scan summary info in ID list", errCode));
                    throw new BaseApiError(errCode, "Failed to get scan summary info in ID list");
                }
            }
            return creatorInfoList;
        }
        /// <summary>
        /// GUID counterpart of GetScanSummaryInIdList, with the same error rule: every failed code
        /// throws.
        /// </summary>
        public List<ParmDictionary> GetScanSummaryInGuidList(List<string> scanSummaryGuidList, string userGuid)
        {
            m_log.Debug(">>");
            List<ParmDictionary> creatorInfoList;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                CMEFErrorCode errCode = ssSqlDao.GetScanSummaryInGuidList(scanSummaryGuidList, userGuid, out creatorInfoList);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to get scan summary info in GUID list", errCode));
                    throw new BaseApiError(errCode, "Failed to get scan summary info in GUID list");
                }
            }
            return creatorInfoList;
        }
        /// <summary>
        /// Updates the status of several summaries at once and returns the information the DAO
        /// reports for the affected rows.
        /// </summary>
        public List<ParmDictionary> UpdateScanSummaryScanStatusById(TMCM_UserInfo userInfo, List<long> scanSummaryIdList, int scanStatus)
        {
            m_log.Debug(">>");
            List<ParmDictionary> scanSummaryInfoList;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // The list and status are passed directly; no table is built here, unlike the
                // other batch methods.
                CMEFErrorCode errCode = ssSqlDao.UpdateScanSummaryScanStatusById(userInfo, scanSummaryIdList, scanStatus, out scanSummaryInfoList);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to update ScanSummary Status in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to update ScanSummary Status in CM");
                }
            }
            return scanSummaryInfoList;
        }
        /// <summary>
        /// Accepts a table the caller has already shaped, so its columns must match what the DAO
        /// expects.
        /// </summary>
        public void UpdateServerTuidScanSummaryStatusByDataTable(DataTable dt)
        {
            m_log.Debug(">>");
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // Passed by ref; the dt parameter is a local copy of the caller's reference, so a
                // replacement by the DAO does not reach the caller.
                CMEFErrorCode errCode = ssSqlDao.UpdateServerTuidScanSummaryStatusByDataTable(ref dt);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to update ServerGuidScanSummary in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to update ScanSummary in CM");
                }
            }
        }
        /// <summary>
        /// Convenience entry that builds the GUID table and delegates to
        /// UpdateScanSummaryStatusFromServerTuidScanSummary.
        /// </summary>
        public void UpdateScanSummaryStatusFromServerTuidScanSummaryByScanSummaryGuidList(List<string> scanSummaryGuidList)
        {
            m_log.Debug(">>");
            // The wrapper table lives only for the delegate call and is disposed afterwards, even
            // if the update throws.
            using (ScanSummaryGuidDataTable scanSummaryGuidListDt = new ScanSummaryGuidDataTable())
            {
                scanSummaryGuidListDt.AddRows(scanSummaryGuidList);
                // Passes the wrapped DataTable, so both entry points reach the same DAO update.
                UpdateScanSummaryStatusFromServerTuidScanSummary(scanSummaryGuidListDt.Table);
            }
        }
        /// <summary>
        /// Recomputes summary status from the per-server rows for the summaries listed in the
        /// table.
        /// </summary>
        public void UpdateScanSummaryStatusFromServerTuidScanSummary(DataTable dt)
        {
            m_log.Debug(">>");
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                CMEFErrorCode errCode = ssSqlDao.UpdateScanSummaryStatusFromServerTuidScanSummary(ref dt);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to update ScanSummaryStatus from ServerGuidScanSummary in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to update ScanSummaryStatus from ServerGuidScanSummary in CM");
                }
            }
        }
        /// <summary>
        /// Inserts one summary and returns its stored data. Defaults: criteriaId and scanScheduleId
        /// 0, status ScanStatus.Processing, errorServers the two-character text "[]", so a plain
        /// call creates a processing summary with no schedule.
        /// </summary>
        public ParmDictionary CreateScanSummary(TMCM_UserInfo userInfo, string scanSummaryGuid, string name, int scanType,
            int taskType, int endpointType, int timeout, Int64 criteriaId = 0, Int64 scanScheduleId = 0, int status = (int)ScanStatus.Processing, string errorServers = "[]")
        {
            m_log.Debug(">>");
            ParmDictionary createScanSummary;
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // All eleven values and the out dictionary are handed to the DAO in signature
                // order; the returned dictionary is the DAO's out value.
                CMEFErrorCode errCode = ssSqlDao.CreateScanSummary(userInfo, scanSummaryGuid, name, scanType, taskType, endpointType, timeout, criteriaId,
                    scanScheduleId, status, errorServers, out createScanSummary);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to create ScanSummary in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to create ScanSummary in CM");
                }
            }
            return createScanSummary;
        }
        /// <summary>
        /// Stores the request payload and response text for an existing summary ID; any failure
        /// throws.
        /// </summary>
        public void CreateScanSummaryResponse(Int64 scanSummaryId, string apiPayload, string apiResponse)
        {
            m_log.Debug(">>");
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                CMEFErrorCode errCode = ssSqlDao.CreateScanSummaryResponse(scanSummaryId, apiPayload, apiResponse);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to create ScanSummaryResponse in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to create ScanSummaryResponse in CM");
                }
            }
        }
        /// <summary>
        /// Bulk-links agents to one summary, stamping the same ServerListId and summary ID on every
        /// row.
        /// </summary>
        public void CreateBulkAgentGuidScanSummary(List<string> agentGuids, int serverListId, Int64 scanSummaryId)
        {
            m_log.Debug(">>");
            if (agentGuids.Count == 0)
            {
                m_log.Info("<< [Skip][agentGuids Empty!]");

            }

            DataTable dt;
            // The using wraps the DataTable itself, so it is disposed after the DAO call or
            // exception.
            using (dt = new DataTable())
            {
                // [Step 2] 將原ServerListId(int)的欄位新增到這個空的dataTable
                dt.Columns.Add(new DataColumn("ScanSummaryId", typeof(Int64)));
                // Three columns, in the order ScanSummaryId, ServerListId, AgentGuid; the DAO
                // reads them by these names.
                dt.Columns.Add(new DataColumn("ServerListId", typeof(int)));
                dt.Columns.Add(new DataColumn("AgentGuid", typeof(string)));

                // [Step 3] 依agentGuids的數量逐一新增到DataTable
                foreach (string agentGuid in agentGuids)
                {
                    DataRow drow = dt.NewRow();
                    // Every row repeats the same summary ID and ServerListId; only AgentGuid
                    // varies. Three agents give three rows.
                    drow["ScanSummaryId"] = scanSummaryId;
                    drow["ServerListId"]  = serverListId;
                    drow["AgentGuid"]     = agentGuid;
                    dt.Rows.Add(drow);
                }
                using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
                {
                    // One DAO call inserts all rows; on failure the exception carries the DAO's
                    // code.
                    CMEFErrorCode errCode = ssSqlDao.CreateBulkAgentGuidScanSummary(ref dt);
                    if (CMEFErrorResult.IsFailed(errCode))
                    {
                        m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to bulk create AgentGuidScanSummary in CM", errCode));
                        throw new BaseApiError(errCode, "Failed to bulk create AgentGuidScanSummary in CM");
                    }
                }
            }
        }

        /// <summary>
        /// Overload without ServerListId: the table has only two columns, so the DAO call must
        /// accept that layout.
        /// </summary>
        public void CreateBulkAgentGuidScanSummary(List<string> agentGuids, Int64 scanSummaryId)
        {
            m_log.Debug(">>");
            if (agentGuids.Count == 0)
            {
                m_log.Info("<< [Skip][agentGuids Empty!]");

            }

            DataTable dt;
            using (dt = new DataTable())
            {
                // Only ScanSummaryId and AgentGuid columns exist here, unlike the three-column
                // overload above.
                dt.Columns.Add(new DataColumn("ScanSummaryId", typeof(Int64)));
                dt.Columns.Add(new DataColumn("AgentGuid", typeof(string)));

                // [Step 3] 依agentGuids的數量逐一新增到DataTable
                foreach (string agentGuid in agentGuids)
                {
                    DataRow drow = dt.NewRow();
                    drow["ScanSummaryId"] = scanSummaryId;
                    drow["AgentGuid"] = agentGuid;
                    dt.Rows.Add(drow);
                }
                using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
                {
                    CMEFErrorCode errCode = ssSqlDao.CreateBulkAgentGuidScanSummary(ref dt);
                    if (CMEFErrorResult.IsFailed(errCode))
                    {
                        m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to bulk create AgentGuidScanSummary in CM", errCode));
                        throw new BaseApiError(errCode, "Failed to bulk create AgentGuidScanSummary in CM");
                    }
                }
            }
        }
        /// <summary>
        /// Bulk-creates per-server rows for one summary with zeroed counters, a shared submit time
        /// and a ServerListId looked up per server.
        /// </summary>
        public void CreateBulkServerTuidScanSummary(List<string> serverTuidList, Int64 scanSummaryId)
        {
            m_log.Debug(">>");
            if (serverTuidList.Count == 0)
            {
                m_log.Info("<< [Skip][serverTuidList Empty!]");

            }

            DataTable dt;
            // The submit time is computed once, before the loop, as whole seconds since the Unix
            // epoch in UTC; the Int32 cast drops the fraction, so 123.9 seconds becomes 123, and
            // every row gets the same value.
            using (dt = new DataTable())
            {
                // Step 1:Create UTC -Submit Time
                int timestamp = ((Int32)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds);

                // [Step 2] 將原ServerListId(int)的欄位新增到這個空的dataTable
                dt.Columns.Add(new DataColumn("ScanSummaryId", typeof(Int64)));
                // ServerGuid holds the serverTuid strings; the column names here are the contract
                // with the DAO.
                dt.Columns.Add(new DataColumn("ServerGuid", typeof(string)));
                dt.Columns.Add(new DataColumn("ServerListId", typeof(int)));

                // Status, nine counter columns, two time columns and IsTimeout follow, fifteen
                // columns in all.
                dt.Columns.Add(new DataColumn("Status", typeof(int)));
                dt.Columns.Add(new DataColumn("SafeCount", typeof(int)));
                dt.Columns.Add(new DataColumn("RiskCount", typeof(int)));
                dt.Columns.Add(new DataColumn("PendingCount", typeof(int)));
                dt.Columns.Add(new DataColumn("TimeoutCount", typeof(int)));
                dt.Columns.Add(new DataColumn("NoneCount", typeof(int)));
                dt.Columns.Add(new DataColumn("ProcessingCount", typeof(int)));
                dt.Columns.Add(new DataColumn("ErrorCount", typeof(int)));
                dt.Columns.Add(new DataColumn("AbortCount", typeof(int)));
                dt.Columns.Add(new DataColumn("ConnectionFailCount", typeof(int)));
                dt.Columns.Add(new DataColumn("SubmitTime", typeof(int)));
                dt.Columns.Add(new DataColumn("FinishTime", typeof(int)));
                dt.Columns.Add(new DataColumn("IsTimeout", typeof(short)));

                // [Step 3] 依serverTuidList的數量逐一新增到DataTable
                foreach (string serverTuid in serverTuidList)
                {
                    // Before filling the row, the server's record is fetched; if that lookup
                    // throws, the loop stops and nothing has been inserted yet.
                    DataRow drow = dt.NewRow();
                   // [2018/10/02] Get ServerListId by serverTuid
                    ParmDictionary parmDict = m_serverUtil.GetServerListByServerTuid(serverTuid);
                    drow["ScanSummaryId"] = scanSummaryId;
                    drow["ServerGuid"] = serverTuid;
                    // Reads ServerListId from the returned dictionary; one service lookup runs for
                    // each server in the list.
                    drow["ServerListId"] = parmDict.GetInt("ServerListId");

                    // Every counter and the status start at zero, so a new row counts no result of
                    // any kind.
                    drow["Status"] = 0; drow["SafeCount"] = 0;
                    drow["RiskCount"] = 0; drow["PendingCount"] = 0;
                    drow["TimeoutCount"] = 0; drow["NoneCount"] = 0;
                    drow["ProcessingCount"] = 0; drow["ErrorCount"] = 0;
                    drow["AbortCount"] = 0; drow["ConnectionFailCount"] = 0;
                    // Shared timestamp from above; rows made in one call always carry an identical
                    // SubmitTime.
                    drow["SubmitTime"] = timestamp; // Add Submit Time 
                    // FinishTime -1 stands for not finished yet, since real times are seconds
                    // since the epoch.
                    drow["FinishTime"] = -1; // Default 
                    drow["IsTimeout"] = 0; // By default, IsTimeout = false

                    dt.Rows.Add(drow);
                }
                // All rows go to the DAO in one call, after the loop has finished every lookup.
                using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
                {
                    CMEFErrorCode errCode = ssSqlDao.CreateBulkServerTuidScanSummary(ref dt);
                    if (CMEFErrorResult.IsFailed(errCode))
                    {
                        m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to bulk create ServerGuidScanSummary in CM", errCode));
                        throw new BaseApiError(errCode, "Failed to bulk create ServerGuidScanSummary in CM");
                    }
                }
            }
        }

        /// <summary>
        /// Deletes one summary by ID with the user's info; the return inside the using exits after
        /// disposal.
        /// </summary>
        public void DeleteScanSummaryById(TMCM_UserInfo userInfo, Int64 scanSummaryId)
        {
            m_log.Debug(">>");
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // Any failed code throws; success returns nothing.
                CMEFErrorCode errCode = ssSqlDao.DeleteScanSummaryById(userInfo, scanSummaryId);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to delete scan summary in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to delete scan summary in CM");
                }
                return;
            }
        }
        /// <summary>
        /// Deletes summaries from an ID list using extra conditions in deleteKVP and reports how
        /// many rows went.
        /// </summary>
        public void DeleteScanSummaryByDeleteKVPByIdList(List<Int64> scanSummaryIdList, ParmDictionary deleteKVP,out int deletedRowsCnt)
        {
            m_log.Debug(">>");
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // deletedRowsCnt is filled by the DAO's out value; on failure the method throws
                // instead.
                CMEFErrorCode errCode = ssSqlDao.DeleteScanSummaryByDeleteKVPByIdList(scanSummaryIdList, deleteKVP, out deletedRowsCnt);
                if(CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[errorMsg]=Failed to delete scan summary in CM", errCode));
                    throw new BaseApiError(errCode, "SQL Failed to delete scan summary in CM");
                }
                return;
            }
        }
        /// <summary>
        /// Two-step delete: GUIDs are first turned into IDs, then the ID-based delete runs, each
        /// with its own DAO.
        /// </summary>
        public void DeleteScanSummaryByDeleteKVPByGuidList(List<string> scanSummaryGuidList, ParmDictionary deleteKVP, out int deletedRowsCnt)
        {
            m_log.Debug(">>");
            // If the lookup fails, it throws and nothing is deleted.
            List<Int64> scanSummaryIdList = GetScanSummaryIdListByScanSummaryGuidList(scanSummaryGuidList);
            // This zero is overwritten by the delete call's out value before the method returns.
            deletedRowsCnt = 0;
            // The count returned is the one reported by the ID-based delete.
            DeleteScanSummaryByDeleteKVPByIdList(scanSummaryIdList, deleteKVP, out deletedRowsCnt);
        }
        /// <summary>
        /// 2018/9/24 - UC10 Delete Data : Purge data by Deep Security Manager(DSM) Delete Callback
        /// </summary>
        /// <param name="unregisteredServerTuid"></param>
        /// <param name="purgeKVP"></param>
        /// <param name="deletedRowsCnt"></param>
        public void PurgeScanSummaryByPurgeKVP(string unregisteredServerTuid, ParmDictionary purgeKVP, out int deletedRowsCnt)
        {
            // Removes summary data tied to one unregistered server, with purgeKVP as extra
            // conditions, and reports the removed row count.
            m_log.Debug(">>");
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // The server string and conditions go to the DAO unchanged; failure throws.
                CMEFErrorCode errCode = ssSqlDao.PurgeScanSummaryByPurgeKVP(unregisteredServerTuid, purgeKVP, out deletedRowsCnt);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[errorMsg]=Failed to purge scan summary in CM", errCode));
                    throw new BaseApiError(errCode, "SQL Failed to purge scan summary in CM");
                }
                return;
            }
        }
        /// <summary>
        /// Removes agent links given as (summary GUID, agent GUID) pairs in one DAO call.
        /// </summary>
        public void DeleteScanSummaryAgentByGuid(TMCM_UserInfo userInfo, List<Tuple<string, string>> tupleListOfScanGuidAndAgentGuid)
        {
            m_log.Debug(">>");
            using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
            {
                // The list of pairs is passed directly, without building a table here.
                CMEFErrorCode errCode = ssSqlDao.DeleteScanSummaryAgentByGuid(userInfo, tupleListOfScanGuidAndAgentGuid);
                if (CMEFErrorResult.IsFailed(errCode))
                {
                    m_log.Error(string.Format("<< [statusCode]={0};[Msg]=Failed to delete scan summary agent in CM", errCode));
                    throw new BaseApiError(errCode, "Failed to delete scan summary agent in CM");
                }
                return;
            }
        }

        /// <summary>   API v2.x’s Function : 透過List<ScanSummaryId>與isComplete，來取得ScanSummary內指定Status的count(數量) 
        /// 1. UC3 / UC4 - 取得某一個ScanSummary內所有Server的掃描Complete數量，用來計算%數
        /// 2. UC7        - 取得某一個ServerE掃描未完成的(狀態NOT為Complete)數量
        /// 3. UC8        - 取得多個ScanSummaryId掃描未完成的(狀態NOT為Complete)數量, 7/27 模型化APIv2.x服務
        /// </summary>
        /// <param name="scanSummeryIdList"></param>
        /// <param name="scanStatus"></param>
        /// <returns></returns>
        public int GetStatusCountByScanSummaryId(List<long> scanSummeryIdList, int scanStatus)
        {
            // Counts rows with the given status across the summary IDs, used for completion
            // percentages and pending checks.
            m_log.Debug(">>");

            // The -1 start never reaches the caller, because the DAO must assign the out count
            // before returning.
            int count = -1;
            DataTable dt;
            using (dt = new DataTable())
            {
                // One long-typed column named ScanSummaryId, one row per ID; an empty list sends
                // no rows.
                dt.Columns.Add(new DataColumn("ScanSummaryId", typeof(long)));

                foreach (long scanSummeryId in scanSummeryIdList)
                {
                    DataRow drow = dt.NewRow();
                    drow["ScanSummaryId"] = scanSummeryId;
                    dt.Rows.Add(drow);
                }

                using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
                {
                    // On Sql_NoResult the method warns and returns the DAO's out count instead of
                    // throwing.
                    CMEFErrorCode errCode = ssSqlDao.GetStatusCountByScanSummaryId(ref dt, scanStatus, out count);
                    if (CMEFErrorResult.IsFailed(errCode))
                    {
                        if (errCode != CMEFErrorCode.Sql_NoResult)
                        {
                            m_log.Error(string.Format("<< SQL Exception - [statusCode]={0};[Msg]=Failed to Get Status Count By ScanSummaryIdList", errCode));
                            throw new BaseApiError(errCode, "Failed to Get Status Count By ScanSummaryIdList");
                        }
                        else
                        {
                            m_log.Warn(" [Code]=CMEF_E_SQL_NO_RESULT;[Msg]=There are no scan summary in DB.");
                        }
                    }
                }
            }
            return count;
        }

        /// <summary> 2018/9/14, UC3：GetScanStatus，取得ScanSummaryGuid List加上AgentGuid List的配對符合個數(1)
        /// </summary>
        /// <param name="tupleListOfScanSummaryGuidAndAgentGuid"></param>
        public int GetMatchedCountByKeyPairScanSummaryGuidListAndAgentGuidList(List<Tuple<string, string>> tupleListOfScanSummaryGuidAndAgentGuid)
        {
            // Counts how many of the given (summary GUID, agent GUID) pairs match stored records.
            m_log.Debug(">>");
            // As above, this -1 is replaced by the DAO's out value on every return path.
            int count = -1;
            DataTable dt;
            using (dt = new DataTable())
            {
                // Item1 goes to ScanSummaryGuid and Item2 to AgentGuid; swapping tuple order would
                // mismatch the columns.
                dt.Columns.Add(new DataColumn("ScanSummaryGuid", typeof(string)));
                dt.Columns.Add(new DataColumn("AgentGuid", typeof(string)));


                foreach (Tuple<string, string> itemScanSummaryGuidAndAgentGuid in tupleListOfScanSummaryGuidAndAgentGuid)
                {
                    DataRow drow = dt.NewRow();

                    // Each pair is logged at Info level, so long lists produce one log line per
                    // pair.
                    m_log.Info(string.Format("[itemScanSummaryGuidAndAgentGuid.Item1][{0}][itemScanSummaryGuidAndAgentGuid.Item2][{1}]",  itemScanSummaryGuidAndAgentGuid.Item1,  itemScanSummaryGuidAndAgentGuid.Item2));
                    
                    drow["ScanSummaryGuid"] = itemScanSummaryGuidAndAgentGuid.Item1;
                    drow["AgentGuid"] = itemScanSummaryGuidAndAgentGuid.Item2;
                    dt.Rows.Add(drow);
                }

                using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
                {
                    // Sql_NoResult logs a warning and returns the DAO count; other failures throw
                    // with the code in the message.
                    CMEFErrorCode errCode = ssSqlDao.GetMatchedCountByKeyPairScanSummaryGuidListAndAgentGuidList(ref dt, out count);
                    if (CMEFErrorResult.IsFailed(errCode))
                    {
                        if (errCode != CMEFErrorCode.Sql_NoResult)
                        {
                            m_log.Error(string.Format("<< SQL Exception - [statusCode]={0};[Msg]=Failed to Get Matched Count By ScanSummaryGuidListAndAgentGuidList", errCode));
                            throw new BaseApiError(errCode, string.Format("[statusCode]={0}, Failed to Get Matched Count By ScanSummaryGuidListAndAgentGuidList.",errCode));
                        }
                        else
                        {
                            m_log.Warn(" [Code]=CMEF_E_SQL_NO_RESULT;[Msg]=There are no scan summary in DB.");
                        }
                    }
                }
            }
            return count;
        }


        /// <summary>  API v2.x’s Function : 送入ScanSummaryGUID list，回覆有涵蓋在此ScanSummaryGUID List中的ScanSummaryGUID list
        /// </summary>
        /// <param name="scanSummaryGuidList"></param>
        /// <param name="serverGuid"></param>
        public List<string> SearchScanSummaryGuidListInAnotherScanSummaryGuidListByServerGuid(List<string> scanSummaryGuidList,string serverGuid)
        {
            // Filters the given summary GUIDs down to those the DAO finds for the given server.
            m_log.Debug(">>");
            
            // Assigned only through the DAO's out argument below.
            List<string> returnScanSummaryGuidList;
            DataTable dt;
            using (dt = new DataTable())
            {
                // One column named ScanSummaryGuid, one row per GUID in input order.
                dt.Columns.Add(new DataColumn("ScanSummaryGuid", typeof(string)));

                foreach (string scanSummaryGuid in scanSummaryGuidList)
                {
                    DataRow drow = dt.NewRow();
                    drow["ScanSummaryGuid"] = scanSummaryGuid;
                    dt.Rows.Add(drow);
                    // Each GUID is logged at Info level as it is added.
                    m_log.Info(string.Format("[scanSummaryGuid][{0}]", scanSummaryGuid));
                }

                using (ScanSummaryDao ssSqlDao = new ScanSummaryDao())
                {
                    // The server GUID is passed separately from the table; failure other than no
                    // result throws.
                    CMEFErrorCode errCode = ssSqlDao.SearchScanSummaryGuidListInAnotherScanSummaryGuidListByServerGuid(ref dt, serverGuid ,out returnScanSummaryGuidList);
                    if (CMEFErrorResult.IsFailed(errCode))
                    {
                        if (errCode != CMEFErrorCode.Sql_NoResult)
                        {
                            throw new BaseApiError(errCode, string.Format("[statusCode]={0}, Failed to search ScanSummaryGuidList", errCode));
                        }
                        else
                        {
                            m_log.Warn(" [Code]=CMEF_E_SQL_NO_RESULT;[Msg]=There are no matched record in DB.");
                        }
                    }
                }
            }
            // On Sql_NoResult the DAO's out list is returned, letting callers treat no match as an
            // empty answer.
            return returnScanSummaryGuidList;
        }

        #endregion

    }
}
