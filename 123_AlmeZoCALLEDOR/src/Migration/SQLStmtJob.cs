/*
 * Runs a SQL script read from the file whose path is the job text. The whole text is sent as one
 * command over a connection opened under the shared impersonation token when one exists. The
 * constructor reads the file and the connection string, logging rather than throwing on failure.
 * Run decides success from whether the file was read, and it logs and rethrows any execution
 * error.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;
using System.Data.SqlClient;
using System.Security.Principal;

namespace AlmeZo.CALLEDOR.Migration
{
    public class SQLStmtJob : GeneralJob
    {
        private string m_strSQLStmt;
        private static string m_dbg = "SQLStmtJob";
        /// <summary>
        /// Loaded once, on the first construction of this class, and reused by every later
        /// instance.
        /// </summary>
        private static string s_strConn = null;

        public SQLStmtJob(Job jobInfo):base(jobInfo)
        {
            try
            {
                if (s_strConn == null)
                {
                    // Read the connection string from the registry of calledor
                    s_strConn = MigUtil.GetConnectionString();
                }

                // Make the SQLStatement string
                m_strSQLStmt = File.ReadAllText(jobInfo.Text, Encoding.UTF8);
                // If ReadAllText throws, m_strSQLStmt stays null, which Run turns into a false
                // result.
                if (string.IsNullOrEmpty(m_strSQLStmt))
                {
                    m_log.WarnFormat("[{0}](JobID={1}) SQL stmt is null or empty!!", m_dbg, m_jobInfo.Id);
                }
            }
            catch (Exception e)
            {
                m_log.WarnFormat("[{0}](JobID={1}) Exception: {2}", m_dbg, m_jobInfo.Id, e.ToString());
            }
        }

        public override bool Run()
        {
            bool bResult = m_strSQLStmt != null;

            try
            {
                // An empty script is skipped and reported as success; an unreadable one is skipped and reported as failure.
                if (!string.IsNullOrEmpty(m_strSQLStmt))
                {
                    using (SqlConnection oConn = new SqlConnection(s_strConn))
                    {
                        // Impersonation covers only Open; ExecuteNonQuery runs after the context
                        // has reverted, on the connection already authenticated as the token's
                        // user.
                        using (WindowsImpersonationContext oToke = (ImpersonateUtil.ImpersonateUserToke != null ?
                            WindowsIdentity.Impersonate(ImpersonateUtil.ImpersonateUserToke.DangerousGetHandle())
                            : null))
                        {
                            oConn.Open();
                        }
                        m_log.InfoFormat("[{0}](JobID={1}) Starting to run {2}", m_dbg, m_jobInfo.Id, m_jobInfo.Text);
                        using (SqlCommand oRemoveDigestsSqlCommand = new SqlCommand(m_strSQLStmt, oConn))
                        {
                            // A timeout of zero lets long migration scripts run without limit.
                            oRemoveDigestsSqlCommand.CommandTimeout = 0;
                            oRemoveDigestsSqlCommand.ExecuteNonQuery();
                        }
                        m_log.InfoFormat("[{0}](JobID={1}) SQL statement is executed successfully", m_dbg, m_jobInfo.Id);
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
