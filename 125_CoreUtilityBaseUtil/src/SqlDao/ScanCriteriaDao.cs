using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using log4net;

namespace Core.Utility.BaseUtil.SqlDao
{
    /// <summary>
    /// SQL DAO for iES scan criteria.
    /// </summary>
    public class ScanCriteriaDao : MSSqlDao, Interface.IScanCriteriaDao
    {
        //log4net
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        #region define SP
        private const string SP_SCAN_CRITERIA_INSERT_CRITERIA = "OSCE_iES.sp_ScanCriteria_InsertScanCriteria";
        private const string SP_SCAN_CRITERIA_GET_ROW_BY_ID = "OSCE_iES.sp_ScanCriteria_GetRowById";
        private const string SP_SCAN_CRITERIA_GET_SCAN_CRITERIA_BY_SCAN_SUMMARY_GUID_LIST = "OSCE_iES.sp_ScanCriteria_GetScanCriteriaByScanSummaryGuidList";
        #endregion define SP

        #region define scan cirteria column name
        public const string COL_CRITERIA_ID = "CriteriaId";
        public const string COL_CRITERIA_HASH_ID = "CriteriaHashId";
        public const string COL_CRITERIA_NAME = "CriteriaName";
        public const string COL_CRITERIA_CONTENT = "CriteriaContent";
        public const string COL_CREATED_TIME = "CreatedTime";
        public const string COL_UPDATED_TIME = "UpdatedTime";
        #endregion define scan cirteria column name

        #region define scan summary name
        public const string COL_SCANSUMMARY_GUID = "ScanSummaryGuid";
        #endregion define scan cirteria column name

        #region Interface implements

        /// <summary>
        /// Insert scan criteria to database.
        /// </summary>
        /// <param name="criteriaName">Criteria name.</param>
        /// <param name="criteriaHashId">Criteria hash id.</param>
        /// <param name="criteriaContent">criteria content.</param>
        /// <param name="scanCriteriaDic">Scan criteria dictionary.</param>
        /// <returns>CMEF error code.</returns>
        public CMEFErrorCode InsertScanCriteria(string criteriaName, string criteriaHashId, string criteriaContent,  out ParmDictionary scanCriteriaDic)
        {
            m_log.Debug(string.Format(">> [criteriaName={0}] [criteriaHashId={1}]", criteriaName, criteriaHashId));

            scanCriteriaDic = new ParmDictionary();

            CMEFErrorCode _err;

            DataTable dt;
            // The stored procedure must return the inserted row; only the first row is parsed.
            if (CMEFErrorResult.IsSucceed(_err = _InsertScanCriteria(criteriaName, criteriaHashId, criteriaContent, out dt)))
            {
                using (dt)
                {
                    if (dt.Rows.Count > 0)
                    {
                        scanCriteriaDic = ParseScanCriteriaInfo(dt.Rows[0]);
                    }
                    else
                    {
                        // No returned row is reported as Empty with an empty dictionary, not as a
                        // failure.
                        return CMEFErrorCode.Empty;
                    }
                }
            }

            // A failed query returns its code rather than throwing, leaving scanCriteriaDic empty.
            return _err;
        }

        /// <summary>
        /// Get scan criteria by criteriaId.
        /// </summary>
        /// <param name="criteriaId">Criteria id.</param>
        /// <param name="scanCriteriaDic">Scan criteria dictionary.</param>
        /// <returns>CMEF error code.</returns>
        public CMEFErrorCode GetScanCriteriaById(long criteriaId, out ParmDictionary scanCriteriaDic)
        {
            m_log.Debug(string.Format(">> [criteriaId={0}]", criteriaId));

            scanCriteriaDic = new ParmDictionary();

            CMEFErrorCode _err;

            DataTable dt;
            if (CMEFErrorResult.IsSucceed(_err = _GetScanCriteriaById(criteriaId, out dt)))
            {
                using (dt)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first row is used, so an id matching several rows still yields
                        // one entry.
                        scanCriteriaDic = ParseScanCriteriaInfo(dt.Rows[0]);
                    }
                    else
                    {
                        return CMEFErrorCode.Empty;
                    }
                }
            }
            return _err;
        }

        /// <summary>
        /// Get scan criteria data form database by scanSummaryGuid.
        /// </summary>
        /// <param name="tb">Data table includes guid list.</param>
        /// <param name="isShowAllCriteriaContent">Return all criteria content or not.</param>
        /// <param name="scanCriteriaDicList">Scan criteria dictionary list.</param>
        /// <returns>CMEF error code.</returns>
        public CMEFErrorCode GetScanCriteriaByScanSummaryGuidList(DataTable tb, bool isShowAllCriteriaContent, out List<ParmDictionary> scanCriteriaDicList)
        {
            m_log.Debug(">>");

            // Starts as Succeed; each step below stores its own result code, so the first
            // failing step's code is returned with an empty list.
            CMEFErrorCode _err = CMEFErrorCode.Succeed;

            scanCriteriaDicList = new List<ParmDictionary>();

            DataTable dt;

            List<String[]> _cols = new List<String[]>();
            // The leading # makes this a session temp table, so create, insert, query and drop
            // must all run on one connection for the name to resolve.
            String _tempTableName = "#ScanCriteriaByGuidList";

            // Each entry is a column name and SQL type; tb must have a matching ScanSummaryGuid
            // column for the bulk insert.
            _cols.Add(new String[] { COL_SCANSUMMARY_GUID, "CHAR(36)" });

            if (CMEFErrorResult.IsSucceed(_err = base.CreateTempTable(_tempTableName, _cols)))
            {
                if (CMEFErrorResult.IsSucceed(_err = base.BulkInsert(_tempTableName, tb)))
                {
                    // The stored procedure gets the temp table name as a parameter, not its rows.
                    _err = _GetScanCriteriaByScanSummaryGuidList(_tempTableName, isShowAllCriteriaContent, out dt);

                    // dt is used even when the query failed, so a failed query must still leave a
                    // table here or this throws.
                    using (dt)
                    {
                        m_log.Debug(String.Format("[dt.Rows.Count]={0}", dt.Rows.Count));

                        foreach (DataRow row in dt.Rows)
                        {
                            scanCriteriaDicList.Add(ParseScanCriteriaInfoWithScanSummaryGuid(row));
                        }
                    }
                }

                // The drop runs whether the insert or query succeeded, but not if either one threw
                // first.
                base.DropTempTable(_tempTableName);
            }

            return _err;
        }

        #endregion    

        #region private
        /// <summary>
        /// Insert scan criteria to DB by SP.
        /// </summary>
        /// <param name="criteriaName">Criteria name.</param>
        /// <param name="criteriaHashId">Criteria CriteriaHashId.</param>
        /// <param name="criteriaContent">Criteria content.</param>
        /// <param name="dt">Returned data table.</param>
        /// <returns>CMEF error code.</returns>
        private CMEFErrorCode _InsertScanCriteria(string criteriaName, string criteriaHashId, string criteriaContent, out DataTable dt)
        {
            m_log.Debug(string.Format(">> [criteriaName]={0}; [criteriaHashId]={1};", criteriaName, criteriaHashId));
            Queue paraQueue = new Queue();
            paraQueue.Enqueue(new Object[] { "@CriteriaName", SqlDbType.NVarChar, criteriaName });
            // SqlDbType.Char is fixed-length, so a shorter hash may be stored right-padded with
            // spaces.
            paraQueue.Enqueue(new Object[] { "@CriteriaHashId", SqlDbType.Char, criteriaHashId });
            paraQueue.Enqueue(new Object[] { "@CriteriaContent", SqlDbType.NVarChar, criteriaContent });

            return ExecuteReader(SP_SCAN_CRITERIA_INSERT_CRITERIA, true, paraQueue, out dt);
        }

        /// <summary>
        /// Get scan criteria from DB by SP.
        /// </summary>
        /// <param name="criteriaId">Criteria Id.</param>
        /// <returns>CMEF error code.</returns>
        private CMEFErrorCode _GetScanCriteriaById(long criteriaId, out DataTable dt)
        {
            m_log.Debug(string.Format(">> [criteriaId]={0};", criteriaId));
            Queue paraQueue = new Queue();
            paraQueue.Enqueue(new Object[] { "@CriteriaId", SqlDbType.BigInt, criteriaId });
            return ExecuteReader(SP_SCAN_CRITERIA_GET_ROW_BY_ID, true, paraQueue, out dt);
        }


        /// <summary>
        /// Get scan criteria data form database by given temporary table.
        /// </summary>
        /// <param name="tempTableName">temporary table name.</param>
        /// <param name="isShowAllCriteriaContent"> Return all criteria content or not. </param>
        /// <param name="dt"> Returned data table. </param>
        /// <returns>CMEF error code.</returns>
        private CMEFErrorCode _GetScanCriteriaByScanSummaryGuidList(String tempTableName, bool isShowAllCriteriaContent,  out DataTable dt)
        {
            m_log.Debug(">>");
            Queue paraQueue = new Queue();
            paraQueue.Enqueue(new Object[] { "@TempTableName", SqlDbType.NVarChar, tempTableName });

            if (isShowAllCriteriaContent)
            {
                // When false, @IsShowAllCriteriaContent is not sent and the stored procedure
                // default decides.
                paraQueue.Enqueue(new Object[] { "@IsShowAllCriteriaContent", SqlDbType.Bit, 0x1 });
            }

            return ExecuteReader(SP_SCAN_CRITERIA_GET_SCAN_CRITERIA_BY_SCAN_SUMMARY_GUID_LIST, true, paraQueue, out dt);
        }

        /// <summary>
        /// Parse scan criteria info from queried result.
        /// </summary>
        /// <param name="row">Single row from the data table queried from database.</param>
        /// <returns>Scan criteria dictionary.</returns>
        private ParmDictionary ParseScanCriteriaInfo(DataRow row)
        {

            ParmDictionary _scanCriteriaInfo = new ParmDictionary();
            // Direct casts: CriteriaId must be bigint and the string columns non-null, or parsing
            // throws.
            _scanCriteriaInfo.SetLong("criteriaId", (long)row[COL_CRITERIA_ID]);
            _scanCriteriaInfo.SetString("criteriaName", (string)row[COL_CRITERIA_NAME]);
            _scanCriteriaInfo.SetString("criteriaHashId", (string)row[COL_CRITERIA_HASH_ID]);
            _scanCriteriaInfo.SetString("criteriaContent", (string)row[COL_CRITERIA_CONTENT]);
            return _scanCriteriaInfo;
        }

        /// <summary>
        /// Parse scan criteria info from queried result.
        /// </summary>
        /// <param name="row">Single row from the data table queried from database.</param>
        /// <returns>Scan criteria dictionary.</returns>
        private ParmDictionary ParseScanCriteriaInfoWithScanSummaryGuid(DataRow row)
        {

            ParmDictionary _scanCriteriaInfo = new ParmDictionary();
            // The GUID column must come back as uniqueidentifier for this cast, even though the
            // temp table column is CHAR(36).
            _scanCriteriaInfo.SetString("scanSummaryGuid", ((Guid)row[COL_SCANSUMMARY_GUID]).ToString());
            // The criteria columns appear only in some result shapes; without CriteriaName no
            // "scanCriteriaEntity" entry is added.
            if (row.Table.Columns.Contains(COL_CRITERIA_NAME))
            {
                ParmDictionary _criteriaInfo = new ParmDictionary();
                // A guid with no matching criteria yields DBNull columns, mapped to -1 and empty
                // strings.
                _criteriaInfo.SetLong("criteriaId", (Convert.IsDBNull(row[COL_CRITERIA_ID]) ? -1 : (long)row[COL_CRITERIA_ID]));
                _criteriaInfo.SetString("criteriaName", (Convert.IsDBNull(row[COL_CRITERIA_NAME]) ? string.Empty : ((string)row[COL_CRITERIA_NAME])));
                _criteriaInfo.SetString("criteriaContent", (Convert.IsDBNull(row[COL_CRITERIA_CONTENT]) ? string.Empty : ((string)row[COL_CRITERIA_CONTENT])));
                _scanCriteriaInfo.SetParmDictionary("scanCriteriaEntity", _criteriaInfo);
            }
            return _scanCriteriaInfo;
        }
        #endregion
    }
}
