/*
 * Runs the installer's environment check and shows it as a wizard page. CheckENV reads registry
 * values for IIS and its components, MDAC, SQL Server and the ODBC driver. It tests MSMQ by
 * creating a private queue and fills a report text and an error list. Along the way it may
 * silently install the ODBC driver and the VC++ runtime, and it writes the chosen SQL Server and
 * related flags into Runtime.Session. With no UI, the constructor runs the check itself and either
 * advances or exits with a failure state. With a UI, the check runs on Load and the Next button is
 * enabled only when no errors were collected.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;
using MainInstallerMBA.Common;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using RenmeNo.Configs;

namespace MainInstallerMBA.CustomDialogs
{
    public partial class EnvironmentDialog : BaseDialog
    {
        List<string> ENVCheck = new List<string>() {
         "OS",
         "HostName",
         "IIS",
         "WebServers",
         "MDAC",
         "MSMQ",
         "IISStaticContent",
         "IISASPNET",
         "IISWA",
         "IISASP",
         "IISCGI",
         "ODBC",
          "LocalDB",
          "Version"
        };

        /// <summary>
        /// In silent mode (Display.None) the whole check runs here before the form is shown, so no
        /// event handlers are attached. Otherwise the check waits for the Load event and the
        /// buttons are wired to the wizard's navigation.
        /// </summary>
        public EnvironmentDialog(AppRuntime mRuntime, BootstrapperApplication mBootstrap, UIShell mShell) : base(mRuntime, mBootstrap, mShell)
        {
            // The report text is discarded in silent mode; only the pass/fail result decides
            // between GoNext and Exit.
            if (BootstrapperApp.Command.Display == Display.None)
            {

                string data = string.Empty;
                List<string> errorList = new List<string>();
                if (CheckENV(ref data, ref errorList))
                {
                    GoNext();
                }
                else
                {
                    // Recording EnvCheckFail in Runtime.State before Exit lets the rest of the
                    // installer tell this failure apart from other exits.
                    Runtime.State = (int)ActionState.EnvCheckFail;
                    Exit();
                }

            }
            else
            {
                this.Load += Enviroment_Load;
                btnBack.Click += BtnBack_Click;
                btnNext.Click += BtnNext_Click;
                btnCancel.Click += BtnCancel_Click;
            }
        }

        /// <summary>
        /// Runs the check when the form loads, so the report is filled before the user can act. On
        /// failure it shows a numbered error list, e.g. two missing parts give lines "1. …" and "2.
        /// …" under the cannot-install heading.
        /// </summary>
        private void Enviroment_Load(object sender, EventArgs e)
        {

            string data = string.Empty;
            List<string> errorList = new List<string>();

            if (CheckENV(ref data, ref errorList))
            {
                richTextBox1.Text = data;
                btnNext.Enabled = true;
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(Resources.GetString("ApexCentralCantInstall"));
                sb.AppendLine("");
                for (int i = 0; i < errorList.Count; i++)
                {
                    sb.AppendLine((i + 1) + ". " + errorList[i]);
                }

                MessageBox.Show(sb.ToString(), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Error);

                // The full report is shown in both cases; only btnNext.Enabled differs, which
                // keeps the user from advancing past a failed check.
                richTextBox1.Text = data;
                btnNext.Enabled = false;
            }
        }



        /// <summary>
        /// Builds the report in data and appends a message to errorList for each missing IIS part,
        /// IIS component or MSMQ. It returns true only when the list is still empty. ODBC and VC++
        /// install failures are only logged and SQL Server absence only sets a session flag, so
        /// none of these three change the result. Because errorList is shared by reference, the
        /// caller reads the same entries that are added here.
        /// </summary>
        bool CheckENV(ref string data, ref List<string> errorList)
        {
            log.DebugFormat("CheckENV");
            // ErrorList refers to the same list object as errorList, so every Add below is visible
            // to the caller.
            List<string> ErrorList = errorList;
            bool isIIS = false;
            bool isStaticContent = false;
            bool isASPNET = false;
            bool isWA = false;
            bool isIISASP = false;
            bool isCGI = false;
            bool isMSMQ = false;
            log.DebugFormat("Check IIS");
            // IIS counts as present when InetStp has a non-empty MajorVersion. The component flags
            // are read only in that case; otherwise they all stay false and each component later
            // adds its own error alongside the IIS one.
            isIIS = !string.IsNullOrEmpty(Utility.HKLM_GetString(@"Software\Microsoft\InetStp", "MajorVersion"));

            if (isIIS)
            {
                isStaticContent = Utility.HKLM_GetBoolean(@"Software\Microsoft\InetStp\Components", "StaticContent");
                isASPNET = Utility.HKLM_GetBoolean(@"Software\Microsoft\InetStp\Components", "ASPNET45");
                isWA = Utility.HKLM_GetBoolean(@"Software\Microsoft\InetStp\Components", "WindowsAuthentication");
                isIISASP = Utility.HKLM_GetBoolean(@"Software\Microsoft\InetStp\Components", "ASP");
                isCGI = Utility.HKLM_GetBoolean(@"Software\Microsoft\InetStp\Components", "CGI");
            }
            log.DebugFormat("Check MSMQ");
            isMSMQ = CheckMSMQ();

            StringBuilder sb = new StringBuilder();
            log.DebugFormat("Get OS type & Host Name");
            sb.AppendLine(GetOSAndHostName());
            log.DebugFormat("IIS version: isIIS ={0}", isIIS);
            sb.AppendLine("");
            sb.AppendLine(Resources.GetString("IIS") + ": ");
            if (isIIS)
            {
                var data2 = " " + Utility.HKLM_GetString(@"Software\Microsoft\InetStp", "VersionString");
                sb.AppendLine(" " + string.Format(Resources.GetString("ComInstalled"), Resources.GetString("IIS") + data2));

                #region Web Servers
                // Lists each IIS site with its http/https bindings only, one line per site,
                // numbered from 1.
                var webSites = Utility.GetWebSites();
                sb.AppendLine("");
                sb.AppendLine(Resources.GetString("WebServers") + ": ");
                for (int i = 0; i < webSites.Count; i++)
                {
                    var item = webSites[i];
                    var bindings = webSites[i].Bindings.Where(item2 => item2.Protocol == "http" || item2.Protocol == "https");
                    var data3 = string.Join(",", bindings.Select(item3 => item3.EndPoint.ToString()).ToList())
                                .Replace("*",Resources.GetString("IpsAllUnassigned"))
                                .Replace("0.0.0.0", Resources.GetString("IpsAllUnassigned"));
                    sb.AppendLine(string.Format(Resources.GetString("WebSiteInfo"), (i + 1), item.Name,data3));
                }
                #endregion
            }
            else
            {
                log.DebugFormat("IIS version fail");
                string error = string.Format(Resources.GetString("ComNotInstalled"), Resources.GetString("IIS"));
                log.DebugFormat("IIS version fail: {0}", error);
                ErrorList.Add(error);
                sb.AppendLine(" " + error);
            }
            log.DebugFormat("Get MDAC version");
            sb.AppendLine("");
            sb.AppendLine(Resources.GetString("MDAC") + ": ");
            // The MDAC line is always written as installed with whatever Version string the
            // registry returns, and it never adds an error.
            var data5 = " " + Utility.HKLM_GetString(@"Software\Microsoft\DataAccess", "Version");
            sb.AppendLine(" " + string.Format(Resources.GetString("ComInstalled"), Resources.GetString("MDAC") + " " + Resources.GetString("Version") + data5));


            log.DebugFormat("Get MSMQ version");
            sb.AppendLine("");
            sb.AppendLine(Resources.GetString("MSMQ") + ": ");
            if (isMSMQ == true)
            {

                var data4 = " " + Utility.HKLM_GetString(@"Software\Microsoft\MSMQ\Parameters", "CurrentBuild");
                sb.AppendLine(" " + string.Format(Resources.GetString("ComInstalled"), Resources.GetString("MSMQ") + " " + Resources.GetString("Version") + data4));

            }
            else
            {
                var error = string.Format(Resources.GetString("ComNotInstalled"), Resources.GetString("MSMQ"));
                ErrorList.Add(error);
                sb.AppendLine(" " + error);
            }
            log.DebugFormat("Get static content component version");
            sb.AppendLine("");
            sb.AppendLine(Resources.GetString("IISStaticContent") + ": ");

            // Each component block below follows the same pattern: a heading, then either an
            // installed line or a not-installed line whose text is also added to ErrorList.
            if (isStaticContent == true)
            {
                sb.AppendLine(" " + string.Format(Resources.GetString("ComInstalled"), Resources.GetString("IISStaticContent")));
            }
            else
            {
                var error = string.Format(Resources.GetString("ComNotInstalled"), Resources.GetString("IISStaticContent"));
                ErrorList.Add(error);
                sb.AppendLine(" " + error);
            }

            log.DebugFormat("Get ASP.NET component version");
            sb.AppendLine("");
            sb.AppendLine(Resources.GetString("IISASPNET45") + ": ");

            if (isASPNET == true)
            {
                // ASP.NET uses the "or above" message variants, while the other components use the
                // plain installed/not-installed texts.
                sb.AppendLine(" " + string.Format(Resources.GetString("ComOrAboveInstalled"), Resources.GetString("IISASPNET45")));
            }
            else
            {
                var error = string.Format(Resources.GetString("ComOrAboveNotInstalled"), Resources.GetString("IISASPNET45"));
                ErrorList.Add(error);
                sb.AppendLine(" " + error);
            }

            log.DebugFormat("IIS Windows Authentication component");
            sb.AppendLine("");
            sb.AppendLine(Resources.GetString("IISWA") + ": ");

            if (isWA == true)
            {
                sb.AppendLine(" " + string.Format(Resources.GetString("ComInstalled"), Resources.GetString("IISWA")));
            }
            else
            {
                var error = string.Format(Resources.GetString("ComNotInstalled"), Resources.GetString("IISWA"));
                ErrorList.Add(error);
                sb.AppendLine(" " + error);
            }

            log.DebugFormat(" IIS ASP component");
            sb.AppendLine("");
            sb.AppendLine(Resources.GetString("IISASP") + ": ");

            if (isIISASP == true)
            {
                sb.AppendLine(" " + string.Format(Resources.GetString("ComInstalled"), Resources.GetString("IISASP")));
            }
            else
            {
                var error = string.Format(Resources.GetString("ComNotInstalled"), Resources.GetString("IISASP"));
                ErrorList.Add(error);
                sb.AppendLine(" " + error);
            }
            log.DebugFormat("IIS CGI");
            sb.AppendLine("");
            sb.AppendLine(Resources.GetString("IISCGI") + ": ");

            if (isCGI == true)
            {
                sb.AppendLine(" " + string.Format(Resources.GetString("ComInstalled"), Resources.GetString("IISCGI")));
            }
            else
            {
                var error = string.Format(Resources.GetString("ComNotInstalled"), Resources.GetString("IISCGI"));
                ErrorList.Add(error);
                sb.AppendLine(" " + error);
            }

            log.DebugFormat("ODBC Driver Checking");
            sb.AppendLine("");
            sb.AppendLine(Resources.GetString("ODBC") + ": ");

            // The driver is considered present only if the registry names a Driver path and that
            // file exists on disk; its version is then taken from the file's version info.
            string odbcPath = Utility.HKLM_GetString(@"Software\ODBC\ODBCINST.INI\ODBC Driver 13 for SQL Server", "Driver");
            string strOutput = string.Empty;
            string strError = string.Empty;
            // The callback captures installer stdout/stderr into these locals, so they can be
            // logged when an install returns a non-zero exit code.
            Action<string, string> output = (i, j) =>
            {
                strOutput = i;
                strError = j;
            };

            if (!string.IsNullOrEmpty(odbcPath) && File.Exists(odbcPath))
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(odbcPath);
                sb.AppendLine(" " + string.Format(Resources.GetString("ComInstalled"), Resources.GetString("ODBC") + " " + Resources.GetString("Version") + " " + fvi.FileVersion));
            }
            else
            {
                // When the driver is missing, the bundled MSI is installed silently and no report
                // line is written for ODBC. A failure is logged but not added to ErrorList.
                if (!InstallODBC(output))
                {
                    var error = string.Format(Resources.GetString("ComNotInstalled"), Resources.GetString("ODBC"));
                    log.Error(error);
                    log.ErrorFormat("strOutput : {0} ,strError: {1}", strOutput, strError);
                }
                odbcPath = Utility.HKLM_GetString(@"Software\ODBC\ODBCINST.INI\ODBC Driver 13 for SQL Server", "Driver");
            }

            // The SQL Server lookup runs only for an Install action, and its outcome goes into
            // Runtime.Session rather than into the error list.
            if (Runtime.Action == LaunchAction.Install)
            {
                log.DebugFormat("Local SQL Server");
                sb.AppendLine("");
                sb.AppendLine(Resources.GetString("LocalDB") + ": ");

                // Reads a registry value from the 64-bit view first and falls back to the 32-bit
                // view. A missing key or value gives an empty array; a value that is not a string
                // array gives null, which the check below covers.
                var getInstanceName = new Func<string, string, string[]>((path, key) =>
                {
                    Object result = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(path)?.GetValue(key);
                    if (result == null)
                    {
                        result = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(path)?.GetValue(key);
                    }
                    return result == null ? new string[0] : result as string[];
                });
                var instanceNames = getInstanceName(@"Software\Microsoft\Microsoft SQL Server", "InstalledInstances");
                Tuple<string, Version> selectInstance = null;

                if (instanceNames != null && instanceNames.Count() > 0)
                {
                    // For each listed instance name, the instance ID is resolved under Instance
                    // Names\SQL, then that ID's CurrentVersion is read. Both lookups use the same
                    // 64-bit-then-32-bit fallback, and an instance is skipped if either value is
                    // missing or empty.
                    foreach (var name in instanceNames)
                    {
                        Object result = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\Instance Names\SQL")?.GetValue(name);
                        if (result == null)
                        {
                            result = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\Instance Names\SQL")?.GetValue(name);
                        }
                        if (result != null)
                        {
                            string instanceId = result.ToString();
                            if (!string.IsNullOrEmpty(instanceId))
                            {
                                result = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\" + instanceId + @"\MSSQLServer\CurrentVersion")?.GetValue("CurrentVersion");
                                if (result == null)
                                {
                                    result = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\" + instanceId + @"\MSSQLServer\CurrentVersion")?.GetValue("CurrentVersion");
                                }
                                if (result != null)
                                {
                                    string currentVersion = result.ToString();
                                    if (!string.IsNullOrEmpty(currentVersion))
                                    {
                                        if (selectInstance == null)
                                        {
                                            selectInstance = Tuple.Create(name, new Version(currentVersion));
                                        }
                                        else
                                        {
                                            // Keeps the instance with the highest version; with <=
                                            // an equal version replaces the earlier pick, so the
                                            // later instance wins ties. For example, MSSQLSERVER
                                            // 13.0.1601.5 and SQLEXPRESS 14.0.1000.169 select
                                            // SQLEXPRESS.
                                            if (selectInstance.Item2.CompareTo(new Version(currentVersion)) <= 0)
                                            {
                                                selectInstance = Tuple.Create(name, new Version(currentVersion));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                var sqlVersion = selectInstance == null ? string.Empty : selectInstance.Item2.ToString();

                if (!string.IsNullOrEmpty(sqlVersion))
                {
                    sb.AppendLine(" " + string.Format(Resources.GetString("ComInstalled"), Resources.GetString("MSSQL") + " " + Resources.GetString("Version") + " " + sqlVersion));
                    // hasLocalSql is "0" when an instance was found and "1" when none was. The
                    // default instance MSSQLSERVER maps to "(local)"; any other name maps to
                    // "(local)\NAME", e.g. "(local)\SQLEXPRESS".
                    Runtime.Session[AppConfig.CustomDialog.hasLocalSql] = "0";
                    Runtime.Session[AppConfig.CustomDialog.txrSqlServer] = selectInstance.Item1.Equals("MSSQLSERVER", StringComparison.CurrentCultureIgnoreCase) ? "(local)" : "(local)\\" + selectInstance.Item1;

                }
                else
                {
                    sb.AppendLine(" " + string.Format(Resources.GetString("ComNotInstalled"), Resources.GetString("MSSQL")));

                    Runtime.Session[AppConfig.CustomDialog.hasLocalSql] = "1";
                }
            }


            // Cleared so that a VC++ failure logs only that installer's output and not leftover
            // ODBC output.
            strOutput = string.Empty;
            strError = string.Empty;

            if (!InstallVC20152019(output))
            {
                var error = string.Format(Resources.GetString("ComNotInstalled"), Resources.GetString("VC20152019"));
                log.Error(error);
                log.ErrorFormat("strOutput : {0} ,strError: {1}", strOutput, strError);
            }


            data = sb.ToString();

            // Success means no entries were added during this call, assuming the caller passed an
            // empty list as both callers here do.
            return ErrorList.Count == 0;
        }

        /// <summary>
        /// Returns true when the VC++ 14.0 runtime minimum version already meets 14.25.28508, or
        /// when the bundled x86 redistributable installs with exit code 0.
        /// </summary>
        bool InstallVC20152019(Action<string, string> outPut)
        {
            bool result = false;
            var regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\DevDiv\VC\Servicing\14.0\RuntimeMinimum");
            var currentVersion = "0.0.0.0";
            if (regkey != null)
            {
                currentVersion = regkey.GetValue("Version").ToString();
            }


            Version currentVer = new Version(currentVersion);
            Version requireVer = new Version("14.25.28508");
            var needInstall = currentVer.CompareTo(requireVer) < 0;

            //2015-2019
            if (regkey == null || needInstall)
            {


                //安裝VC++
                var installProcess = Process.Start(new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "vc_redist.x86.exe"), @"/norestart /quiet /log C:/VClog.txt")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    StandardErrorEncoding = Encoding.UTF8,
                    StandardOutputEncoding = Encoding.UTF8,
                    Verb = "runas"
                });
                // The call blocks until the installer exits, then hands both captured streams to
                // the callback before the exit code is checked.
                installProcess.WaitForExit();
                outPut(installProcess.StandardOutput.ReadToEnd(), installProcess.StandardError.ReadToEnd());
                if (installProcess.ExitCode == 0)
                {
                    result = true;
                }
                // The session flag records that an install was attempted; it is set whether or not
                // the exit code was 0.
                Runtime.Session[AppConfig.InstallDef.InstallVC20152019] = "1";
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Runs msiexec on the bundled x64 ODBC driver MSI with quiet, no-restart, license-accept
        /// and verbose-log arguments. It returns true only for exit code 0, after passing the
        /// process output to the callback.
        /// </summary>
        bool InstallODBC(Action<string, string> outPut)
        {
            bool result = false;

            string arg = string.Format(@"/i ""{0}"" /norestart /quiet IACCEPTMSODBCSQLLICENSETERMS=YES /l*v C:\ODBC_Inst.log", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "msodbcsql_x64.msi"));
            Process installProcess = Process.Start(new ProcessStartInfo(@"C:\Windows\System32\msiexec.exe", arg)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                StandardErrorEncoding = Encoding.UTF8,
                StandardOutputEncoding = Encoding.UTF8,
                Verb = "runas"
            });
            installProcess.WaitForExit();
            outPut(installProcess.StandardOutput.ReadToEnd(), installProcess.StandardError.ReadToEnd());
            if (installProcess.ExitCode == 0)
            {
                result = true;
            }

            return result;
        }


        /// <summary>
        /// MSMQ counts as usable if creating a private queue succeeds. The tick count suffix gives
        /// each call a new queue name, and any exception is logged and reported as false.
        /// </summary>
        private bool CheckMSMQ()
        {

            var result = false;
            var queueName = @".\Private$\TestQueue" + DateTime.Now.Ticks.ToString();
            try
            {
                var queueInfo = System.Messaging.MessageQueue.Create(queueName);
                if (queueInfo != null)
                    result = true;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("CheckMSMQ failed. ex:{0}", ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Writes the OS heading and the ProductName from the registry, prefixed with the localized
        /// "Microsoft" word unless the name already starts with "Microsoft". It then writes the
        /// host name resolved through DNS for the local machine.
        /// </summary>
        private string GetOSAndHostName()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Resources.GetString("OS") + ": ");
            var data = Utility.HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
            sb.AppendLine(" " + (data.StartsWith("Microsoft") ? "" : Resources.GetString("Microsoft") + " ") + data);
            sb.AppendLine("");
            sb.AppendLine(Resources.GetString("HostName") + ": ");
            sb.AppendLine(" " + Dns.GetHostEntry("").HostName);

            return sb.ToString();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            GoPrev();
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            GoNext();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Releases the designer component container when it exists, then lets the base dialog
        /// dispose of the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the logo on the left, the description label and the read-only report box on the
        /// right, a separator line, and the Back/Next/Cancel buttons. The texts come from Resources
        /// so the page is localized.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.lblEnvironmentDesctiption = new System.Windows.Forms.Label();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.pnlLine = new System.Windows.Forms.Panel();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.picLogo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            //
            // lblEnvironmentDesctiption
            //
            this.lblEnvironmentDesctiption.AutoSize = true;
            this.lblEnvironmentDesctiption.Location = new System.Drawing.Point(146, 12);
            this.lblEnvironmentDesctiption.Name = "lblEnvironmentDesctiption";
            this.lblEnvironmentDesctiption.Size = new System.Drawing.Size(203, 13);
            this.lblEnvironmentDesctiption.TabIndex = 4;
            this.lblEnvironmentDesctiption.Text = Resources.GetString("lblEnvironmentDesctiption");
            //
            // richTextBox1
            //
            this.richTextBox1.Location = new System.Drawing.Point(149, 43);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(314, 219);
            this.richTextBox1.TabIndex = 5;
            this.richTextBox1.Text = "";
            //
            // pnlLine
            //
            this.pnlLine.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Location = new System.Drawing.Point(0, 277);
            this.pnlLine.Name = "pnlLine";
            this.pnlLine.Size = new System.Drawing.Size(485, 1);
            this.pnlLine.TabIndex = 6;
            this.pnlLine.TabStop = true;
            //
            // btnBack
            //
            this.btnBack.Location = new System.Drawing.Point(226, 298);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 7;
            this.btnBack.Text = Resources.GetString("btnBack");
            this.btnBack.UseVisualStyleBackColor = true;
            //
            // btnNext
            //
            this.btnNext.Location = new System.Drawing.Point(307, 298);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 8;
            this.btnNext.Text = Resources.GetString("btnNext");
            this.btnNext.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            this.btnCancel.Location = new System.Drawing.Point(388, 298);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = Resources.GetString("btnCancel");
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // picLogo
            //
            this.picLogo.Image = global::MainInstallerMBA.Properties.Resources.BrandImage20190117;
            this.picLogo.Location = new System.Drawing.Point(0, 0);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(125, 277);
            this.picLogo.TabIndex = 3;
            this.picLogo.TabStop = false;
            //
            // EnvironmentDialog
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(484, 341);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.lblEnvironmentDesctiption);
            this.Controls.Add(this.picLogo);
            this.Name = "EnvironmentDialog";
            this.Text = Resources.GetString("SetupHeader");
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Designer-created controls; richTextBox1 receives the report from CheckENV, and btnNext
        /// is toggled by the check result.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblEnvironmentDesctiption;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.Panel pnlLine;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnCancel;
    }
}
