/*
 * Runs one post-installation pass: the Report 5.0 cleanup runs as the preliminary step of the IIS
 * restart routine, which restarts IIS only if that step asks for it, and any exception from either
 * is logged and swallowed.
 */
using System;
using log4net;

namespace PostInstallation
{
    class Program
    {
        private static readonly ILog m_logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            m_logger.Debug("PostInstallation: __Main__: Start to wrok");

            // ReportJobs must get this same instance, because RestartIIS reads back from it the
            // restart flag that the cleanup sets.
            Utility toolkits = new Utility();
            ReportJobs solutions = new ReportJobs(toolkits);

            try
            {
                m_logger.Debug("PostInstallation: __Main__: Restart IIS");
                // 1.
                // Report 5.0 File Name : Report50DirtySolution.aspx => Patch3 ASPX IIS Process Lock file.
                toolkits.RestartIIS(new System.Collections.Generic.List<Action>() {
                    solutions.DirtySolutionForReport50
                });

            }
            catch (Exception ex)
            {
                m_logger.DebugFormat("<ERROR> PostInstallation: __RestartIIS__: Exception={0}", ex.ToString());
            }
        }
    }

}
