namespace AlmeZo.CALLEDOR.Migration
{
    public abstract class GeneralJob : IMigrationJob
    {
        protected static log4net.ILog m_log = Logger.Instance;
        protected Job m_jobInfo;

        protected GeneralJob(Job jobInfo)
        {
            m_jobInfo = jobInfo;
        }

        public abstract bool Run();

        /// <summary>
        /// Check if this job allows to move forward to the next
        /// </summary>
        /// <param name="bRunResult">Result of Run()</param>
        /// <returns>True: Allow to Move forward; False: Doesn't allow to move forwad</returns>
        public bool CanGoNext(bool bRunResult)
        {
            bool bGoNext = false;
            if (bRunResult ||
                !bRunResult && string.IsNullOrEmpty(m_jobInfo.On_fail_jobid))
            {
                bGoNext = true;
            }
            return bGoNext;
        }

        public Job GetJob()
        {
            return m_jobInfo;
        }
    }
}
