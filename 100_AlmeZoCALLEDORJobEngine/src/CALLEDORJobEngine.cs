/*
 * Thin entry point over CALLEDORScheduleJobInfo. The constructor installs the given log4net
 * logger, if one is passed, and loads all jobs from the settings file at once. Start then starts
 * every job, Stop stops every job, and Dispose only calls Stop.
 */
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities;
using System;
using log4net;

namespace AlmeZo.CALLEDOR.JobEngine
{
    public class CALLEDORJobEngine : System.IDisposable
    {
        private CALLEDORScheduleJobInfo m_jobInfo;
        public static string ScheduleJobSetting = "ScheduleJobSetting.xml";
        public static string sCloudScheduleJobSetting = "sCloudScheduleJobSetting.xml";
        public CALLEDORScheduleJobInfo JobInfo
        {
            get { return m_jobInfo; }
        }

        public CALLEDORJobEngine(string filename, AlmeZo.CALLEDOR.Utilities.DB.IConnectionPool connPool, Assembly classStepAssembly, ILog log)
        {
            if (log != null)
            {
                Logger.SetInstance(log);
            }
            // This assembly is passed as the stored-procedure assembly, and the caller's assembly
            // as the one holding class-function steps.
            m_jobInfo = new CALLEDORScheduleJobInfo(filename, Assembly.GetExecutingAssembly(), classStepAssembly, connPool);
        }

        public void Start()
        {
            m_jobInfo.StartAllJobs();
        }

        public void Stop()
        {
            m_jobInfo.StopAllJobs();
        }

        public void Dispose()
        {
            Stop();
        }
    }

}
