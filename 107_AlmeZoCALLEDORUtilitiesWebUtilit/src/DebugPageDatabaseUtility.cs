/*
 * Looks up the listen port that a named process records in the tb_ProcessInfo table, so the debug
 * page can send IPC requests to that process. The connection string is read once into a static
 * field that every instance shares. A lookup that finds no row, or that fails at any step, returns
 * 0 instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using log4net;

using AlmeZo.CALLEDOR.Utilities.Web;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIDebugPageUtility
{
    public class DebugPageDatabaseUtility
    {
        private const int SQL_TIMEOUT = 30; //in seconds

        static log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(DebugPageResource));
        private AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser m_objUser;

        private static string m_strConn;
        private static AlmeZo.CALLEDOR.Utilities.Web.WebConnectionStrings m_webConnStr = null;

        public DebugPageDatabaseUtility(AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser objUser)
        {
            m_objUser = objUser;
            // The connection string is static, so only an instance created while it is still empty
            // reads the "db_CMConnectionString" setting; later instances reuse it.
            if (String.IsNullOrEmpty(m_strConn))
            {
                m_webConnStr = new AlmeZo.CALLEDOR.Utilities.Web.WebConnectionStrings("db_CMConnectionString");
                m_strConn = m_webConnStr.GetConnectionString();
            }
        }

        #region API

        public int QueryProcessListenPort( string strProcessName)
        {
            DataTable dtTemp = null;
            int nPort = 0;

            using (SqlConnection conn = new SqlConnection(m_strConn))
            {
                try
                {
                    //Prepare the statement
                    using (SqlCommand comm = new SqlCommand(
                            "SELECT TOP 1 * FROM tb_ProcessInfo WHERE PI_FileName=@ProcessName",
                            conn))
                    {
                        comm.CommandTimeout = SQL_TIMEOUT;
                        // The name is bound as a parameter rather than written into the SQL text,
                        // and is typed as char with size 254.
                        comm.Parameters.Add("@ProcessName", SqlDbType.Char, 254).Value = strProcessName;

                        conn.Open();
                        using (dtTemp = new DataTable())
                        {
                            using (SqlDataAdapter objSqlAd = new SqlDataAdapter(comm))
                            {
                                objSqlAd.Fill(dtTemp);
                            }

                            // Zero rows is only logged; nPort then stays 0 because the loop below
                            // has nothing to read.
                            if (dtTemp == null || dtTemp.Rows.Count == 0)
                            {
                                m_log.Debug("DebugPageDatabaseUtility: QueryProcessInfo: No Record");
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    m_log.ErrorFormat("DebugPageDatabaseUtility- {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("DebugPageDatabaseUtility- {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                }
            }
            // TOP 1 means at most one row is here. If the query failed before dtTemp was assigned,
            // reading Rows throws, and the catch keeps nPort at 0; a null or non-numeric
            // PI_ListenPort also ends in the catch with 0.
            try
            {
                foreach (DataRow dr in dtTemp.Rows)
                {
                    nPort = Convert.ToInt32(dr["PI_ListenPort"].ToString());
                };
            }
            catch(Exception ex)
            {
                m_log.ErrorFormat("DebugPageDatabaseUtility: QueryProcessListenPort: Exception = {0}", ex.ToString());
            }
            
            m_log.DebugFormat("DebugPageDatabaseUtility: QueryProcessListenPort: Process:{0}, Port:{1}", strProcessName, nPort);
            // Callers pass this value straight to their IPC calls, including a 0 that means not
            // found or failed.
            return nPort;
        }
        #endregion
    }
}
