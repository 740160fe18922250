/*
 * Reads and writes the rows that track retrieval for process-termination commands in SQL Server,
 * going only through stored procedures. Each public method calls a private helper that packs
 * parameters as (name, SqlDbType, value) triples in a Queue and runs them with the base class's
 * ExecuteReader or ExecuteNonQuery. The returned DataTable is disposed inside the public method
 * once its rows have been turned into ParmDictionary objects by
 * ParseProcessTerminationCmdTrackingRetriever. Out values are set to empty or zero before the
 * database call, so a failed call still hands back a usable empty result together with the error
 * code. Bulk updates go through a temporary table that is created, filled and dropped within one
 * call.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using System.Data;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Log;
using System.Data.SqlClient;
using Core.Common.CommonDefinition.Error;
using System.Text;

namespace Core.Utility.BaseUtil.SqlDao
{
    public class ProcessTerminationCmdTrackingRetrieverDao : MSSqlDao
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private const int DIFF_DAYS = -60;

        private const string TABLE_PROCESS_TERMINATION_CMD_TRACKING_RETRIEVER = "OSCE_iES.tb_ProcessTerminationCmdTrackingRetriever";

        private const string SP_CREATE_ROW = "OSCE_iES.sp_ProcessTerminationCmdTrackingRetriever_CreateRow";

        private const string SP_UPDATE_ROW = "OSCE_iES.sp_ProcessTerminationCmdTrackingRetriever_UpdateRow";

        private const string SP_BULK_UPDATE_ROWS = "OSCE_iES.sp_ProcessTerminationCmdTrackingRetriever_BulkUpdateRows";

        private const string SP_GET_NOT_COMPLETED_ROWS = "OSCE_iES.sp_ProcessTerminationCmdTrackingRetriever_GetNotCompletedRows";

        private const string SP_GET_NOT_COMPLETED_COUNT = "OSCE_iES.sp_ProcessTerminationCmdTrackingRetriever_GetNotCompletedCount";

        private const string SP_UPDATE_TIMED_OUT_ROWS = "OSCE_iES.sp_ProcessTerminationCmdTrackingRetriever_UpdateTimedOutRows";

        private const string SP_GET_ROWS = "OSCE_iES.sp_ProcessTerminationCmdTrackingRetriever_GetRows";

        /// <summary>
        /// The column constants serve three purposes: DataRow column names, stored procedure
        /// parameter names once "@" is put in front, and keys in the returned ParmDictionary.
        /// Renaming one changes all three at once.
        /// </summary>
        public const string COL_ID = "Id";

        public const string COL_SERVER_GUID = "ServerGuid";

        public const string COL_CMD_TRACKING_GUID = "CmdTrackingGuid";

        public const string COL_PROCESS_TERMINATION_SUMMARY_GUID = "ProcessTerminationSummaryGuid";

        public const string COL_SUSPICIOUS_OBJECT_NAME = "SuspiciousObjectName";

        public const string COL_RETRIEVE_STATUS = "RetrieveStatus";

        public const string COL_PROCESS_TERMINATION_SUMMARY_STATUS = "ProcessTerminationSummaryStatus";

        public const string COL_CREATED_TIME = "CreatedTime";

        public const string COL_UPDATED_TIME = "UpdatedTime";

        public const string COL_CM_ACCOUNT_GUID = "CMAccountGuid";

        public const string COL_CM_ACCOUNT_NAME = "CMAccountName";

        //================================================================================
        // Public Methods
        //================================================================================
        public CMEFErrorCode CreateProcessTerminationCmdTrackingRetriever(TMCM_UserInfo userInfo, string serverTuid, string cmdTrackingGuid, string processTerminationSummaryGuid, string suspiciousObjectName, out ParmDictionary processTerminationCmdTrackingRetrieverInfo)
        {
            // userInfo is dereferenced here, before any database work, so a null userInfo throws
            // NullReferenceException instead of returning an error code.
            m_log.Debug(string.Format(">> [CMAccountGuid]={0}", userInfo.userGuid));
            // Set before the call so the out value is an empty dictionary, not null, when the
            // insert fails.
            processTerminationCmdTrackingRetrieverInfo = new ParmDictionary();
            CMEFErrorCode error;
            DataTable dt;
            // The create procedure runs through ExecuteReader because it returns the inserted row.
            // Only the first returned row is parsed.
            if (CMEFErrorResult.IsSucceed(error = _CreateProcessTerminationCmdTrackingRetriever(userInfo, serverTuid, cmdTrackingGuid, processTerminationSummaryGuid, suspiciousObjectName, out dt)))
            {
                // Disposes the table when the block exits, including through the early returns
                // below.
                using (dt)
                {
                    m_log.Debug(string.Format(" [dt.Rows.Count]={0}", dt.Rows.Count));
                    // A successful call that returns no row is not treated as success: it gives a
                    // failure code, and the caller keeps the empty dictionary.
                    if (dt.Rows.Count > 0)
                    {
                        processTerminationCmdTrackingRetrieverInfo = ParseProcessTerminationCmdTrackingRetriever(dt.Rows[0]);
                        return error;
                    }
                    else
                    {
                        //Insert Error
                        return CMEFErrorCode.DataProviderDeleteError;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Rows are matched on the server GUID and summary GUID, and both status values are
        /// written. The helper reports an affected row count, but it is discarded, so matching zero
        /// rows still returns the procedure's result code.
        /// </summary>
        public CMEFErrorCode UpdateProcessTerminationCmdTrackingRetriever(int retrieveStatus, int processTerminationSummaryStatus, string serverTuid, string processTerminationSummaryGuid)
        {
            m_log.Debug(">>");
            int affectedRowCount;
            return _UpdateProcessTerminationCmdTrackingRetriever(retrieveStatus, processTerminationSummaryStatus, serverTuid, processTerminationSummaryGuid, out affectedRowCount);
        }

        /// <summary>
        /// offset and limit go straight to the stored procedure, which applies the paging. The list
        /// stays empty when the call fails or returns no rows.
        /// </summary>
        public CMEFErrorCode GetNotCompletedProcessTerminationCmdTrackingRetriever(string serverTuid,
            int offset, int limit, out List<ParmDictionary> processTerminationCmdTrackingRetrieverInfoList)
        {
            m_log.Debug(">>");
            processTerminationCmdTrackingRetrieverInfoList = new List<ParmDictionary>();
            CMEFErrorCode error;
            DataTable dt;
            if (CMEFErrorResult.IsSucceed(error = _GetNotCompletedProcessTerminationCmdTrackingRetriever(serverTuid, offset, limit, out dt)))
            {
                using (dt)
                {
                    m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            processTerminationCmdTrackingRetrieverInfoList.Add(ParseProcessTerminationCmdTrackingRetriever(row));
                        }

                        return error;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// The count is read from the first column of the first returned row. With no row it stays
        /// 0. A DBNull in that cell would make Convert.ToInt32 throw InvalidCastException.
        /// </summary>
        public CMEFErrorCode GetNotCompletedProcessTerminationCmdTrackingRetrieverCount(string serverTuid, out int notCompletedCount)
        {
            m_log.Debug(">>");
            notCompletedCount = 0;
            CMEFErrorCode error;
            DataTable dt;
            if (CMEFErrorResult.IsSucceed(error = _GetNotCompletedProcessTerminationCmdTrackingRetrieverCount(serverTuid, out dt)))
            {
                using (dt)
                {
                    m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));
                    if (dt.Rows.Count > 0)
                    {
                        notCompletedCount = Convert.ToInt32(dt.Rows[0][0]);
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// The threshold in seconds is the only input. Every row the procedure returns is parsed
        /// into the list, so the caller gets back the rows the procedure picked as timed out.
        /// </summary>
        public CMEFErrorCode UpdateTimedOutProcessTerminationCmdTrackingRetriever(int timedOutExpiredSeconds, out List<ParmDictionary> processTerminationCmdTrackingRetrieverInfoList)
        {
            m_log.Debug(">>");
            processTerminationCmdTrackingRetrieverInfoList = new List<ParmDictionary>();
            CMEFErrorCode error;
            DataTable dt;
            if (CMEFErrorResult.IsSucceed(error = _UpdateTimedOutProcessTerminationCmdTrackingRetriever(timedOutExpiredSeconds, out dt)))
            {
                using (dt)
                {
                    m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            processTerminationCmdTrackingRetrieverInfoList.Add(ParseProcessTerminationCmdTrackingRetriever(row));
                        }

                        return error;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// The table is bulk-copied into a temp table with the columns RetrieveStatus,
        /// ProcessTerminationSummaryStatus, ServerGuid and ProcessTerminationSummaryGuid, in that
        /// order. The caller's table layout has to line up with those columns.
        /// </summary>
        public CMEFErrorCode BulkUpdateProcessTerminationCmdTrackingRetriever(DataTable processTerminationCmdTrackingRetrieverBulkUpdateTable)
        {
            m_log.Debug(">>");
            return _BulkUpdateProcessTerminationCmdTrackingRetriever(processTerminationCmdTrackingRetrieverBulkUpdateTable);
        }

        /// <summary>
        /// Only the summary GUID key of queryKVP is used, and any other keys are ignored. When
        /// several rows come back, only the first is returned.
        /// </summary>
        public CMEFErrorCode GetProcessTerminationCmdTrackingRetriever(ParmDictionary queryKVP, out ParmDictionary processTerminationCmdTrackingRetrieverDic)
        {
            m_log.Debug(">>");
            processTerminationCmdTrackingRetrieverDic = new ParmDictionary();
            CMEFErrorCode error;
            DataTable dt;
            if (CMEFErrorResult.IsSucceed(error = _GetProcessTerminationCmdTrackingRetriever(queryKVP, out dt)))
            {
                using (dt)
                {
                    m_log.Debug(string.Format("[dt.Rows.Count]={0}", dt.Rows.Count));
                    if (dt.Rows.Count > 0)
                    {
                        processTerminationCmdTrackingRetrieverDic = ParseProcessTerminationCmdTrackingRetriever(dt.Rows[0]);
                    }
                }
            }
            return error;
        }

        //================================================================================
        // Private Methods
        //================================================================================
        private CMEFErrorCode _CreateProcessTerminationCmdTrackingRetriever(TMCM_UserInfo userInfo, string serverTuid, string cmdTrackingGuid, string processTerminationSummaryGuid, string suspiciousObjectName, out DataTable dt)
        {
            m_log.Debug(string.Format(">> [CMAccountGuid]={0}", userInfo.userGuid));
            Queue parmQ = new Queue();
            // The parameters are enqueued in this order and named "@" plus the column name, which
            // ties them to the create procedure's parameter names.
            parmQ.Enqueue(new object[3] { "@" + COL_SERVER_GUID, SqlDbType.Char, serverTuid });
            parmQ.Enqueue(new object[3] { "@" + COL_CMD_TRACKING_GUID, SqlDbType.Char, cmdTrackingGuid });
            parmQ.Enqueue(new object[3] { "@" + COL_PROCESS_TERMINATION_SUMMARY_GUID, SqlDbType.Char, processTerminationSummaryGuid });
            parmQ.Enqueue(new object[3] { "@" + COL_SUSPICIOUS_OBJECT_NAME, SqlDbType.NVarChar, suspiciousObjectName });
            // The account GUID and name come from userInfo, so each row records the account that
            // created it.
            parmQ.Enqueue(new object[3] { "@" + COL_CM_ACCOUNT_GUID, SqlDbType.Char, userInfo.userGuid });
            parmQ.Enqueue(new object[3] { "@" + COL_CM_ACCOUNT_NAME, SqlDbType.NVarChar, userInfo.username });
            return ExecuteReader(SP_CREATE_ROW, true, parmQ, out dt);
        }

        private CMEFErrorCode _UpdateProcessTerminationCmdTrackingRetriever(int retrieveStatus, int processTerminationSummaryStatus, string serverTuid, string processTerminationSummaryGuid, out int affectedRowCount)
        {
            m_log.Debug(">>");
            Queue parmQ = new Queue();
            // Both statuses are sent as plain ints; any meaning given to the numbers is left to
            // the stored procedure and its callers.
            parmQ.Enqueue(new object[3] { "@" + COL_RETRIEVE_STATUS, SqlDbType.Int, retrieveStatus });
            parmQ.Enqueue(new object[3] { "@" + COL_PROCESS_TERMINATION_SUMMARY_STATUS, SqlDbType.Int, processTerminationSummaryStatus });
            parmQ.Enqueue(new object[3] { "@" + COL_SERVER_GUID, SqlDbType.Char, serverTuid });
            parmQ.Enqueue(new object[3] { "@" + COL_PROCESS_TERMINATION_SUMMARY_GUID, SqlDbType.Char, processTerminationSummaryGuid });
            return ExecuteNonQuery(SP_UPDATE_ROW, true, parmQ, out affectedRowCount);
        }

        private CMEFErrorCode _GetNotCompletedProcessTerminationCmdTrackingRetriever(string serverTuid, int offset, int limit, out DataTable dt)
        {
            m_log.Debug(">>");
            Queue parmQ = new Queue();
            parmQ.Enqueue(new object[3] { "@" + COL_SERVER_GUID, SqlDbType.Char, serverTuid });
            // Offset and Limit are not table columns, so they use literal parameter names rather
            // than COL_ constants.
            parmQ.Enqueue(new object[3] { "@Offset", SqlDbType.Int, offset });
            parmQ.Enqueue(new object[3] { "@Limit", SqlDbType.Int, limit });
            return ExecuteReader(SP_GET_NOT_COMPLETED_ROWS, true, parmQ, out dt);
        }

        private CMEFErrorCode _GetNotCompletedProcessTerminationCmdTrackingRetrieverCount(string serverTuid, out DataTable dt)
        {
            m_log.Debug(">>");
            Queue parmQ = new Queue();
            parmQ.Enqueue(new object[3] { "@" + COL_SERVER_GUID, SqlDbType.Char, serverTuid });
            // Only the server GUID filters the count, which matches the filter used by the paged
            // row query.
            return ExecuteReader(SP_GET_NOT_COMPLETED_COUNT, true, parmQ, out dt);
        }

        private CMEFErrorCode _UpdateTimedOutProcessTerminationCmdTrackingRetriever(int timedOutExpiredSeconds, out DataTable dt)
        {
            m_log.Debug(">>");
            Queue parmQ = new Queue();
            // Passed as a whole number of seconds, for example 300 for five minutes; the procedure
            // decides how to compare it with row times.
            parmQ.Enqueue(new object[3] { "@TimedOutExpiredSeconds", SqlDbType.Int, timedOutExpiredSeconds });
            return ExecuteReader(SP_UPDATE_TIMED_OUT_ROWS, true, parmQ, out dt);
        }

        /// <summary>
        /// Runs three steps in order: create a temp table, bulk insert the caller's rows, then run
        /// the bulk-update procedure against it. Each step runs only if the one before it
        /// succeeded, so the returned code comes from the first step that fails. Once creation has
        /// succeeded the temp table is dropped whichever later step fails. The drop's result is not
        /// checked and does not affect the returned code.
        /// </summary>
        private CMEFErrorCode _BulkUpdateProcessTerminationCmdTrackingRetriever(DataTable processTerminationCmdTrackingRetrieverBulkUpdateTable)
        {
            CMEFErrorCode error;
            string cloudUploadCmdTempTable;
            List<string[]> parmList = new List<string[]>();
            parmList.Add(new string[] { COL_RETRIEVE_STATUS, VAR_INT });
            parmList.Add(new string[] { COL_PROCESS_TERMINATION_SUMMARY_STATUS, VAR_INT });
            // CHAR(36) holds a GUID in its usual hyphenated text form, which is 36 characters
            // long.
            parmList.Add(new string[] { COL_SERVER_GUID, "CHAR(36)" });
            parmList.Add(new string[] { COL_PROCESS_TERMINATION_SUMMARY_GUID, "CHAR(36)" });

            // If the temp table cannot be created, nothing else runs and nothing is dropped.
            if (CMEFErrorResult.IsSucceed(error = CreateTempTable(out cloudUploadCmdTempTable, parmList)))
            {
                if (CMEFErrorResult.IsSucceed(error = BulkInsert(cloudUploadCmdTempTable, processTerminationCmdTrackingRetrieverBulkUpdateTable)))
                {
                    Queue parmQ = new Queue();
                    // The procedure receives only the temp table's name and reads the update rows
                    // from that table itself.
                    parmQ.Enqueue(new object[3] { "@TempTableName", SqlDbType.NVarChar, cloudUploadCmdTempTable });
                    error = ExecuteNonQuery(SP_BULK_UPDATE_ROWS, true, parmQ);
                }
                // Called after the update so the temp table stays alive for the whole stored
                // procedure run.
                DropTempTable(cloudUploadCmdTempTable);
            }
            return error;
        }

        private CMEFErrorCode _GetProcessTerminationCmdTrackingRetriever(ParmDictionary queryKVP, out DataTable dt)
        {
            m_log.Debug(">>");
            Queue parmQ = new Queue();
            
            // When the key is absent, an empty string is sent in place of a null or a missing
            // parameter, so the procedure always receives this parameter.
            string processTerminationSummaryGuid = queryKVP.ContainsKey(COL_PROCESS_TERMINATION_SUMMARY_GUID) ? queryKVP.GetString(COL_PROCESS_TERMINATION_SUMMARY_GUID) : string.Empty;
            parmQ.Enqueue(new object[3] { "@" + COL_PROCESS_TERMINATION_SUMMARY_GUID, SqlDbType.Char, processTerminationSummaryGuid });

            return ExecuteReader(SP_GET_ROWS, true, parmQ, out dt);
        }
  
        /// <summary>
        /// Direct casts require exact CLR types: Id must come back as long (bigint), the time
        /// columns as int, and the text columns as string. A DBNull in any of these columns throws
        /// InvalidCastException. The two status columns use Convert.ToInt32 instead, so they also
        /// accept other integer column types.
        /// </summary>
        private ParmDictionary ParseProcessTerminationCmdTrackingRetriever(DataRow row)
        {
            ParmDictionary parmDic = new ParmDictionary();
            parmDic.SetLong(COL_ID, (long)row[COL_ID + ""]);
            parmDic.SetString(COL_SERVER_GUID, (string)row[COL_SERVER_GUID + ""]);
            parmDic.SetString(COL_CMD_TRACKING_GUID, (string)row[COL_CMD_TRACKING_GUID + ""]);
            parmDic.SetString(COL_PROCESS_TERMINATION_SUMMARY_GUID, (string)row[COL_PROCESS_TERMINATION_SUMMARY_GUID + ""]);
            parmDic.SetString(COL_SUSPICIOUS_OBJECT_NAME, (string)row[COL_SUSPICIOUS_OBJECT_NAME + ""]);
            parmDic.SetInt(COL_RETRIEVE_STATUS, Convert.ToInt32(row[COL_RETRIEVE_STATUS + ""]));
            parmDic.SetInt(COL_PROCESS_TERMINATION_SUMMARY_STATUS, Convert.ToInt32(row[COL_PROCESS_TERMINATION_SUMMARY_STATUS + ""]));
            // CreatedTime and UpdatedTime are read as int values, so the procedures must return
            // them as int columns; a datetime column would make this cast throw.
            parmDic.SetInt(COL_CREATED_TIME, (int)row[COL_CREATED_TIME + ""]);
            parmDic.SetInt(COL_UPDATED_TIME, (int)row[COL_UPDATED_TIME + ""]);
            parmDic.SetString(COL_CM_ACCOUNT_GUID, (string)row[COL_CM_ACCOUNT_GUID + ""]);
            parmDic.SetString(COL_CM_ACCOUNT_NAME, (string)row[COL_CM_ACCOUNT_NAME + ""]);
            return parmDic;
        }
    }
}
