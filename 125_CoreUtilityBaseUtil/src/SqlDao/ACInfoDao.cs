/*
 * Loads AC records through a stored procedure and turns each result row into a ParmDictionary
 * keyed by short camel-case names. GetACInfo calls _GetACInfo, which runs the procedure with no
 * parameters, and then maps the rows one by one with ParseACInfo. A failed query is raised as an
 * exception, while an empty result is reported through the returned code.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;

using log4net;

using Core.Utility.BaseUtil.SqlDao;

using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;

namespace Core.Utility.BaseUtil.SqlDao
{
    public class ACInfoDao : MSSqlDao
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        #region //// - SP Name - ////
        #region [sp_ACINFO_GET_ROWS]
        private const string SP_ACINFO_GET_ROWS       = "OSCE_iES.sp_ACInfo_GetRows";
        #endregion

        #endregion

        #region //// - Col Name - ////
        private const string COL_AC                   = "AC";
        private const string COL_PRODUCT_CODE         = "ProductCode";
        private const string COL_AP_NAME              = "APName";
        private const string COL_OS_VERSION           = "OSVersion";
        private const string COL_STATUS               = "Status";
        private const string COL_EXPIRED_DATE         = "ExpiredDate";
        #endregion

        #region //// - Public Method - ////
        /// <summary>
        /// Returns a success code with one dictionary per row, or DAO_FIND_NO_ROWS with an empty
        /// list when the procedure returns no rows. A failure code from the query is not returned;
        /// it is turned into a BaseApiError instead. The out list is created before anything else,
        /// so whenever the method returns, the caller has a non-null list.
        /// </summary>
        public CMEFErrorCode GetACInfo(out List<ParmDictionary> acInfoList)
        {
            m_log.Debug(">>");
            acInfoList = new List<ParmDictionary>();
            CMEFErrorCode result;
            DataTable dataTable;
            if ((result = _GetACInfo(out dataTable)).IsSucceed())
            {
                // The table is disposed once every row has been parsed, and only the list of
                // dictionaries is kept.
                using (dataTable)
                {
                    if (dataTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            acInfoList.Add(ParseACInfo(row));
                        }
                    }
                    else
                    {
                        result = CMEFErrorCode.DAO_FIND_NO_ROWS;
                    }
                }
            }
            else
            {
                throw new BaseApiError(CMEFErrorCode.GENERAL_ERROR, "Cannot get AC info.");
            }
            return result;           
        }
        #endregion

        #region //// - Private Method - ////
        private CMEFErrorCode _GetACInfo(out DataTable dt)
        {
            Queue queue = new Queue();
            return ExecuteReader(SP_ACINFO_GET_ROWS, true, queue, out dt);
        }

        /// <summary>
        /// Each column is read by name, so the result set must contain all six columns or the row
        /// indexer throws. The fallbacks passed in are N/A for the text fields, -1 for status, and
        /// the current local time for the expiry date.
        /// </summary>
        private ParmDictionary ParseACInfo(DataRow row)
        {
            ParmDictionary acInfo = new ParmDictionary();
            acInfo.SetStringOrDefault("ac"          , row[COL_AC], "N/A");
            acInfo.SetStringOrDefault("productCode" , row[COL_PRODUCT_CODE], "N/A");
            acInfo.SetStringOrDefault("apName"      , row[COL_AP_NAME], "N/A");
            acInfo.SetStringOrDefault("osVersion"   , row[COL_OS_VERSION], "N/A");
            acInfo.SetIntOrDefault("status"         , row[COL_STATUS], -1);
            acInfo.SetDateTimeOrDefault("expiredDate", row[COL_EXPIRED_DATE], DateTime.Now);
            return acInfo;
        }
        #endregion        

    }
}
