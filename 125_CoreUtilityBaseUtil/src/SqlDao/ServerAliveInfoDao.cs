/*
 * Wraps three stored procedures that record, list and purge server alive status, using the
 * MSSqlDao helpers for temp tables, bulk insert and command execution. Update and purge follow the
 * same sequence: build a temp table, bulk insert the caller's DataTable into it, call the
 * procedure with the temp table name, and drop the table once the table was created. Reads pass
 * optional filters as procedure parameters and turn each returned row into a ParmDictionary keyed
 * by the lowercased server id. Each public method reports its outcome as a CMEFErrorCode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Log;

using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;


namespace Core.Utility.BaseUtil.SqlDao
{
    public class ServerAliveInfoDao: MSSqlDao
    {
        // Log
        private readonly log4net.ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        // Sp
        private const string SP_SERVER_SET_SERVER_ALIVE_STATUS = "OSCE_iES.sp_Server_SetServerAliveStatus";
        private const string SP_SERVER_PURGE_SERVER_ALIVE_INFO = "OSCE_iES.sp_Server_PurgeServerAliveInfo";
        private const string SP_SERVER_GET_SERVER_ALIVE_INFO_LIST = "OSCE_iES.sp_Server_GetServerAliveInfoList";

        // Table Columns
        public const string COL_SERVER_ID = "ServerID";
        /// <summary>
        /// These column names are used both to read result rows in ParseServerAliveInfo and as
        /// query filter keys in _GetServerAliveInfoListByQueryKVP.
        /// </summary>
        public const string COL_SERVER_GUID = "ServerGuid";
        public const string COL_ALIVE_STATUS = "AliveStatus";
        public const string COL_SSO_STATUS = "SsoStatus";
        public const string COL_ERROR_RESPONSE = "ErrorResponse";
        public const string COL_LAST_UPDATE_TIME = "LastUpdateTime";

        /// <summary>Update server alive status</summary>
        /// <param name="serverAliveInfoDt">Server alive status info</param>
        /// <param name="updateKVP">Update parameters</param>
        /// <remarks>
        /// Parm UpdateKVP:
        /// [1] IsAliveStatusUpdate = Is server alive status update.
        /// [2] IsSsoStatusUpdate   = Is server SSO status update.
        /// [3] HasErrorResponse    = Has error response info.
        /// 
        ///     Parm serverAliveInfoDt: 
        ///     Name           | Type
        ///     ServerID       | char(36)
        ///     AliveStatus    | bit
        ///     SsoStatus      | bit
        ///     ErrorResponse  | nvarchar(max)
        ///     LastUpdateInfo | nvarchar(max)
        /// </remarks>
        public CMEFErrorCode UpdateServerAliveStatus(DataTable serverAliveInfoDt, ParmDictionary updateKVP) 
        {
            m_log.Debug(">>");
            // Starts as Normal and is overwritten by each step in turn, so it ends up holding the
            // first failing step's code or the procedure's result.
            CMEFErrorCode rtnResult = CMEFErrorCode.Normal;

            // Create memory table
            List<string[]> tbColumnList = new List<string[]>()
            { 
                new string[] { COL_SERVER_ID, "CHAR(36)"},
            };

            // Each optional column is added only when its flag key is present, and
            // serverAliveInfoDt is bulk inserted into this table, so the caller's DataTable has to
            // match the same flags; with only IsSsoStatusUpdate given, the columns are ServerID,
            // SsoStatus, LastUpdateInfo.
            if (updateKVP.ContainsKey("IsAliveStatusUpdate"))
            {
                tbColumnList.Add(new string[] { COL_ALIVE_STATUS, VAR_BIT });
            }

            if (updateKVP.ContainsKey("IsSsoStatusUpdate"))
            {
                tbColumnList.Add(new string[] { COL_SSO_STATUS, VAR_BIT });
            }

            // Unlike the two flags above, this column needs the key to be present and its value
            // true; a HasErrorResponse of false leaves the column out.
            if (updateKVP.ContainsKey("HasErrorResponse") ? updateKVP.GetBool("HasErrorResponse") : false)
            {
                tbColumnList.Add(new string[] { COL_ERROR_RESPONSE, "NVARCHAR(MAX)" });
            }

            // LastUpdateInfo is always the last column, whatever flags are given.
            tbColumnList.Add(new string[] { "LastUpdateInfo", "NVARCHAR(MAX)" });

            // A name beginning with # is a SQL Server session-local temp table, and this name is
            // passed on to the procedure as a string.
            string tmpTable = "#ServerAliveStatus";

            // Create memory table and insert data
            if (CMEFErrorResult.IsSucceed((rtnResult = CreateTempTable(tmpTable, tbColumnList))))
            {
                // If the bulk insert fails, its error code is returned to the caller.
                if (CMEFErrorResult.IsSucceed((rtnResult = BulkInsert(tmpTable, serverAliveInfoDt))))
                {
                    // The result of the stored procedure call is returned; a failure to create the
                    // temp table returns that error code.
                    rtnResult = _UpdateServerAliveStatus(tmpTable, updateKVP);
                }

                // Drop memory table
                DropTempTable(tmpTable);
            }

            // The result of DropTempTable is not checked, so it never changes the returned code.
            return rtnResult;
        }

        /// <summary>Get server alive info list</summary>
        public CMEFErrorCode GetServerAliveInfoListByQueryKVP(ParmDictionary queryKVP, out MyDictionary<string, ParmDictionary> serverTuid2RowInfoDic)
        {
            // Created before the query so the caller gets an empty, non-null dictionary even when
            // the query fails.
            serverTuid2RowInfoDic = new MyDictionary<string, ParmDictionary>();

            // Each filter key that is present becomes a procedure parameter, e.g. a queryKVP
            // holding only AliveStatus = 1 sends just @AliveStatus.
            CMEFErrorCode rtnResult = _GetServerAliveInfoListByQueryKVP(queryKVP, out DataTable dt);

            if (CMEFErrorResult.IsSucceed(rtnResult))
            {
                // Disposes the result table once all rows have been copied into dictionaries.
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");

                    foreach (DataRow row in dt.Rows)
                    {
                        ParmDictionary serverRowInfoKVP = ParseServerAliveInfo(row);
                        // Keys are lowercased, so callers must lowercase a server id before
                        // looking it up in this dictionary.
                        serverTuid2RowInfoDic.Add(serverRowInfoKVP.GetString("ServerTuid").ToLower(), serverRowInfoKVP);
                    }
                }
            }

            return rtnResult;
        }

        /// <summary>Purge server alive info by server tuid</summary>
        public CMEFErrorCode PurgeServerAliveInfoByServerTuidList(DataTable serverTuidListDt)
        {
            m_log.Debug(">>");

            CMEFErrorCode rtnResult = _PurgeServerAliveInfoByServerTuidList(serverTuidListDt, out DataTable dt);

            return rtnResult;
        }

        /// <summary>Update server alive info by tmp table</summary>
        private CMEFErrorCode _UpdateServerAliveStatus(string tempTableName, ParmDictionary updateKVP)
        {
            Queue parmQue = new Queue();

            // The procedure receives only the temp table's name and reads the rows from that
            // table.
            parmQue.Enqueue(new object[] { "@TempTableName", SqlDbType.NVarChar, tempTableName});

            if (updateKVP.ContainsKey("IsAliveStatusUpdate"))
            {
                // A present key is sent as TinyInt 1 or 0, so a false flag still sends 0; an
                // absent key omits the parameter.
                parmQue.Enqueue(new object[] { "@IsAliveStatusUpdate", SqlDbType.TinyInt, updateKVP.GetBool("IsAliveStatusUpdate") ? 1 : 0 });
            }

            if (updateKVP.ContainsKey("IsSsoStatusUpdate"))
            {
                parmQue.Enqueue(new object[] { "@IsSsoStatusUpdate", SqlDbType.TinyInt, updateKVP.GetBool("IsSsoStatusUpdate") ? 1 : 0 });
            }

            // Here the key's presence alone decides, so HasErrorResponse = false is sent as 0 even
            // though UpdateServerAliveStatus left the ErrorResponse column out for that value.
            if (updateKVP.ContainsKey("HasErrorResponse"))
            {
                parmQue.Enqueue(new object[] { "@HasErrorResponse", SqlDbType.TinyInt, updateKVP.GetBool("HasErrorResponse") ? 1 : 0 });
            }

            return ExecuteNonQuery(SP_SERVER_SET_SERVER_ALIVE_STATUS, true, parmQue);
        }

        /// <summary>Get server alive info</summary>
        private CMEFErrorCode _GetServerAliveInfoListByQueryKVP(ParmDictionary queryKVP, out DataTable dt)
        {
            Queue parmQue = new Queue();

            if (queryKVP.ContainsKey("ServerTuid"))
            {
                parmQue.Enqueue(new object[] { "@ServerTuid", SqlDbType.NVarChar, queryKVP.GetString("ServerTuid") });
            }

            if (queryKVP.ContainsKey(COL_ALIVE_STATUS))
            {
                // Filter values are read as short and sent as SmallInt, although the same columns
                // are read back as bool in ParseServerAliveInfo.
                parmQue.Enqueue(new object[] { "@AliveStatus", SqlDbType.SmallInt, queryKVP.GetShort(COL_ALIVE_STATUS) });
            }

            if (queryKVP.ContainsKey(COL_SSO_STATUS))
            {
                parmQue.Enqueue(new object[] { "@SsoStatus", SqlDbType.SmallInt, queryKVP.GetShort(COL_SSO_STATUS) });
            }

            return ExecuteReader(SP_SERVER_GET_SERVER_ALIVE_INFO_LIST, true, parmQue, out dt);
        }

        /// <summary>Purge server alive info by tmp table</summary>
        private CMEFErrorCode _PurgeServerAliveInfoByServerTuidList(DataTable serverTuidListDt, out DataTable dt)
        {
            m_log.Debug(">>");

            // Assigned first so the out parameter has a value on every path, including a failed
            // temp table creation or bulk insert.
            dt = null;

            CMEFErrorCode rtnResult;
            // Create memory table
            string serverTuidListTable;
            List<string[]> tbColumnList  = new List<string[]>()
            { 
                new string[] { COL_SERVER_GUID, "CHAR(36)"},
            };

            // This CreateTempTable overload returns the table name through its out parameter,
            // unlike the fixed name used in UpdateServerAliveStatus.
            if (CMEFErrorResult.IsSucceed((rtnResult = CreateTempTable(out serverTuidListTable, tbColumnList))))
            {
                // Insert data
                if (CMEFErrorResult.IsSucceed((rtnResult = BulkInsert(serverTuidListTable, serverTuidListDt))))
                {
                    Queue parmQue = new Queue();

                    // The procedure finds the GUIDs to purge through the temp table name and
                    // returns its affected rows into dt.
                    parmQue.Enqueue(new object[] { "@ServerTuidTmpTable", SqlDbType.NVarChar, serverTuidListTable });

                    // Get affected info
                    rtnResult = ExecuteReader(SP_SERVER_PURGE_SERVER_ALIVE_INFO, true, parmQue, out dt);
                }

                // Drop memory table
                DropTempTable(serverTuidListTable);
            }

            return rtnResult;
        }

        /// <summary>Parse Server Alive Info</summary>
        private ParmDictionary ParseServerAliveInfo(DataRow row)
        {
            ParmDictionary serverAliveInfoKVP = new ParmDictionary();

            // The ServerID column is stored under the key ServerTuid, the same key used as a query
            // filter and read back in GetServerAliveInfoListByQueryKVP.
            serverAliveInfoKVP.SetString("ServerTuid", (string)row[COL_SERVER_ID]);
            serverAliveInfoKVP.SetBool(COL_ALIVE_STATUS, (bool)row[COL_ALIVE_STATUS]);
            serverAliveInfoKVP.SetBool(COL_SSO_STATUS, (bool)row[COL_SSO_STATUS]);
            serverAliveInfoKVP.SetString(COL_ERROR_RESPONSE, (string)row[COL_ERROR_RESPONSE]);
            // Each direct cast needs a non-null column of exactly that CLR type; a DBNull or an
            // unexpected column type throws InvalidCastException.
            serverAliveInfoKVP.SetInt(COL_LAST_UPDATE_TIME, (int)row[COL_LAST_UPDATE_TIME]);

            return serverAliveInfoKVP;
        }
    }
}
