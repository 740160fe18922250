/*
 * Provides the IIS restart routine and an XML settings lookup for the post-installation steps.
 * RestartIIS first runs the supplied actions in list order. Any of them may raise the one-way
 * IsNeedToRestartIIS flag, and only if the flag is set afterwards does the method stop WAS and
 * then start W3SVC through net.exe, waiting for each command to exit. GetSystemConfigValue reads
 * one named setting from a configuration XML file or returns the caller's default.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace PostInstallation
{
    public class Utility
    {
        private readonly ILog m_logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// only be set to true
        /// </summary>
        private bool m_IsNeedToRestartIIS = false;

        /// <summary>
        /// The setter accepts only a false-to-true change, so once any step asks for a restart, a
        /// later false cannot cancel it.
        /// </summary>
        public bool IsNeedToRestartIIS
        {
            get
            {
                return m_IsNeedToRestartIIS;
            }

            set
            {
                if (m_IsNeedToRestartIIS == false && value == true)
                {
                    m_IsNeedToRestartIIS = value;
                }
            }
        }

        /// <param name="preliminaryFunctions"></param>
        public void RestartIIS(List<Action> preliminaryFunctions)
        {
            // Actions run synchronously in list order; an exception from one stops the rest, skips
            // the restart and propagates to the caller.
            preliminaryFunctions.ForEach((f) =>
            {
                f.Invoke();
            });

            m_logger.DebugFormat("Utility: __RestartIIS__: IsNeedToRestartIIS={0}", IsNeedToRestartIIS.ToString());

            if (IsNeedToRestartIIS)
            {
                // The /y switch answers net's confirmation prompt, so services that depend on WAS
                // are stopped too instead of the command waiting for input.
                ProcessStartInfo startInfo_STOP = new ProcessStartInfo("net", "stop was /y")
                {
                    // hide command prompt window
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    StandardErrorEncoding = Encoding.UTF8,
                    StandardOutputEncoding = Encoding.UTF8,
                    Verb = "runas"
                };

                Process runProcess = Process.Start(startInfo_STOP);
                int STOP_ProcessID = runProcess.Id;
                runProcess.OutputDataReceived += (sender, e) =>
                {
                    m_logger.DebugFormat("〔{0}〕 STDOUT>>{1}", STOP_ProcessID.ToString(), e.Data);
                };
                // Reading both redirected streams asynchronously keeps a full pipe from stalling
                // the child process while WaitForExit waits.
                runProcess.BeginOutputReadLine();

                runProcess.ErrorDataReceived += (sender, e) =>
                {
                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        m_logger.DebugFormat("〔{0}〕 STDERR>>error:{1}", STOP_ProcessID.ToString(), e.Data);
                    }
                };
                runProcess.BeginErrorReadLine();
                // The parameterless WaitForExit also waits for the redirected streams to reach end
                // of file, so all output is logged before Close.
                runProcess.WaitForExit();
                runProcess.Close();

                // Be sure for IIS stop
                Thread.Sleep(1000);

                // Only W3SVC is named; the service control manager starts the services it depends
                // on before starting it.
                ProcessStartInfo startInfo_START = new ProcessStartInfo("net", "start w3svc")
                {
                    // hide command prompt window
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    StandardErrorEncoding = Encoding.UTF8,
                    StandardOutputEncoding = Encoding.UTF8,
                    Verb = "runas"
                };

                runProcess = Process.Start(startInfo_START);
                int START_ProcessID = runProcess.Id;
                runProcess.OutputDataReceived += (sender, e) =>
                {
                    m_logger.DebugFormat("〔{0}〕 STDOUT>>{1}", START_ProcessID.ToString(), e.Data);
                };
                runProcess.BeginOutputReadLine();

                runProcess.ErrorDataReceived += (sender, e) =>
                {
                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        m_logger.DebugFormat("〔{0}〕 STDERR>>error:{1}", START_ProcessID.ToString(), e.Data);
                    }
                };
                runProcess.BeginErrorReadLine();
                runProcess.WaitForExit();
                runProcess.Close();

            }
        }

        /// <param name="name"></param>
        /// <param name="systemConfigPath"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetSystemConfigValue(string name, string systemConfigPath, string defaultValue)
        {
            m_logger.DebugFormat("Utility: __GetSystemConfigValue__: Enter function, systemConfigPath={0}, name={1}, defaultValue={2}", systemConfigPath, name, defaultValue);
            string value = defaultValue;

            // A missing file returns defaultValue; a file that is not well-formed XML makes
            // XDocument.Load throw to the caller.
            if (File.Exists(systemConfigPath))
            {
                XElement root = XDocument.Load(systemConfigPath).Root;
                XElement node = root == null ? null : root.Elements("MSG").Elements("P").FirstOrDefault(p => (string)p.Attribute("Name") == name);
                if (node != null)
                {
                    value = node.Attribute("Value").Value;
                    m_logger.DebugFormat("Utility: __GetSystemConfigValue__: Get the value={0}", value);
                }
            }

            return value;
        }
    }
}
