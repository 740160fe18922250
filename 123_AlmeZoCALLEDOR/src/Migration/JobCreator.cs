/*
 * Maps a job's Type code to its job class: "1" is a reflected method call, "2" a SQL script file
 * and "3" a stored procedure.
 */
using System;

using System.Data.SqlClient;
using System.Security.Principal;

namespace AlmeZo.CALLEDOR.Migration
{
    public class JobCreator
    {
        private static log4net.ILog m_log = Logger.Instance;
        private static string m_dbg = "JobCreator";

        /// <summary>
        /// Create a job instance according to job information
        /// </summary>
        public static IMigrationJob CreateJob(Job jobInfo)
        {
            IMigrationJob oJob = null;

            switch (jobInfo.Type)
            {
                case "1":
                    oJob = new ClassFuncJob(jobInfo);
                    break;
                case "2":
                    oJob = new SQLStmtJob(jobInfo);
                    break;
                case "3":
                    oJob = new SQLSPJob(jobInfo);
                    break;
                // Unknown types are only logged and yield null, so callers must check the result
                // before running it.
                default:
                    m_log.WarnFormat("[{0}] Unsupported type: {1}", m_dbg, jobInfo.Type);
                    break;
            }

            return oJob;
        }
    }
}
