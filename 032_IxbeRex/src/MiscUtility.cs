/*
 * Runs a shell command through cmd.exe with no window, collects standard output and standard error
 * asynchronously into two buffers, logs both and returns the process exit code. The caller can
 * pass extra environment variables: a name already present gets the new value put in front with a
 * semicolon separator, and any other name is added. The method blocks until the process exits and
 * both streams have signalled their end, so the logged output is complete.
 */
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

namespace IxbeRex
{
    public class MiscUtility
    {
        private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(MiscUtility));
        /// <summary>
        /// strWorkingDir becomes the child's working directory. When dictEnvVar is null or empty,
        /// the inherited environment is used unchanged.
        /// </summary>
        public int ExecuteCommand(string strCommand, string strWorkingDir, Dictionary<string, string> dictEnvVar = null)
        {
            m_log.DebugFormat("ExecuteCommand: ExecuteCommand() >>>");

            int iRetCode = 0;
            using (Process oProcess = new Process())
            {
                oProcess.StartInfo.FileName = "cmd.exe";
                // "/c" makes cmd run the command and then exit. No space is inserted after it, so
                // the command text follows directly.
                oProcess.StartInfo.Arguments = "/c" + strCommand;
                oProcess.StartInfo.CreateNoWindow = true;
                // UseShellExecute must be false for the stream redirection and for the
                // EnvironmentVariables edits to take effect.
                oProcess.StartInfo.UseShellExecute = false;
                oProcess.StartInfo.RedirectStandardError = true;
                oProcess.StartInfo.RedirectStandardOutput = true;
                oProcess.StartInfo.WorkingDirectory = strWorkingDir;

                if (dictEnvVar != null && dictEnvVar.Count > 0)
                {
                    foreach (KeyValuePair<string, string> pair in dictEnvVar)
                    {
                        if (oProcess.StartInfo.EnvironmentVariables.ContainsKey(pair.Key))
                        {
                            // For example, an existing PATH of C:\bin with the pair ("PATH",
                            // "D:\x") becomes "D:\x;C:\bin", so the supplied value comes first.
                            oProcess.StartInfo.EnvironmentVariables[pair.Key] = pair.Value + ";" + oProcess.StartInfo.EnvironmentVariables[pair.Key];
                        }
                        else
                        {
                            oProcess.StartInfo.EnvironmentVariables.Add(pair.Key, pair.Value);
                        }
                    }
                }

                StringBuilder sbOutput = new StringBuilder();
                StringBuilder sbError = new StringBuilder();

                using (System.Threading.AutoResetEvent outputWaitHandle = new System.Threading.AutoResetEvent(false))
                using (System.Threading.AutoResetEvent errorWaitHandle = new System.Threading.AutoResetEvent(false))
                {
                    oProcess.OutputDataReceived += (sender, e) =>
                    {
                        // A null Data marks the end of the stream, and setting the handle lets the
                        // waiting thread know the last line has been appended.
                        if (e.Data == null)
                        {
                            outputWaitHandle.Set();
                        }
                        else
                        {
                            sbOutput.AppendLine(e.Data);
                        }
                    };
                    oProcess.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            sbError.AppendLine(e.Data);
                        }
                    };

                    oProcess.Start();
                    oProcess.BeginOutputReadLine();
                    oProcess.BeginErrorReadLine();

                    // The two WaitOne calls block until both handlers have seen end of stream, so
                    // both buffers are complete before they are logged.
                    oProcess.WaitForExit();
                    outputWaitHandle.WaitOne();
                    errorWaitHandle.WaitOne();

                    iRetCode = oProcess.ExitCode;
                }

                m_log.DebugFormat("ExecuteCommand: Command error code: {0}", iRetCode);
                m_log.DebugFormat("ExecuteCommand: Command output: \n{0}", sbOutput.ToString());

                // Any stderr text is logged as an error even when the exit code is 0, and only the
                // exit code is returned.
                if (sbError.Length > 0)
                    m_log.ErrorFormat("ExecuteCommand: Command error: \n{0}", sbError.ToString());

                m_log.DebugFormat("ExecuteCommand: ExecuteCommand() <<<");
            }
            return iRetCode;
        }
    }
}
