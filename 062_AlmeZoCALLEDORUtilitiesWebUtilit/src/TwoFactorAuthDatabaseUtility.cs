/*
 * Runs the stored procedure dbo.sp_2FA_QueryNoMailUserList and hands back its raw rows as a
 * DataTable. The connection string comes from the db_CMConnectionString entry and is cached in
 * static fields, so all instances share it after the first lookup. Each query opens its own
 * connection, and the using block closes it before the table is returned. Database exceptions are
 * not caught here and reach the caller.
 */
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility
{
    public class TwoFactorAuthDatabaseUtility
    {
        private const int SQL_TIMEOUT = 30;
        private static readonly ILog m_log = LogManager.GetLogger(typeof(TwoFactorAuthDatabaseUtility));
        private CALLEDOR_MembershipUser m_objUser;
        private static WebConnectionStrings m_webConnStr = null;
        /// <summary>
        /// The static cache shared by every instance; it stays empty until the first constructor
        /// call resolves it.
        /// </summary>
        private static string m_strConn;

        public TwoFactorAuthDatabaseUtility(CALLEDOR_MembershipUser objUser)
        {
            m_objUser = objUser;
            // The lookup runs only while the cached string is null or empty, so later instances
            // reuse the first result.
            if (string.IsNullOrEmpty(m_strConn))
            {
                m_webConnStr = new WebConnectionStrings("db_CMConnectionString");
                m_strConn = m_webConnStr.GetConnectionString();
            }
        }

        /// <summary>
        /// Returns a newly created table filled with whatever columns the procedure yields; no rows
        /// gives an empty table, not null. TwoFactorAuthResource reads its UserName column.
        /// </summary>
        public DataTable QueryNoMailUserList()
        {
            m_log.DebugFormat("QueryNoMailUserList: QueryNoMailUserList() >>>");
            DataTable dtMaintenanceTime = new DataTable();
            using (SqlConnection connection = new SqlConnection(m_strConn))
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand("dbo.sp_2FA_QueryNoMailUserList", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dtMaintenanceTime);
                }
            }
            m_log.DebugFormat("QueryNoMailUserList: QueryNoMailUserList() <<<");
            return dtMaintenanceTime;
        }
    }
}
