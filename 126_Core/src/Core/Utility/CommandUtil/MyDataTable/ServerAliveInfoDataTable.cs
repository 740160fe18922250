/*
 * Builds a per-server status DataTable, one row per server, whose columns are created lazily by
 * the first add call. AddRowAliveStatus and AddRowSsoStatus share _table and _isInitParameterList,
 * and whichever runs first fixes the column set, so an instance should receive only one kind of
 * row. When the SSO path gets no error, it generates a JSON error from the server's display name,
 * looked up through the server utility. Both methods copy the URL entry of the parameters into
 * LastUpdateInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;


using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using Core.Common.CommonDefinition.CommandSetting;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.CmService;
using Core.Utility.CommandUtil.Util.Interface;

using Newtonsoft.Json.Linq;


using BaseUtil.Database;
namespace Core.Utility.CommandUtil.MyDataTable
{
    /// <summary>
    /// this is to help raw table access SP_ExecuteVoid for Bulk Insert
    /// </summary>
    internal class ServerAliveInfoDataTable
        : IDisposable
    {
        #region Field

        private DataTable _table;
        /// <summary>
        /// Set by the first add call so the columns are built only once; Table stays null until
        /// then.
        /// </summary>
        private bool _isInitParameterList = false;

        #endregion
        
        #region UTIL
        /// <summary>
        /// Used by AddRowSsoStatus to fetch the server's display name for a generated error
        /// response.
        /// </summary>
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();

        #endregion
        #region Properties

        public DataTable Table
        {
            get
            {
                return _table;
            }
        }
        #endregion
        #region Constructor

        public ServerAliveInfoDataTable()
        {
        }

        #endregion
        #region method

        /// <summary>
        /// The column set is fixed by the first call. If that first call passes an empty
        /// errorResponse, the ErrorResponse column is not created, matching the temp table that
        /// ServerAliveInfoDao builds when HasErrorResponse is false.
        /// </summary>
        public void AddRowAliveStatus(string serverTuid, Boolean aliveStatus, ParmDictionary parms, string errorResponse)
        {
            if (!_isInitParameterList)
            {
                this._isInitParameterList = true;
                Queue<DataColumnParameter> parameterList = new Queue<DataColumnParameter>();

                parameterList.Enqueue(new DataColumnParameter("ServerID", "System.String", isAllowDBNull: false));
                parameterList.Enqueue(new DataColumnParameter("AliveStatus", "System.Boolean", isAllowDBNull: false));
                if (!string.IsNullOrEmpty(errorResponse))
                {
                    parameterList.Enqueue(new DataColumnParameter("ErrorResponse", "System.String"));

                }
                parameterList.Enqueue(new DataColumnParameter("LastUpdateInfo", "System.String"));

                _table = DataTableUtil.CreateDataTable(parameterList);
            }

            DataRow newDataRow = _table.NewRow();
            newDataRow["ServerID"] = serverTuid;
            newDataRow["AliveStatus"] = aliveStatus;
            // If the first call had an empty errorResponse, the ErrorResponse column does not
            // exist, and a later non-empty one makes this indexer throw ArgumentException.
            if (!string.IsNullOrEmpty(errorResponse))
            {
                newDataRow["ErrorResponse"] = errorResponse;
               
            }
            // Without a URL entry the column gets an empty string instead of a lookup on a missing
            // key.
            newDataRow["LastUpdateInfo"] = parms.ContainsKey("URL") ? parms.GetString("URL") : string.Empty;
            _table.Rows.Add(newDataRow);
        }

        /// <summary>
        /// ★Server to Add SSO Status
        /// </summary>
        /// <param name="serverTuid"></param>
        /// <param name="ssoStatus"></param>
        /// <param name="parms"></param>
        /// <param name="errorResponse"></param>
        public void AddRowSsoStatus(string serverTuid, Boolean ssoStatus, ParmDictionary parms, string errorResponse = null)
        {
            // If AddRowAliveStatus built the columns first, there is no SsoStatus column and the
            // assignment below throws ArgumentException.
            if (!_isInitParameterList)
            {
                this._isInitParameterList = true;
                Queue<DataColumnParameter> parameterList = new Queue<DataColumnParameter>();

                parameterList.Enqueue(new DataColumnParameter("ServerID", "System.String", isAllowDBNull: false));
                parameterList.Enqueue(new DataColumnParameter("SsoStatus", "System.Boolean", isAllowDBNull: false));
                // Unlike the alive-status path, this path always creates ErrorResponse, because
                // every SSO row gets an error value.
                parameterList.Enqueue(new DataColumnParameter("ErrorResponse", "System.String"));
                parameterList.Enqueue(new DataColumnParameter("LastUpdateInfo", "System.String"));

                _table = DataTableUtil.CreateDataTable(parameterList);
            }

            // The error is generated whenever none is passed, including when ssoStatus is true, so
            // every SSO row carries a non-empty ErrorResponse.
            if (string.IsNullOrEmpty(errorResponse))
            {
                ParmDictionary serverParms = this.m_serverUtil.GetServerListByServerTuid(serverTuid);
                // Serializes a fixed error object as one-line JSON: codes 408 and -100007, the
                // server's display name and GUID, a failure message and an empty content object.
                errorResponse = JObject.FromObject(new ErrorServerResponseContent { httpCode = 408, codeType = 1, serverName = serverParms.GetString("ServerDisplayName"), serverGuid = serverTuid, statusCode = -100007, message = String.Format("Failed to SSO to {0}", serverParms.GetString("ServerDisplayName")), content = JObject.Parse("{}") }).ToString(Newtonsoft.Json.Formatting.None);
            }
            DataRow newDataRow = _table.NewRow();
            newDataRow["ServerID"] = serverTuid;
            newDataRow["SsoStatus"] = ssoStatus;
            newDataRow["ErrorResponse"] = errorResponse;
            newDataRow["LastUpdateInfo"] = parms.ContainsKey("URL") ? parms.GetString("URL") : String.Empty;
            _table.Rows.Add(newDataRow);
        }
        #endregion



        #region IDisposable Members

        public void Dispose()
        {
            // _table stays null if no row was ever added, so the null check keeps Dispose from
            // throwing.
            if (_table != null)
            {
                _table.Dispose();
            }
        }

        #endregion
    }
}
