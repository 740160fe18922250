/*
 * Reads Key=Value command-line arguments and, in Install mode, installs the package unless a
 * native version check says it is already present. The version and build come from PackVersion.ini
 * in the executable's directory and are passed to the native library. When setup is needed,
 * Setup.exe runs silently with the install directory and a registry status key path. Its output
 * and error lines are gathered asynchronously and logged. Success is then judged by polling a
 * Status value under that key.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace BRAVIBEXInstaller
{
    class Program
    {
        /// <summary>
        /// Opened in the 32-bit view of HKLM by CheckBRAVIBEXInstallStatus and handed to setup as
        /// STATUSKEYPATH, so both sides must use this same path.
        /// </summary>
        const string BRAVIBEX_REG_ROOT = @"SOFTWARE\AlmeZo\TVCS\Package\BRAVIBEX";

        /// <summary>
        /// Any other status returned by the native check leads to running setup.
        /// </summary>
        const int BRAVIBEX_VERSION_NEW = 2;

        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [DllImport("BRAVIBEXCfgApi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BRAVIBEX_CheckBRAVIBEXVersion(ref string szBRAVIBEXVersion, ref string szBRAVIBEXBuild);

        [STAThread]
        static void Main(string[] args)
        {
	        // Defaults apply when no argument overrides them; a later argument with the same key
	        // replaces an earlier one.
	        string mode = "Install";
	        string installPath = @"C:\Program Files (x86)\AlmeZo";
	        foreach (string arg in args)
	        {
		        log.InfoFormat(">>>>>>>>>>>arg = {0}", arg);
		        // For example, "InstallPath=D:\Apps" gives ia[1] = "D:\Apps"; only ia[1] is used,
		        // so anything after a second '=' is dropped.
		        string[] ia = arg.Split(new char[] { '=' });
		        if (arg.StartsWith("Mode"))
		        {
			        mode = ia[1];
		        }
		        else if (arg.StartsWith("InstallPath"))
		        {
			        installPath = ia[1];
		        }
	        }

	        // The comparison is exact and case-sensitive; any other mode value makes the program
	        // exit without doing anything.
	        if (mode == "Install")
	        {
		        // The success flag is discarded, so the process exit code does not reflect it.
		        InstallBRAVIBEX(installPath);
	        }

        }

        private static bool InstallBRAVIBEX(string installPath)
        {
            log.InfoFormat(">>>>>>>>>>>Start to Install BRAVIBEX");
            bool isInstallSuccess = false;
            var iniFile = AppDomain.CurrentDomain.BaseDirectory + "PackVersion.ini";
            // Without the ini file nothing is checked or installed and the method returns false.
            if (File.Exists(iniFile))
            {
                var iniHelper = new IniParser.FileIniDataParser();
                var data = iniHelper.ReadFile(iniFile);

                var Version = data["BRAVIBEX_VERSION"]["Version"];
                var Build = data["BRAVIBEX_VERSION"]["Build"];
                // The native check may rewrite both strings through ref; a result of
                // BRAVIBEX_VERSION_NEW means this version is already present and setup is skipped.
                var status = BRAVIBEX_CheckBRAVIBEXVersion(ref Version, ref Build);
                log.InfoFormat("BRAVIBEX Status = {0}", status);
                if (BRAVIBEX_VERSION_NEW != status)
                {
                    // INSTALLDIR is wrapped in quotes below, so an embedded quote would end that
                    // value early; "\"D:\Apps\"" becomes D:\Apps.
                    var safeInstallPath = installPath.Replace("\"", string.Empty);
                    var newProcess = new Process();
                    newProcess.StartInfo.FileName = string.Concat(AppDomain.CurrentDomain.BaseDirectory, "Setup.exe");
                    newProcess.StartInfo.Arguments = string.Format("INSTALLDIR=\"{0}\" STARTSERVICE=\"0\" STATUSKEYPATH=\"{1}\" /s /f2\"C:\\bravibex_setup.log\"", safeInstallPath, BRAVIBEX_REG_ROOT);
                    newProcess.StartInfo.CreateNoWindow = true;
                    // Redirecting standard output and error requires UseShellExecute to be false.
                    newProcess.StartInfo.UseShellExecute = false;
                    newProcess.StartInfo.RedirectStandardError = true;
                    newProcess.StartInfo.RedirectStandardOutput = true;

                    var sbOutput = new StringBuilder();
                    var sbError = new StringBuilder();

                    var errcode = 0;

                    using (var outputWaitHandle = new AutoResetEvent(false))
                    {
                        using (var errorWaitHandle = new AutoResetEvent(false))
                        {
                            newProcess.OutputDataReceived += (sender, e) =>
                            {
                                // A null line marks the end of the stream, which lets the waiting
                                // thread know every line has been appended.
                                if (e.Data == null)
                                {
                                    outputWaitHandle.Set();
                                }
                                else
                                {
                                    sbOutput.AppendLine(e.Data);
                                }
                            };
                            newProcess.ErrorDataReceived += (sender, e) =>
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

                            newProcess.Start();

                            // Reading starts before WaitForExit so that full pipe buffers cannot
                            // block the child while this thread waits on it.
                            newProcess.BeginOutputReadLine();
                            newProcess.BeginErrorReadLine();

                            newProcess.WaitForExit();

                            // WaitForExit can return before the last callbacks run; waiting on
                            // both handles ensures the builders are complete before they are
                            // logged.
                            outputWaitHandle.WaitOne();
                            errorWaitHandle.WaitOne();

                            errcode = newProcess.ExitCode;
                        }
                    }
                    log.DebugFormat("ExecuteCommand: Command error code: {0}", errcode);
                    log.DebugFormat("ExecuteCommand: Command output: \n{0}", sbOutput.ToString());
                    if (sbError.Length > 0)
                    {
                        log.ErrorFormat("ExecuteCommand: Command error: \n{0}", sbError.ToString());
                    }

                    // Polls every second until the setup writes Status 999 under BRAVIBEX_REG_ROOT,
                    // the path passed to it as STATUSKEYPATH; a setup that exited with a failure
                    // code ends the wait, and the install then succeeded only if Status is 999.
                    while (errcode == 0 && !CheckBRAVIBEXInstallStatus())
                    {
                        // There is no upper limit, so a setup that exits with 0 but never writes
                        // Status 999 keeps this loop running.
                        Thread.Sleep(1000);
                    }

                    // Checked again after the loop so that a nonzero exit still reports whether
                    // Status reached 999.
                    isInstallSuccess = CheckBRAVIBEXInstallStatus();

                }
                else
                {
                    log.InfoFormat("BRAVIBEX Status = {0}", status);
                }
            }
            else
            {
                log.InfoFormat("There is no ini file");
            }

            log.InfoFormat("<<<<<<<<<<<End Install BRAVIBEX");
            return isInstallSuccess;
        }


        /// <summary>
        /// Uses the 32-bit registry view to match the key setup writes. CreateSubKey creates the
        /// key if it is absent, which needs write access to HKLM. A missing Status value reads as 0
        /// and returns false.
        /// </summary>
        private static bool CheckBRAVIBEXInstallStatus()
        {
            const int NEW_EDITION = 999;
            var reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            var subKey = reg.CreateSubKey(BRAVIBEX_REG_ROOT, RegistryKeyPermissionCheck.ReadWriteSubTree);
            var status = Convert.ToInt32(subKey.GetValue("Status", 0));
            log.DebugFormat("CheckBRAVIBEXInstallStatus: status = {0}", status);
            return status == NEW_EDITION;
        }
    }
}
