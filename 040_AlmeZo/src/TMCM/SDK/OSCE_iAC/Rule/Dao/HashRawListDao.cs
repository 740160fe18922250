/*
 * Wraps three stored procedures that read, insert and duplicate stored raw records, and turns each
 * one's result into out values plus an IacErrorCode. Every public method follows the same path:
 * build a parameter dictionary keyed with "@" names, call the shared SqlUtility with the fixed
 * timeout, read only the first returned row, then pick the error code. Created times come back
 * from the database as date text and are turned into whole seconds since 1970-01-01. Every
 * exception is caught, logged with the method name and reported as SQL_EXCEPTION, so callers must
 * check the returned code rather than expect a throw.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule.Dao
{
    public class HashRawListDao
    {
        private readonly ILog m_log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);
        /// <summary>
        /// Passed as the timeout argument to every GetDataTable call in this class.
        /// </summary>
        private const int SQL_TIMEOUT = 30;
        private const string SP_GET_RAW = "OSCE_iAC.sp_GetRaw";
        private const string SP_INSERT_RAW = "OSCE_iAC.sp_InsertRaw";
        private const string SP_DUPLICATE_RAW = "OSCE_iAC.sp_DuplicateRaw";
        /// <summary>
        /// Created once in the constructor and shared by all methods of this instance.
        /// </summary>
        private SqlUtility m_sqlUtility;

        public HashRawListDao()
        {
            this.m_sqlUtility = new SqlUtility();
        }

        /// <summary>
        /// Reads the metadata of one raw record through sp_GetRaw, always sending IsImport as 0,
        /// and returns all three values as strings.
        /// </summary>
        public IacErrorCode GetRawInfo(string rawGuid, out string createdTime, out string totalCount, out string duplicateCount)
        {
            IacErrorCode errCode = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            createdTime = null;
            totalCount = null;
            duplicateCount = null;

            try
            {
                Dictionary<string, object> dicParams = new Dictionary<string, object>
                {
                    { string.Format("@{0}", "RawGuid"), rawGuid },
                    { string.Format("@{0}", "IsImport"), 0 }
                };

                DataTable dt = this.m_sqlUtility.GetDataTable(HashRawListDao.SP_GET_RAW, dicParams, HashRawListDao.SQL_TIMEOUT, true);
                foreach (DataRow row in dt.Rows)
                {
                    // Worked example: a CreatedTime of 1970-01-02 00:00:00 subtracts to 86400
                    // seconds and is returned as "86400". The parsed value's DateTimeKind is not
                    // looked at, so it is counted as if it were UTC.
                    createdTime = ((int) DateTime.Parse(row["CreatedTime"].ToString()).Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                    totalCount = row["RecordCount"].ToString();
                    duplicateCount = row["DuplicateCount"].ToString();
                    // Only the first row is used; any further rows are ignored.
                    break;
                }

                // DataRow values never turn into null through ToString, because a database NULL
                // arrives as DBNull whose text is empty. So any returned row yields SUCCESS, and
                // only an empty result leaves the outs null and gives SQL_NO_RESULT.
                errCode = (createdTime != null && totalCount != null && duplicateCount != null) ? IacErrorCode.SUCCESS : IacErrorCode.SQL_NO_RESULT;
            }
            catch (SqlException exc)
            {
                errCode = IacErrorCode.SQL_EXCEPTION;
                this.m_log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, HashRawListDao.SP_GET_RAW, exc.ToString());
            }
            catch (Exception exc)
            {
                // Non-SQL failures, such as a FormatException from DateTime.Parse on unexpected
                // date text, are reported as SQL_EXCEPTION too. Unlike the SqlException branch,
                // the log line does not name the procedure.
                errCode = IacErrorCode.SQL_EXCEPTION;
                this.m_log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exc.ToString());
            }

            return errCode;
        }


        /// <summary>
        /// Same procedure as GetRawInfo, but the caller chooses the IsImport flag and gets the
        /// RawData column back instead of the counts.
        /// </summary>
        public IacErrorCode GetRaw(string rawGuid, bool isImport, out string outputData)
        {
            IacErrorCode errCode = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            outputData = null;

            try
            {
                Dictionary<string, object> dicParams = new Dictionary<string, object>
                {
                    { string.Format("@{0}", "RawGuid"), rawGuid },
                    { string.Format("@{0}", "IsImport"), (isImport? 1:0) }
                };

                DataTable dt = this.m_sqlUtility.GetDataTable(HashRawListDao.SP_GET_RAW, dicParams, HashRawListDao.SQL_TIMEOUT, true);
                foreach (DataRow row in dt.Rows)
                {
                    outputData = row["RawData"].ToString();
                    break;
                }

                errCode = (outputData != null ) ? IacErrorCode.SUCCESS : IacErrorCode.SQL_NO_RESULT;
            }
            catch (SqlException exc)
            {
                errCode = IacErrorCode.SQL_EXCEPTION;
                this.m_log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, HashRawListDao.SP_GET_RAW, exc.ToString());
            }
            catch (Exception exc)
            {
                errCode = IacErrorCode.SQL_EXCEPTION;
                this.m_log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exc.ToString());
            }

            return errCode;
        }

        /// <summary>
        /// Insert path without a caller GUID: null is passed on, and the status the insert returns
        /// is discarded.
        /// </summary>
        public IacErrorCode InsertNewRaw(string body, int recordCount, int duplicateCount, out string rawGuid, out int rawCreatedTime)
        {
            return this.InsertNewRaw(body, recordCount, duplicateCount, null, out rawGuid, out rawCreatedTime, out _);
        }

        /// <summary>
        /// Import path: the caller supplies the GUID, so the GUID the procedure returns is
        /// discarded and only time and status come back.
        /// </summary>
        public IacErrorCode InsertNewRawForImport(string body, int recordCount,  int duplicateCount, string rawGuid, out int rawCreatedTime, out string rawStatus)
        {
            return this.InsertNewRaw(body, recordCount,duplicateCount, rawGuid, out _, out rawCreatedTime, out rawStatus);
        }

        /// <summary>
        /// Shared body of both insert entry points; the outs start as empty strings and 0 so that
        /// every path leaves them assigned.
        /// </summary>
        private IacErrorCode InsertNewRaw(string body, int recordCount, int duplicateCount, string inputRawGuid, out string rawGuid, out int rawCreatedTime, out string rawStatus)
        {
            IacErrorCode errCode = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            rawGuid = string.Empty;
            rawCreatedTime = 0;
            rawStatus = string.Empty;
            
            try
            {
                // A null inputRawGuid is replaced by the text of Guid.Empty, and both counts are
                // sent as strings rather than integers.
                Dictionary<string, object> dicParams = new Dictionary<string, object>
                {
                    { string.Format("@{0}", "RawGuid"), inputRawGuid==null?Guid.Empty.ToString():inputRawGuid },
                    { string.Format("@{0}", "DuplicateCount"), duplicateCount.ToString() },
                    { string.Format("@{0}", "RecordCount"), recordCount.ToString() },
                    { string.Format("@{0}", "RawData"), body }

                };

                DataTable dt = this.m_sqlUtility.GetDataTable(HashRawListDao.SP_INSERT_RAW, dicParams, HashRawListDao.SQL_TIMEOUT, true);
                foreach (DataRow row in dt.Rows)
                {
                    // A database NULL here comes back as DBNull, so rawGuid becomes an empty
                    // string rather than null.
                    rawGuid = row["RawGuid"]?.ToString();
                    // A NULL CreatedTime is also DBNull, not null; its empty text fails
                    // DateTime.Parse and ends in the general catch as SQL_EXCEPTION.
                    rawCreatedTime = (row["CreatedTime"] == null) ? 0 : (int) DateTime.Parse(row["CreatedTime"].ToString()).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                    rawStatus = row["RawStatus"]?.ToString();
                    break;
                }

                errCode = (rawGuid != null) ? IacErrorCode.SUCCESS : IacErrorCode.SQL_NO_RESULT;
            }
            catch (SqlException exc)
            {
                errCode = IacErrorCode.SQL_EXCEPTION;
                this.m_log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, HashRawListDao.SP_INSERT_RAW, exc.ToString());
            }
            catch (Exception exc)
            {
                errCode = IacErrorCode.SQL_EXCEPTION;
                this.m_log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exc.ToString());
            }

            return errCode;
        }


        /// <summary>
        /// Asks sp_DuplicateRaw to copy the raw data tied to ruleGuid, sending an empty RawData,
        /// and returns the new record's GUID and created time.
        /// </summary>
        public IacErrorCode DuplicateRaw(string ruleGuid, out string rawGuid, out int rawCreatedTime)
        {
            IacErrorCode errCode = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            rawGuid = string.Empty;
            rawCreatedTime = 0;

            try
            {
                Dictionary<string, object> dicParams = new Dictionary<string, object>
                {
                    { string.Format("@{0}", "RuleGuid"), ruleGuid },
                    { string.Format("@{0}", "RawData"), string.Empty }
                };

                DataTable dt = this.m_sqlUtility.GetDataTable(HashRawListDao.SP_DUPLICATE_RAW, dicParams, HashRawListDao.SQL_TIMEOUT, true);
                foreach (DataRow row in dt.Rows)
                {
                    rawGuid = row["RawGuid"]?.ToString();
                    rawCreatedTime = (row["CreatedTime"] == null) ? 0 : (int) DateTime.Parse(row["CreatedTime"].ToString()).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                    break;
                }

                // With no rows, or when the row's RawGuid reads as null, the method reports
                // SQL_NO_RESULT.
                errCode = (dt.Rows.Count > 0 && rawGuid != null) ? IacErrorCode.SUCCESS : IacErrorCode.SQL_NO_RESULT;
            }
            catch (SqlException exc)
            {
                errCode = IacErrorCode.SQL_EXCEPTION;
                this.m_log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, HashRawListDao.SP_DUPLICATE_RAW, exc.ToString());
            }
            catch (Exception exc)
            {
                errCode = IacErrorCode.SQL_EXCEPTION;
                this.m_log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exc.ToString());
            }

            return errCode;
        }

    }
}
