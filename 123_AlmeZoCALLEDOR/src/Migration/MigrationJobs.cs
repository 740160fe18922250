/*
 * Runs a fixed list of post-migration jobs in order, under an impersonated user when a token is
 * available. The constructor fills the list and Execute invokes each entry. An exception from a
 * job stops the jobs after it and propagates to the caller. The only job registered clears the
 * stored login view of every user.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;

namespace AlmeZo.CALLEDOR.Migration
{
    public class MigrationJobs
    {
        private const int m_ConnectionTimeOut = 120;
        private readonly ILog m_logger = LogManager.GetLogger(typeof(MigrationJobs));
        private List<Action> jobs;

        public MigrationJobs()
        {
            jobs = new List<Action> {
                ResetWhatsNewFlag
            };
        }

        public void Execute()
        {
            var safeToken = ImpersonateUtil.ImpersonateUserToke;
            // With a null token impersonation is skipped, because using accepts null and disposes
            // nothing, and the jobs run as the current identity. Disposing the context ends
            // impersonation whether the jobs finish or throw.
            using (safeToken != null ? WindowsIdentity.Impersonate(safeToken.DangerousGetHandle()) : null)
            {
                this.jobs.ForEach(j =>
                {
                    j.Invoke();
                });
            }
        }

        /// <summary>
        /// The Getting Started Window will be popup
        /// as soon as the product is upgraded or the user signes in.
        /// </summary>
        public void ResetWhatsNewFlag()
        {
            m_logger.DebugFormat("[{0}]__{1}__: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            using (var connection = new SqlConnection(MigUtil.GetConnectionString()))
            {
                connection.Open();
                // Rows that are already NULL are left alone, so a second run changes nothing. The
                // command may take up to 120 seconds.
                using (var command = new SqlCommand($"UPDATE dbo.tb_UserInfo SET LoginView = NULL WHERE LoginView IS NOT NULL", connection))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = m_ConnectionTimeOut;
                    command.ExecuteNonQuery();
                }
            }
        }

    }
}
