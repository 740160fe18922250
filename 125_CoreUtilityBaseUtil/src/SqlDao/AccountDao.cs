using System;
using System.Data;
using Core.Common.CommonDefinition.Error;
using log4net;

namespace Core.Utility.BaseUtil.SqlDao
{
    /// <summary>
    /// This class is used for SQL access of manager info (iES as manager).
    /// </summary>
    public class AccountDao : MSSqlDao
    {
        private readonly log4net.ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        #region define SP
        private const string SP_ACCOUNT_GET_SUPER_USER_GUID = "OSCE_iES.sp_Account_GetSuperUserGuid";
        #endregion define SP

        #region define sp column Name
        private const string COL_GUID = "Guid";
        #endregion  define sp column Name

        /// <summary>
        /// Get super user GUID of iES.
        /// </summary>
        /// <param name="superUserGuid">The GUID of super user.</param>
        /// <returns>CMEF error code.</returns>
        public CMEFErrorCode GetSuperUserGuid(out string superUserGuid)
        {
            m_log.Debug(">>");

            // Stays empty when no row is found, together with the Empty return.
            superUserGuid = string.Empty;

            CMEFErrorCode _err;

            DataTable dt;
            if (CMEFErrorResult.IsSucceed(_err = _GetSuperUserGuid(out dt)))
            {
                using (dt)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // The first column of the first row is used whatever its name, so COL_GUID
                        // is not consulted; a DBNull or uniqueidentifier value would throw on this
                        // cast.
                        superUserGuid = (string)dt.Rows[0][0];
                    }
                    else
                    {
                        return CMEFErrorCode.Empty;
                    }
                }
            }
            else
            {
                // A failed query throws BaseApiError rather than returning the code.
                throw new BaseApiError(CMEFErrorCode.E_SQL_COMMAND, "Cannot find corresponding super user info.");
            }

            return _err;
        }

        /// <summary>
        /// Get super user GUID of iES from database.
        /// </summary>
        /// <param name="dt">A data table includes super user GUID.</param>
        /// <returns>CMEF error code.</returns>
        private CMEFErrorCode _GetSuperUserGuid(out DataTable dt)
        {
            return ExecuteReader(AccountDao.SP_ACCOUNT_GET_SUPER_USER_GUID, true, out dt);
        }
    }
}
