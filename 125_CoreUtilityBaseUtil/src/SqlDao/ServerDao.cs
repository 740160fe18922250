/*
 * Reads server records from SQL Server through the inherited ExecuteReader and turns each result
 * row into a ParmDictionary. Each public method follows the same path. A private helper queues
 * {name, SqlDbType, value} parameter arrays and runs a stored procedure, or a plain SELECT. The
 * public method then parses the returned DataTable with ParseServerInfo or ParseTMCMSDKServerInfo
 * and disposes it. Every public method returns a CMEFErrorCode: a failing query's code passes
 * through unchanged, an empty table becomes CMEF_E_SQL_NO_RESULT, and out values are created
 * before the query so callers never receive null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Newtonsoft.Json;


using Core.Utility.BaseUtil.SqlDao.Interface;
using log4net;
using System.Linq;

namespace Core.Utility.BaseUtil.SqlDao
{
    /// <summary>
    /// Data access for server lists, built on MSSqlDao for query execution and exposed through
    /// IServerDao; the only per-instance state is the logger.
    /// </summary>
    public class ServerDao : MSSqlDao, IServerDao
    {
        #region ServerDao -- Constants
        /// <summary>
        /// OSCE_iES_2_Utility_iESDB_ES_ServerDao
        /// </summary>
        #region OSCE_iES_2_Utility_iESDB_ES_ServerDao

        private const string SP_SERVER_GET_SERVER_LIST = "OSCE_iES.sp_Server_GetServerList";
        /// <summary>
        /// Backs the two single-server lookups (by list ID and by TUID); both send a fixed
        /// ProductType rather than one from the caller.
        /// </summary>
        private const string SP_SERVER_GET_ROWS = "OSCE_iES.sp_Server_GetRows";
        /// <summary>
        /// Used only by _GetTMCMSDKServerInfo, whose rows are parsed by ParseTMCMSDKServerInfo
        /// instead of ParseServerInfo.
        /// </summary>
        private const string SP_SERVER_GET_TMCM_SDK_ROWS = "OSCE_iES.sp_Server_GetTMCMSDKRows";
        #endregion // OSCE_iES_2_Utility_iESDB_ES_ServerDao

        /// <summary>
        /// These values must equal the column names in the procedures' result sets, because the
        /// parse methods index DataRow by them; indexing a column name the table lacks throws
        /// ArgumentException.
        /// </summary>
        public const string COL_HOST = "HOST";
        public const string COL_LAST_UPDATE_TIME = "LastUpdateTime";
        public const string COL_PORT = "PORT";
        public const string COL_PRODUCT_TYPE = "ProductType";
        public const string COL_PROTOCOL = "Protocol";
        public const string COL_SERVER_ALIVE = "ServerAlive";
        /// <summary>
        /// Read as the "ID" column but stored in the output under the key "ServerListId".
        /// </summary>
        public const string COL_SERVERLIST_ID = "ID";
        /// <summary>
        /// Read as "ServerID" but stored under "ServerGuid" by the server parsers and under
        /// "ServerTuid" by ParseServerAliveInfo.
        /// </summary>
        public const string COL_SERVER_ID = "ServerID";
        public const string COL_SERVER_NAME = "ServerName";
        public const string COL_SERVER_DISPLAY_NAME = "ServerDisplayName";
        public const string COL_MACHINE_GUID = "MachineGuid";
        public const string COL_MACHINE_NAME = "MachineName";
        public const string COL_MAC_ADDRESS_LIST = "MacAddressList";
        public const string COL_ALIVE_STATUS = "AliveStatus";
        public const string COL_SSO_STATUS = "SsoStatus";
        public const string COL_ERROR_RESPONSE = "ErrorResponse";
        #endregion // ServerDao -- Constants

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        #region IServerDao -- Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ServerDao()
            : base()
        {
        }
        #endregion // IServerDao -- Constructor

        #region IServerDao -- public function
        /// <summary>
        /// GetServerList
        /// </summary>
        /// <param name="serverInfos">OUTPUT</param>
        /// <returns></returns>
        public CMEFErrorCode GetServerList(int serverType, out Dictionary<string, ParmDictionary> serverInfos)
        {
            m_log.Debug($">> [serverType]={serverType}");

            // Allocated before the query so a failed or empty lookup still hands the caller an
            // empty dictionary.
            serverInfos = new Dictionary<string, ParmDictionary>();
            CMEFErrorCode rt = CMEFErrorCode.CMEF_SUCCESS;
            var tempParmDict = new ParmDictionary();

            DataTable dtGetServerList;
            // Assigning rt inside the condition keeps the query's own failure code as the return
            // value when it fails.
            if (CMEFErrorResult.IsSucceed(rt = _GetServerInfoList(serverType, out dtGetServerList)))
            {
                // The table is disposed once its rows are copied into dictionaries; the parsed
                // values are strings, ints and bools taken out of the row.
                using (dtGetServerList)
                {
                    if (dtGetServerList.Rows.Count > 0)
                    {
                        foreach (var row in dtGetServerList.Rows)
                        {
                            tempParmDict = ParseServerInfo((DataRow)row);
                            // Rows are keyed by ServerGuid, so two rows with the same ServerID
                            // leave one entry holding the later row.
                            serverInfos[tempParmDict.GetString("ServerGuid")] = tempParmDict;
                        }
                    }
                    else
                    {
                        // A successful query that returns no rows is reported as an error, even
                        // though serverInfos is still valid and empty.
                        rt = CMEFErrorCode.CMEF_E_SQL_NO_RESULT;
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// GetTMCMSDKServerInfo
        /// </summary>
        /// <param name="tmcmSDKServerInfoList">OUTPUT</param>
        /// <returns></returns>
        public CMEFErrorCode GetTMCMSDKServerInfo(ParmDictionary queryKVP, out List<ParmDictionary> tmcmSDKServerInfoList)
        {
            // The whole query dictionary is serialized to JSON for the debug line, so it runs even
            // when it is only logged.
            m_log.Debug($">> [queryKVP={JsonConvert.SerializeObject(queryKVP)}]");

            tmcmSDKServerInfoList = new List<ParmDictionary>();
            CMEFErrorCode rt = CMEFErrorCode.CMEF_SUCCESS;

            DataTable dtTMCMSDKServerInfoList;
            if (CMEFErrorResult.IsSucceed(rt = _GetTMCMSDKServerInfo(queryKVP, out dtTMCMSDKServerInfoList)))
            {
                using (dtTMCMSDKServerInfoList)
                {
                    m_log.Debug($" [dt.Rows.Count={dtTMCMSDKServerInfoList.Rows.Count}]");

                    if (dtTMCMSDKServerInfoList.Rows.Count > 0)
                    {
                        foreach (var row in dtTMCMSDKServerInfoList.Rows)
                        {
                            // Unlike the GUID-keyed lookups, every row is kept in result order and
                            // duplicates are not merged.
                            tmcmSDKServerInfoList.Add(ParseTMCMSDKServerInfo((DataRow)row));
                        }
                    }
                    else
                    {
                        rt = CMEFErrorCode.CMEF_E_SQL_NO_RESULT;
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// GetServerListByScanScheduleId
        /// </summary>
        /// <param name="scanScheduleId">INPUT</param>
        /// <param name="userInfo">INPUT</param>
        /// <param name="productType">INPUT</param>
        /// <param name="serverInfos">OUTPUT</param>
        /// <returns></returns>
        public CMEFErrorCode GetServerListByScanScheduleId(long scanScheduleId, TMCM_UserInfo userInfo, int productType, out Dictionary<string, ParmDictionary> serverInfos)
        {
            m_log.Debug($">> [scanScheduleId]={scanScheduleId},[productType]={productType}");

            serverInfos = new Dictionary<string, ParmDictionary>();
            CMEFErrorCode rt = CMEFErrorCode.CMEF_SUCCESS;
            var tempParmDict = new ParmDictionary();

            DataTable dtServerInfoListByScanScheduleId;
            // Uses the same procedure as GetServerList but adds the schedule ID and the user's
            // account GUID as filters.
            if (CMEFErrorResult.IsSucceed(rt = _GetServerInfoListByScanScheduleId(scanScheduleId, userInfo, productType, out dtServerInfoListByScanScheduleId)))
            {
                using (dtServerInfoListByScanScheduleId)
                {
                    if (dtServerInfoListByScanScheduleId.Rows.Count > 0)
                    {
                        foreach (var row in dtServerInfoListByScanScheduleId.Rows)
                        {
                            tempParmDict = ParseServerInfo((DataRow)row);
                            // Same overwrite-on-duplicate keying by ServerGuid as GetServerList.
                            serverInfos[tempParmDict.GetString("ServerGuid")] = tempParmDict;
                        }
                    }
                    else
                    {
                        rt = CMEFErrorCode.CMEF_E_SQL_NO_RESULT;
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// GetServerListByServerListId
        /// </summary>
        /// <param name="serverListId">INPUT</param>
        /// <param name="serverInfoDic">OUTPUT</param>
        /// <returns></returns>
        public CMEFErrorCode GetServerListByServerListId(int serverListId, out ParmDictionary serverInfoDic)
        {
            m_log.Debug($">> [serverListId]={serverListId}");

            serverInfoDic = new ParmDictionary();
            CMEFErrorCode rt = CMEFErrorCode.CMEF_SUCCESS;

            DataTable dtServerInfoByServerListId;
            if (CMEFErrorResult.IsSucceed(rt = _GetServerListByServerListId(serverListId, out dtServerInfoByServerListId)))
            {
                using (dtServerInfoByServerListId)
                {
                    if (dtServerInfoByServerListId.Rows.Count > 0)
                    {
                        // Only the first row is parsed; any further rows for this list ID are
                        // ignored.
                        serverInfoDic = ParseServerInfo(dtServerInfoByServerListId.Rows[0]);
                    }
                    else
                    {
                        rt = CMEFErrorCode.CMEF_E_SQL_NO_RESULT;
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// GetServerListByServerTuid
        /// </summary>
        /// <param name="serverTuid">INPUT</param>
        /// <param name="serverInfoDic">OUTPUT</param>
        /// <returns></returns>
        public CMEFErrorCode GetServerListByServerTuid(string serverTuid, out ParmDictionary serverInfoDic)
        {
            m_log.Debug($">> [serverTuid]={serverTuid}");

            serverInfoDic = new ParmDictionary();
            CMEFErrorCode rt = CMEFErrorCode.CMEF_SUCCESS;

            DataTable dtServerInfoByServerId;
            if (CMEFErrorResult.IsSucceed(rt = _GetServerListByServerTuid(serverTuid, out dtServerInfoByServerId)))
            {
                using (dtServerInfoByServerId)
                {
                    if (dtServerInfoByServerId.Rows.Count > 0)
                    {
                        // Only the first row is used, so a TUID matching several rows yields
                        // whichever the procedure returns first.
                        serverInfoDic = ParseServerInfo(dtServerInfoByServerId.Rows[0]);
                    }
                    else
                    {
                        rt = CMEFErrorCode.CMEF_E_SQL_NO_RESULT;
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// GetServerListByScanSummaryId
        /// </summary>
        /// <param name="scanSummaryId">INPUT</param>
        /// <param name="userInfo">INPUT</param>
        /// <param name="serverInfos">OUTPUT</param>
        /// <returns></returns>
        public CMEFErrorCode GetServerListByScanSummaryId(long scanSummaryId, TMCM_UserInfo userInfo, int productType, out Dictionary<string, ParmDictionary> serverInfos)
        {
            m_log.Debug($">> [scanSummaryId]={scanSummaryId},[productType]={productType}");

            serverInfos = new Dictionary<string, ParmDictionary>();
            CMEFErrorCode rt = CMEFErrorCode.CMEF_SUCCESS;

            DataTable dtServerInfoListByScanSummaryId;
            // Same procedure as the schedule lookup, filtered by scan summary ID and the user's
            // account GUID instead.
            if (CMEFErrorResult.IsSucceed(rt = _GetServerInfoListByScanSummaryId(scanSummaryId, userInfo, productType, out dtServerInfoListByScanSummaryId)))
            {
                using (dtServerInfoListByScanSummaryId)
                {
                    if (dtServerInfoListByScanSummaryId.Rows.Count > 0)
                    {
                        foreach (var row in dtServerInfoListByScanSummaryId.Rows)
                        {
                            ParmDictionary tempParmDict = ParseServerInfo((DataRow)row);
                            serverInfos[tempParmDict.GetString("ServerGuid")] = tempParmDict;
                        }
                    }
                    else
                    {
                        rt = CMEFErrorCode.CMEF_E_SQL_NO_RESULT;
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// utcDateTime is a ref parameter: it is left untouched if the query fails, taken from the
        /// database on success, and set from the local clock when no row comes back.
        /// </summary>
        public CMEFErrorCode GetDBUTCDateTime(ref System.DateTime utcDateTime)
        {
            m_log.Debug(">>");
            CMEFErrorCode rt = CMEFErrorCode.CMEF_SUCCESS;

            DataTable dtGetDBUTCDateTime;
            if (CMEFErrorResult.IsSucceed(rt = _GetDateBaseUTCDateTime(out dtGetDBUTCDateTime)))
            {
                using (dtGetDBUTCDateTime)
                {
                    if (dtGetDBUTCDateTime.Rows.Count > 0)
                    {
                        // SYSUTCDATETIME returns datetime2, which the reader yields as DateTime,
                        // so the first column of the first row is cast directly.
                        utcDateTime = (DateTime)dtGetDBUTCDateTime.Rows[0][0];
                    }
                    else
                    {
                        // Falls back to this machine's UTC clock, so callers get a usable time
                        // even though the return code signals NO_RESULT.
                        utcDateTime = DateTime.UtcNow;

                        m_log.Warn($"<< [code] = CMEF_E_SQL_NO_RESULT");
                        rt = CMEFErrorCode.CMEF_E_SQL_NO_RESULT;
                    }
                }
            }

            return rt;
        }
        #endregion // IServerDao -- public function

        #region IServerDao -- private function
        /// <summary>
        /// Runs literal SQL text rather than a procedure name, which is why the second argument is
        /// false; string.Format with no arguments returns the text unchanged.
        /// </summary>
        private CMEFErrorCode _GetDateBaseUTCDateTime(out DataTable dtOutput)
        {
             string strCommand
               = string.Format("SELECT SYSUTCDATETIME()");

            return ExecuteReader(strCommand, false, out dtOutput);
        }

        private CMEFErrorCode _GetServerInfoList(int productType, out DataTable dt)
        {
            var queueParam = new Queue();
            // Each queued parameter is an object[] of {parameter name, SqlDbType, value}, the
            // shape every helper here passes to ExecuteReader.
            queueParam.Enqueue(new object[] { "@ProductType", SqlDbType.Int, productType });

            return ExecuteReader(SP_SERVER_GET_SERVER_LIST, true, queueParam, out dt);
        }

        private CMEFErrorCode _GetTMCMSDKServerInfo(ParmDictionary queryKVP, out DataTable dt)
        {
            m_log.Debug($"<<");

            var queueParam = new Queue();
            // Both parameters are optional: a key missing from queryKVP means the parameter is not
            // sent at all, leaving the procedure's default in effect.
            if (queryKVP.ContainsKey("ProductTypeIntList"))
            {
                var productTypeIntList = queryKVP.GetIntList("ProductTypeIntList");
                // Turns the int list into one CSV string, e.g. [1, 3, 7] becomes "1,3,7"; an empty
                // list sends an empty string.
                var productTypeCsvList = string.Join(",", productTypeIntList.Select(x => x));

                m_log.Debug($"_GetTMCMSDKServerInfo [ProductTypeCsvList={productTypeCsvList}]");

                queueParam.Enqueue(new object[] { "@ProductTypeCsvList", SqlDbType.NVarChar, productTypeCsvList });
            }

            if (queryKVP.ContainsKey("IsOnlyES"))
            {
                // Sent as SmallInt, so the int from queryKVP must fit in the range −32768 to
                // 32767.
                queueParam.Enqueue(new object[] { "@IsOnlyES", SqlDbType.SmallInt, queryKVP.GetInt("IsOnlyES") });
            }

            return ExecuteReader(SP_SERVER_GET_TMCM_SDK_ROWS, true, queueParam, out dt);
        }

        private CMEFErrorCode _GetServerInfoListByScanScheduleId(long scanScheduleId, TMCM_UserInfo userInfo, int productType, out DataTable dt)
        {
            var queueParam = new Queue();
            queueParam.Enqueue(new object[] { "@ScanScheduleId", SqlDbType.BigInt, scanScheduleId });
            // userInfo is dereferenced here, so a null userInfo throws NullReferenceException
            // before any query runs.
            queueParam.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });
            queueParam.Enqueue(new object[] { "@ProductType", SqlDbType.Int, productType });

            return ExecuteReader(SP_SERVER_GET_SERVER_LIST, true, queueParam, out dt);
        }

        private CMEFErrorCode _GetServerListByServerListId(int serverListId, out DataTable dt)
        {
            var queueParam = new Queue();
            queueParam.Enqueue(new object[] { "@ServerListId", SqlDbType.BigInt, serverListId });
            // The int list ID is sent as BigInt; the product type is fixed at 15 whatever server
            // is asked for.
            queueParam.Enqueue(new object[] { "@ProductType", SqlDbType.Int, 15 });

            return ExecuteReader(SP_SERVER_GET_ROWS, true, queueParam, out dt);
        }

        private CMEFErrorCode _GetServerListByServerTuid(string serverTuid, out DataTable dt)
        {
            var queueParam = new Queue();
            // The TUID string is sent as Char, matching how the account GUID is passed in the scan
            // lookups.
            queueParam.Enqueue(new object[] { "@ServerTuid", SqlDbType.Char, serverTuid });
            queueParam.Enqueue(new object[] { "@ProductType", SqlDbType.Int, 15 });

            return ExecuteReader(SP_SERVER_GET_ROWS, true, queueParam, out dt);
        }

        private CMEFErrorCode _GetServerInfoListByScanSummaryId(long scanSummaryId, TMCM_UserInfo userInfo, int productType, out DataTable dt)
        {
            var queueParam = new Queue();
            queueParam.Enqueue(new object[] { "@ScanSummaryId", SqlDbType.BigInt, scanSummaryId });
            queueParam.Enqueue(new object[] { "@CMAccountGuid", SqlDbType.Char, userInfo.userGuid });
            queueParam.Enqueue(new object[] { "@ProductType", SqlDbType.Int, productType });

            return ExecuteReader(SP_SERVER_GET_SERVER_LIST, true, queueParam, out dt);
        }

        /// <summary>
        /// Builds the common server dictionary; the seven required columns are cast directly, so a
        /// DBNull in any of them throws InvalidCastException and aborts the whole list.
        /// </summary>
        private ParmDictionary ParseServerInfo(DataRow row)
        {
            var serverInfoDict = new ParmDictionary();
            serverInfoDict.SetString("ServerGuid", (string)row[COL_SERVER_ID]);
            serverInfoDict.SetString(COL_SERVER_NAME, (string)row[COL_SERVER_NAME]);
            serverInfoDict.SetString(COL_SERVER_DISPLAY_NAME, (string)row[COL_SERVER_DISPLAY_NAME]);
            serverInfoDict.SetInt("ServerListId", (int)row[COL_SERVERLIST_ID]);
            serverInfoDict.SetString("Host", (string)row[COL_HOST]);
            serverInfoDict.SetString(COL_PROTOCOL, (string)row[COL_PROTOCOL]);
            serverInfoDict.SetInt("Port", (int)row[COL_PORT]);
            // ServerAlive is read only if the result set has that column; when it is present,
            // DBNull becomes false, and when it is absent the key is simply missing.
            if (row.Table.Columns.Contains(COL_SERVER_ALIVE))
            {
                serverInfoDict.SetBool(COL_SERVER_ALIVE,
                    !DBNull.Value.Equals(row[COL_SERVER_ALIVE]) ? (bool)row[COL_SERVER_ALIVE] : false);
            }
            if (row.Table.Columns.Contains(COL_LAST_UPDATE_TIME))
            {
                // A NULL LastUpdateTime is stored as -1, so callers must treat -1 as "no update
                // time" rather than as a real value.
                serverInfoDict.SetInt(COL_LAST_UPDATE_TIME,
                    !DBNull.Value.Equals(row[COL_LAST_UPDATE_TIME]) ? (int)row[COL_LAST_UPDATE_TIME] : -1);
            }
            return serverInfoDict;
        }

        /// <summary>
        /// Only MachineName and MacAddressList tolerate DBNull, turning it into an empty string;
        /// ServerID, ProductType and ServerName must be non-null.
        /// </summary>
        private ParmDictionary ParseTMCMSDKServerInfo(DataRow row)
        {
            var tmcmSDKServerDict = new ParmDictionary();
            tmcmSDKServerDict.SetString("ServerGuid", (string)row[COL_SERVER_ID]);
            tmcmSDKServerDict.SetInt(COL_PRODUCT_TYPE, (int)row[COL_PRODUCT_TYPE]);
            tmcmSDKServerDict.SetString(COL_SERVER_NAME, (string)row[COL_SERVER_NAME]);
            tmcmSDKServerDict.SetString(COL_MACHINE_NAME, !DBNull.Value.Equals(row[COL_MACHINE_NAME]) ? (string)row[COL_MACHINE_NAME] : string.Empty);
            tmcmSDKServerDict.SetString(COL_MAC_ADDRESS_LIST, !DBNull.Value.Equals(row[COL_MAC_ADDRESS_LIST]) ? (string)row[COL_MAC_ADDRESS_LIST] : string.Empty);
            return tmcmSDKServerDict;
        }

        /// <summary>
        /// Every column is cast directly, so any DBNull in the five alive-status columns throws
        /// InvalidCastException.
        /// </summary>
        private ParmDictionary ParseServerAliveInfo(DataRow row)
        {
            var serverAliveDict = new ParmDictionary();
            serverAliveDict.SetString("ServerTuid", (string)row[COL_SERVER_ID]);
            serverAliveDict.SetBool(COL_ALIVE_STATUS, (bool)row[COL_ALIVE_STATUS]);
            serverAliveDict.SetBool(COL_SSO_STATUS, (bool)row[COL_SSO_STATUS]);
            serverAliveDict.SetString(COL_ERROR_RESPONSE, (string)row[COL_ERROR_RESPONSE]);
            serverAliveDict.SetInt(COL_LAST_UPDATE_TIME, (int)row[COL_LAST_UPDATE_TIME]);
            return serverAliveDict;
        }
        #endregion
    }
}
