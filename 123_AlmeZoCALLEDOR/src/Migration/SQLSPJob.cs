/*
 * Runs one stored procedure, named by the job text, against the database given by MigUtil's
 * connection string. The connection is opened under the shared impersonation token when one
 * exists, then the procedure runs with no timeout. Its scalar result is discarded, so Run returns
 * true unless an exception is thrown, which is logged and rethrown.
 */
using System;
using System.Linq;

using System.Data.SqlClient;
using System.Data;
using System.Security.Principal;

namespace AlmeZo.CALLEDOR.Migration
{
    public class SQLSPJob : GeneralJob
    {
        static private string m_dbg = "SQLSPJob";
        /// <summary>
        /// Shared by all instances of this class and loaded on the first construction; SQLStmtJob
        /// keeps its own copy.
        /// </summary>
        static private string s_strConn = null;
        private string m_strSPName;

        public SQLSPJob(Job jobInfo) : base(jobInfo)
        {
            try
            {
                if (s_strConn == null)
                {
                    // Read the connection string from the registry of calledor
                    s_strConn = MigUtil.GetConnectionString();
                }

                // The stored procedure name
                m_strSPName = jobInfo.Text;
                if (string.IsNullOrEmpty(m_strSPName))
                {
                    m_log.WarnFormat("[{0}](JobID={1}) SP Name is null or empty!!", m_dbg, m_jobInfo.Id);
                }
            }
            catch (Exception e)
            {
                // A failure here is only logged and the job is still created; if the name was
                // never set, Run skips the procedure and reports success.
                m_log.WarnFormat("[{0}](JobID={1}) Exception: {2}", m_dbg, m_jobInfo.Id, e.ToString());
            }
        }

        public override bool Run()
        {
            bool bResult = true;

            try
            {
                if (!string.IsNullOrEmpty(m_strSPName))
                {
                    using (SqlConnection oConn = new SqlConnection(s_strConn))
                    {
                        // Impersonation wraps only Open, so any Windows authentication happens as
                        // the token's user, and the context reverts before the command executes.
                        using (WindowsImpersonationContext oToke = (ImpersonateUtil.ImpersonateUserToke != null ?
                            WindowsIdentity.Impersonate(ImpersonateUtil.ImpersonateUserToke.DangerousGetHandle())
                            : null))
                        {
                            oConn.Open();
                        }
                        m_log.InfoFormat("[{0}](JobID={1}) Starting to run {2}", m_dbg, m_jobInfo.Id, m_jobInfo.Text);
                        using (SqlCommand oSQLSPCmd = new SqlCommand(m_strSPName, oConn))
                        {
                            // Zero means the command may run with no time limit.
                            oSQLSPCmd.CommandTimeout = 0;
                            oSQLSPCmd.CommandType = CommandType.StoredProcedure;
                            oSQLSPCmd.ExecuteScalar();
                        }
                        m_log.InfoFormat("[{0}](JobID={1}) SQL SP is executed successfully", m_dbg, m_jobInfo.Id);
                    }
                }
            }
            catch (Exception e)
            {
                m_log.WarnFormat("[{0}](JobID={1}) Exception: {2}", m_dbg, m_jobInfo.Id, e.ToString());
                throw e;
            }
            return bResult;
        }
    }
}
