/*
 * Runs an external policy migration tool that sits in the application base directory as a hidden
 * child process and waits for it to finish. Before starting it, the method puts a PHP folder from
 * that same base directory at the front of the child's PATH and PHPRC variables. A failing exit
 * code is only logged, never raised.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using AlmeZo.CALLEDOR.Migration;

namespace AlmeZo.CALLEDOR.Migration60
{
    public class MigPolicySettings
    {
        private const string m_dbg = "MigPolicySettings60";
        static private ILog m_log = Logger.Instance;

        public void MigratePolicySettings()
        {
            string migToolExe = "PolicyMigrationTool.exe";

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, migToolExe);

            String PHPpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PHP");
            // EnvironmentVariables starts as a copy of this process's environment, so these
            // strings extend the inherited values; an unset PHPRC gives just the PHP folder
            // followed by a semicolon.
            String envPath = PHPpath + ";" + startInfo.EnvironmentVariables["PATH"];
            String envPHPRC = PHPpath + ";" + startInfo.EnvironmentVariables["PHPRC"];

            startInfo.EnvironmentVariables["PATH"] = envPath;
            startInfo.EnvironmentVariables["PHPRC"] = envPHPRC;
            m_log.InfoFormat("[{0}] Env[PATH] = {1}", m_dbg, envPath);
            m_log.InfoFormat("[{0}] Env[PHPRC] = {1}", m_dbg, envPHPRC);

            // The edited environment applies only when the shell is not used to start the process,
            // so this must stay false.
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;

            using (Process _process = Process.Start(startInfo))
            {
                m_log.InfoFormat("[{0}] Launch {1}", m_dbg, startInfo.FileName);
                // Blocks with no timeout until the tool exits; ExitCode can be read only after
                // this returns.
                _process.WaitForExit();
                m_log.InfoFormat("[{0}] Exit with code {1}", m_dbg, _process.ExitCode);
            }
        }
    }
}
