/*
 * Runs post-installation work described in PostInstallation.xml, read from the process's current
 * directory. PostInstallation.RunMain reads a CurrentJobID; unless it is -1, it starts the
 * migration tool from the application directory with the file as argument and waits for it.
 * PostInstallation60 works in steps: ReadConfig fills the command, delay and status fields, and
 * NeedToRun decides from the status. LaunchCmd starts the command and stops it when an exit event
 * is signaled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class PostInstallJobStatus
    {
        public int CurrentJobID { get; set; }
    }

    class PostInstallation
    {
        static readonly private log4net.ILog m_log = Logger.Instance;
        static readonly private string m_dbg = "PostInstallation";

        const string m_strMigrateTool = "MigrationJobExecutor.NET.exe";
        const string m_strConfigFile = "PostInstallation.xml";

        private static  PostInstallJobStatus ReadConfig()
        {
            PostInstallJobStatus jobStatus = new PostInstallJobStatus();

            XmlDocument deployDoc = new XmlDocument();
            deployDoc.XmlResolver = null;
            deployDoc.Load(m_strConfigFile);

            // The // steps match at any depth, so CurrentJobID is found wherever it sits below
            // Migration and JobStatus; non-numeric text makes Int32.Parse throw.
            XmlNode nodemState = deployDoc.SelectSingleNode("//Migration//JobStatus//CurrentJobID");
            if (null == nodemState)
                throw new System.ArgumentException(
                    string.Format("{0} is invalid form",
                        m_strConfigFile));
            jobStatus.CurrentJobID = Int32.Parse(nodemState.InnerText);
            return jobStatus;
        }

        public static RetCode RunMain()
        {
            RetCode retCode = RetCode._Successed_NoNeedtoRun;
            try
            {

                PostInstallJobStatus jobStatus = ReadConfig();
                // Only -1 returns without launching; any other value, including 0, launches the
                // tool.
                if (jobStatus.CurrentJobID == -1)
                {
                    m_log.InfoFormat("[{0}] No need to launch {1}", m_dbg, m_strMigrateTool);
                    return retCode;
                }

                ProcessStartInfo info = new ProcessStartInfo();
                info.Arguments = string.Format("-f={0}", m_strConfigFile);
                info.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_strMigrateTool);
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.CreateNoWindow = true;
                using (Process proc = Process.Start(info))
                {
                    m_log.InfoFormat("[{0}] Launch {1} {2}", m_dbg, info.FileName, info.Arguments);
                    proc.WaitForExit();
                    m_log.InfoFormat("[{0}] Exit with code {1}", m_dbg, proc.ExitCode);
                    // The result is _Terminated once the tool exits, whatever its exit code; the
                    // code is only logged.
                    retCode = RetCode._Terminated;
                }

            }
            catch (Exception ex)
            {
                // Errors are logged, and the method returns retCode as it stood, so a missing or
                // malformed config file yields _Successed_NoNeedtoRun.
                Logger.Instance.ErrorFormat("[{0}]:Execute failed: {1}", m_dbg, ex.ToString());
            }
            return retCode;
        }
    }

    class PostInstallation60
    {
        const string m_strConfigFile = "PostInstallation.xml";

        public int m_iCmdRetCode;
        public int m_iStatus;
        public DateTime m_idtExitTime;
        int m_iDelayInSec;
        string m_strCmd = string.Empty;
        Process m_proc;
        
        public PostInstallation60()
        {
            m_proc = null;
        }
        /// <summary>
        /// The finalizer closes a process handle that LaunchCmd did not reach its own Close for.
        /// </summary>
        ~PostInstallation60()
        {
            if (null != m_proc)
            {
                m_proc.Close();
            }
        }

        public RetCode NeedToRun()
        {
            // 9999 gives _Successed_AndRun, and 10000 or more gives _Successed_NoNeedtoRun; a file
            // without a Status element leaves the field at 0, which runs.
            if (m_iStatus < 10000)
            {
                return RetCode._Successed_AndRun;
            }
            return RetCode._Successed_NoNeedtoRun;
        }

        public RetCode ReadConfig()
        {
            if (false == File.Exists(m_strConfigFile))
            {
                return RetCode._ConfigFileNotExist;
            }

            XmlNode nodemState = null;

            XmlDocument deployDoc = new XmlDocument();
            deployDoc.XmlResolver = null;
            deployDoc.Load(m_strConfigFile);

            nodemState = deployDoc.SelectSingleNode("//PostInstall//Cmd");
            // Cmd and Status are each optional, and a missing element leaves its fields unchanged;
            // a present but unparsable one returns its _Abnormal code at once and skips the rest.
            if (null != nodemState)
            {
                if (false == int.TryParse(nodemState.Attributes["delayInSec"].Value, out m_iDelayInSec))
                {
                    return RetCode._AbnormalDelayInSec;
                }
                m_strCmd = nodemState.InnerText;
                // Whitespace-only text counts as empty and returns _AbnormalCmd.
                if (0 == m_strCmd.Trim().Length)
                {
                    return RetCode._AbnormalCmd;
                }
            }

            nodemState = deployDoc.SelectSingleNode("//PostInstall//Status");
            if (null != nodemState)
            {
                if (false == int.TryParse(nodemState.InnerText, out m_iStatus))
                {
                    return RetCode._AbnormalStatus;
                }
            }

            return RetCode._Successed;
        }

        public RetCode LaunchCmd(bool bEnableDelay, ManualResetEvent exitEvent)
        {

            RetCode retCode = RetCode._Successed;
            ProcessStartInfo info = new ProcessStartInfo();
            info.Arguments = "";
            info.FileName = m_strCmd;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.CreateNoWindow = true;

            if (true == bEnableDelay)
            {
                if (0 != m_iDelayInSec)
                {
                    // delayInSec is in seconds: 5 sleeps 5000 ms before the start, and 0 skips the
                    // wait.
                    Thread.Sleep(m_iDelayInSec * 1000);
                }
            }

            m_proc = Process.Start(info);
            // Polls about every 3.1 s (3000 ms sleep plus a 100 ms wait on the event). If the
            // event is signaled but the kill did not take, the next pass tries again, since the
            // event stays set.
            while (false == m_proc.HasExited)
            {
                Thread.Sleep(3000);
                if (exitEvent.WaitOne(100, false))
                {
                    if (false == m_proc.HasExited)
                    {
                        TerminateCmd(3);
                        retCode = RetCode._Terminated;
                    }
                }
            }

            // Exit code and time stay in public fields for the caller after the handle is
            // released.
            m_iCmdRetCode = m_proc.ExitCode;
            m_idtExitTime = m_proc.ExitTime;
            m_proc.Close();
            m_proc = null;
            return retCode;
        }

        public void TerminateCmd(int iReTry)
        {
            // Each attempt kills and waits up to 1 s; with iReTry 3 there are at most three
            // attempts, and the loop ends early once the process has exited.
            for (int iCount = 0; ((false == m_proc.HasExited) && (iCount < iReTry)); iCount++)
            {
                m_proc.Kill();
                if (true == m_proc.WaitForExit(1000))
                {
                    break;
                }
            }
        }
    }
}
