using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading;
using System.Globalization;

namespace AlmeZo.CALLEDOR.Migration
{
    public class MigrationJobMaster
    {
        /// <summary>
        /// Versions are parsed with en-US rules so "6.5" reads the same whatever the machine's
        /// culture.
        /// </summary>
        NumberStyles numberStyle = NumberStyles.AllowLeadingWhite |
            NumberStyles.AllowTrailingWhite |
            NumberStyles.AllowLeadingSign |
            NumberStyles.AllowDecimalPoint;

        CultureInfo cultureEN = CultureInfo.CreateSpecificCulture("en-US");

        private static log4net.ILog m_log = Logger.Instance;
        private static string m_dbg = "JobMaster";
        private List<IMigrationJob> m_jobList;
        private Migration m_oMigSetting;
        private float m_fRunOnVerCM;
        private string m_strMigJobXmlFile;

        public MigrationJobMaster(string strMigJobXmlFile)
        {
            m_strMigJobXmlFile = strMigJobXmlFile;

            // Create jobs by migration job setting objects, which are filled by MigJobXML file
            m_oMigSetting = JobXmlUtil.ReadFromFile(strMigJobXmlFile);

            // An unreadable run_on_version gives -1, which turns off version-based skipping for
            // every job.
            if (!float.TryParse(m_oMigSetting.Env.Run_on_version,
                numberStyle,
                cultureEN,
                out m_fRunOnVerCM))
            {
                m_fRunOnVerCM = -1;
            }

            m_log.InfoFormat("[{0}] Current Culture = {1}", m_dbg, CultureInfo.CurrentCulture.Name);
            m_log.InfoFormat("[{0}] m_fRunOnVerCM is set to run_on_version = {1} (Current Culture)",
                m_dbg,
                m_fRunOnVerCM.ToString("0.00"));
            m_log.InfoFormat("[{0}] m_fRunOnVerCM is set to run_on_version = {1} (EN Culture)",
                m_dbg,
                m_fRunOnVerCM.ToString("0.00", cultureEN));

            // Jobs are ordered by numeric ID, not by file order; a duplicate or non-numeric ID
            // throws here.
            SortedList<int, IMigrationJob> oSortedList = new SortedList<int, IMigrationJob>();
            int nUndoneJobCount = 0;
            foreach (Job j in m_oMigSetting.JobInfo.Job)
            {
                IMigrationJob job = JobCreator.CreateJob(j);
                if (job != null)
                {
                    bool bIsDone = true;
                    oSortedList.Add(Int32.Parse(j.Id), job);
                    if (!IsJobDone(j))
                    {
                        nUndoneJobCount++;
                        bIsDone = false;
                    }
                    m_log.DebugFormat("[{0}] Added JobID={1}, Command={2}, IsDone={3}",
                        m_dbg, j.Id, j.Text, bIsDone);
                }
            }

            m_log.InfoFormat("[{0}] Total {1} unfinished jobs in {2}", m_dbg, nUndoneJobCount, strMigJobXmlFile);
            m_jobList = new List<IMigrationJob>(oSortedList.Values);
        }

        /// <summary>
        /// CurrentJobID is the job last started; "-1" means all jobs finished. With current 5, jobs
        /// 1-4 are done and job 5 runs again.
        /// </summary>
        private bool IsJobDone(Job oJob)
        {
            int nCurV = Int32.Parse(m_oMigSetting.JobStatus.CurrentJobID);
            return ((-1 == nCurV) || (nCurV > Int32.Parse(oJob.Id)));
        }

        /// <summary>
        /// The fallback job is found by ID among the created jobs; an unknown ID does nothing. It
        /// runs on this thread with no progress display and its result is ignored.
        /// </summary>
        private void RunErrorHandling(Job oJob)
        {
            string strErrHandleJobId = oJob.On_fail_jobid;

            IMigrationJob errHandleJob = m_jobList.Find(
                delegate(IMigrationJob x)
                {
                    return (x.GetJob().Id == strErrHandleJobId);
                }
                );

            if (errHandleJob != null)
            {
                m_log.InfoFormat("[{0}](JobID={1}) >>>> Start to run error handling job, id = {2}",
                    m_dbg, oJob.Id, strErrHandleJobId);
                errHandleJob.Run();
                m_log.InfoFormat("[{0}](JobID={1}) <<<< End to run error handling job", m_dbg, oJob.Id);
            }
        }

        /// <summary>
        /// Draws a bar of up to 21 marks every 100 ms, switching between '=' and '-' each time it
        /// refills; without a console each mark becomes a log line instead.
        /// </summary>
        private void WaitForThreadFinished(Thread oThread, int nJobCount, int nJobTotal)
        {
            bool bExist = ConsoleExist();
            int nWrittenCount = 0;
            char cWrite = '=';
            string strHeader = String.Format("[{0}] {1}/{2}: ",
                DateTime.Now.ToString(), nJobCount, nJobTotal);
            if (bExist)
            {
                Console.Write(strHeader);
            }
            else
            {
                m_log.InfoFormat(strHeader);
            }
            while (oThread.IsAlive)
            {
                if (nWrittenCount > 20)
                {
                    if (bExist)
                    {
                        Console.SetCursorPosition(Console.CursorLeft - nWrittenCount, Console.CursorTop);
                    }
                    nWrittenCount = 0;
                    cWrite = (cWrite == '=' ? '-' : '=');
                }
                if (bExist)
                {
                    Console.Write(cWrite);
                }
                else
                {
                    m_log.InfoFormat("=");
                }
                nWrittenCount++;
                Thread.Sleep(100);
            }
            if (bExist)
            {
                Console.SetCursorPosition(Console.CursorLeft - nWrittenCount, Console.CursorTop);
                Console.Write(new string('=', 20));
                Console.WriteLine();
            }
            else
            {
                m_log.InfoFormat("WaitForThreadFinished End and console doesn't exist");
            }
        }
        /// <summary>
        /// Reading WindowHeight throws when there is no console window, as when output is
        /// redirected or the tool runs as a service.
        /// </summary>
        private bool ConsoleExist()
        {
            bool oReturn = false;
            try
            {
                int i = System.Console.WindowHeight;
                oReturn = true;
                m_log.InfoFormat("Console exist");
            }
            catch
            {
                oReturn = false;
            }
            return oReturn;
        }

        public void DoJobs()
        {
            m_log.InfoFormat("[{0}] >>>> Exter DoJobs()", m_dbg);
            bool bAllJobsDone = true;
            int nJobCount = 0;
            int nJobTotal = m_jobList.Count;
            foreach (IMigrationJob job in m_jobList)
            {
                nJobCount++;
               // Run undone job
                if (!IsJobDone(job.GetJob()))
                {
                    // Skip running job if current version of CM is not older than run_on_version of job
                    float fRunOnVerJob = -1;
                    // A job with no run_on_version is never skipped by version.
                    if (!string.IsNullOrEmpty(job.GetJob().Run_on_version))
                    {
                        fRunOnVerJob = float.Parse(job.GetJob().Run_on_version, numberStyle, cultureEN);
                    }
                    // Both versions must be positive; e.g. with the server at 6.5, a job marked
                    // 6.0 or 6.5 is skipped and a job marked 7.0 runs.
                    if ((0f < m_fRunOnVerCM) &&
                        (0f < fRunOnVerJob) &&
                        (m_fRunOnVerCM >= fRunOnVerJob))
                    {
                        m_log.InfoFormat("[{0}](JobID={1}) skipped(" +
                            "m_fRunOnVerCM = {2} >= fRunOnVerJob = {3})",
                            m_dbg, job.GetJob().Id,
                            m_fRunOnVerCM.ToString("0.00", cultureEN),
                            job.GetJob().Run_on_version);
                    }
                    else
                    {
                        try
                        {
                            // The job ID is saved before the job runs, so after a crash the next
                            // run starts again from this job.
                            m_oMigSetting.JobStatus.CurrentJobID = job.GetJob().Id;
                            m_oMigSetting.JobStatus.LastUpdateTime = DateTime.Now.ToString("s");
                            JobXmlUtil.WriteToFile(m_strMigJobXmlFile, m_oMigSetting);

                            m_log.InfoFormat("[{0}](JobID={1}) >>>> Start", m_dbg, job.GetJob().Id);
                            MigrationJobWorker worker = new MigrationJobWorker(job);
                            // The job runs on a separate thread only so the progress bar can be
                            // drawn while waiting; jobs still run one at a time.
                            Thread t = new Thread(new ThreadStart(worker.DoJob));
                            t.Start();
                            WaitForThreadFinished(t, nJobCount, nJobTotal);
                            bool bResult = worker.Result;
                            m_log.InfoFormat("[{0}](JobID={1}) <<<< End with result: {2}", m_dbg, job.GetJob().Id, bResult);

                            // Reached only on failure with an on-fail job: the run stops, and
                            // CurrentJobID stays at this job so it runs again next time.
                            if (!job.CanGoNext(bResult))
                            {
                                string strErrMsg = string.Format("JobID={0} return False, break!", job.GetJob().Id);
                                m_log.WarnFormat("[{0}] {1}", m_dbg, strErrMsg);

                                ErrorJob oErrJob = new ErrorJob();
                                oErrJob.Id = job.GetJob().Id;
                                oErrJob.Text = strErrMsg;
                                m_oMigSetting.JobErrorInfo.ErrorJob.Add(oErrJob);
                                bAllJobsDone = false;

                                RunErrorHandling(job.GetJob());
                                break;
                            }

                            // A failure without an on-fail job is recorded and the run continues,
                            // but CurrentJobID is not reset to "-1".
                            if (!bResult)
                            {
                                ErrorJob oErrJob = new ErrorJob();
                                oErrJob.Id = job.GetJob().Id;
                                oErrJob.Text = string.Format("JobID={0} return False...", job.GetJob().Id);
                                m_oMigSetting.JobErrorInfo.ErrorJob.Add(oErrJob);
                                bAllJobsDone = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            m_log.WarnFormat("[{0}] Exception: {1}", m_dbg, ex.ToString());

                            // Exceptions thrown inside a reflected method arrive wrapped, so the
                            // inner cause gives the useful code and message.
                            Exception oCause = ex.InnerException ?? ex;
                            string strErrMsg = string.Format("JobID={0}, Error={1}, Msg={2}",
                                    job.GetJob().Id, oCause.HResult.ToString(), oCause.Message);

                            ErrorJob oErrJob = new ErrorJob();
                            oErrJob.Id = job.GetJob().Id;
                            oErrJob.Text = strErrMsg;
                            m_oMigSetting.JobErrorInfo.ErrorJob.Add(oErrJob);

                            // Write to file
                            JobXmlUtil.WriteToFile(m_strMigJobXmlFile, m_oMigSetting);

                            bAllJobsDone = false;
                            RunErrorHandling(job.GetJob());
                            throw ex;
                        }
                    }
                }
            }

            // Only a run with no failure marks the whole list finished; otherwise the last started
            // ID remains for resuming.
            if (bAllJobsDone)
            {
                m_oMigSetting.JobStatus.CurrentJobID = "-1";
            }
            JobXmlUtil.WriteToFile(m_strMigJobXmlFile, m_oMigSetting);
            m_log.InfoFormat("[{0}] <<<< Leave DoJobs()", m_dbg);
        }
    }

    /// <summary>
    /// Holds the job result across the worker thread; Result is meaningful only after the thread
    /// has ended.
    /// </summary>
    public class MigrationJobWorker
    {
        private bool m_bResult;
        private IMigrationJob m_job;

        public bool Result
        {
            get { return m_bResult; }
        }

        public MigrationJobWorker(IMigrationJob job)
        {
            m_bResult = false;
            m_job = job;
        }
        public void DoJob()
        {
            // An exception thrown by Run escapes on the worker thread, not to DoJobs, and Result
            // stays false.
            m_bResult = m_job.Run();
        }
    }
}
