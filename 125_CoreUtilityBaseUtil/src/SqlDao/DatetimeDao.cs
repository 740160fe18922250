using System.Data;
using Core.Common.CommonDefinition.Error;
using log4net;


namespace Core.Utility.BaseUtil.SqlDao
{
    /// <summary>
    /// This class is used for SQL access of iES datetime.
    /// </summary>
    public class DatetimeDao : MSSqlDao
    {
        private readonly log4net.ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        #region define SP
        private const string SP_GET_TIMESTAMP = @"OSCE_iES.sp_Datetime_GetTimestamp";
        #endregion define SP
        /// <summary>
        /// Get current timestamp from iES database.
        /// </summary>
        /// <returns>CMEF error code.</returns>
        public CMEFErrorCode GetDBTimestamp(out int timestamp)
        {
            m_log.Debug(">>");

            // -1 stays in place when the result has no rows; Empty is returned then.
            timestamp = -1;

            CMEFErrorCode _err;
           
            DataTable dt;
            if (CMEFErrorResult.IsSucceed(_err = _GetDBTimestamp(out dt)))
            {
                using (dt)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first column of the first row is read, and it must be a SQL
                        // int, or the cast throws.
                        timestamp = (int)dt.Rows[0][0];
                    }
                    else
                    {
                        return CMEFErrorCode.Empty;
                    }
                }
            }
            else
            {
                // A failed query throws BaseApiError instead of returning its code.
                throw new BaseApiError(CMEFErrorCode.E_SQL_COMMAND, "Cannot get DB timestamp");
            }

            return _err;
        }

        /// <summary>
        /// Get current timestamp from database.
        /// </summary>
        /// <param name="dt">A data table includes current timestamp in database.</param>
        /// <returns>CMEF error code.</returns>
        private CMEFErrorCode _GetDBTimestamp(out DataTable dt)
        {
            return ExecuteReader(DatetimeDao.SP_GET_TIMESTAMP, true, out dt);
        }
    }
}
