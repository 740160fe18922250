/*
 * Runs the engine's plan and apply steps while showing progress. At construction it hooks the
 * bootstrapper events and starts planning. Right away when there is no UI, otherwise once the form
 * loads. Before planning, the user's choices from the session are written into a JSON install
 * config whose path goes to Burn. A successful plan starts Apply. Cache and execute progress are
 * blended into one bar, and MSI action messages fill the labels. On ApplyComplete the result is
 * recorded in Runtime.State and the dialog moves on through Exit, GoFail or GoNext. A successful
 * run first removes a related bundle's uninstall entry.
 */
using RenmeNo.Configs;
using RenmeNo.Extension;
using RenmeNo.Modules;
using RenmeNo.Repositories;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace MainInstallerMBA.CustomDialogs
{
    public partial class ProgressDialog : BaseDialog
    {
        /// <summary>
        /// Percentages fed by the cache and execute events. totalProgress is always recomputed from
        /// the other two, except on ApplyComplete, which forces it to 100.
        /// </summary>
        private int totalProgress = 0;
        private int cacheProgress = 0;
        private int execProgress = 0;
        /// <summary>
        /// Set during planning. Each PlanRelatedBundle overwrites it, so only the last related
        /// bundle seen is remembered for DeleteOldUninstallRegKey.
        /// </summary>
        private string m_relatedBundleId;
        /// <summary>
        /// Only created in the Load handler. In silent mode it stays null, and package names fall
        /// back to package ids.
        /// </summary>
        private BootstrapperApplicationData m_baData;

        public ProgressDialog(AppRuntime mRuntime, BootstrapperApplication mBootstrap, UIShell mShell)
            : base(mRuntime, mBootstrap, mShell)
        {
            // With no display the form may never be shown, so Load would not fire and planning
            // would never start. In that case hook the events and plan at once.
            if (BootstrapperApp.Command.Display == Display.None)
            {
                CoreInit();
            }
            else
            {
                this.Load += new EventHandler(ProgressDialog_Load);
            }
        }

        private void ProgressDialog_Load(object sender, EventArgs e)
        {
            this.ControlBox = false;
            // Counters and bar are reset before CoreInit, because planning starts there and
            // progress events can arrive afterwards.
            m_baData = new BootstrapperApplicationData();
            progressBar1.Value = 0;
            progressBar1.Maximum = 100;
            progressBar1.Minimum = 0;
            totalProgress = 0;
            cacheProgress = 0;
            execProgress = 0;
            CoreInit();

            label1.Text = string.Empty;
            label2.Text = string.Empty;

            Text = Resources.GetString("SetupHeader");
            // Modify gets its own wording here, although CoreInit plans it as an Install.
            if (Runtime.Action == LaunchAction.Modify)
            {
                lbl_progress_description.Text = Resources.GetString("lbl_progress_description_upgrade");
            }
            else if (Runtime.Action == LaunchAction.Uninstall)
            {
                lbl_progress_description.Text = Resources.GetString("lbl_progress_description_uninstall");
            }
            else
            {
                lbl_progress_description.Text = Resources.GetString("lbl_progress_description_install");
            }
        }

        private void CoreInit()
        {
            // Handlers are attached before Plan is called, so no planning or apply event is raised
            // before a handler exists.
            BootstrapperApp.ExecutePackageBegin += BootstrapperApp_ExecutePackageBegin;
            BootstrapperApp.PlanComplete += OnPlanComplete;
            BootstrapperApp.CacheAcquireProgress += OnCacheProgressChanged;
            BootstrapperApp.ExecuteProgress += OnExecProgressChanged;
            BootstrapperApp.ExecuteMsiMessage += OnExecMsiMessage;
            BootstrapperApp.ApplyComplete += OnApplyComplete;
            BootstrapperApp.PlanRelatedBundle += OnPlanRelatedBundle;

            // Must precede Plan so that the Burn variables and the JSON config are in place when
            // the engine plans and runs packages.
            PassVariablesToBootstrapperEngine(Runtime);
            // Every action other than Uninstall, including Modify, is planned as Install.
            BootstrapperApp.Engine.Plan((Runtime.Action == LaunchAction.Uninstall) ? LaunchAction.Uninstall : LaunchAction.Install);
            Runtime.State = (int)ActionState.Planing;
        }

        private void OnPlanRelatedBundle(object sender, PlanRelatedBundleEventArgs args)
        {
            BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("Related Bundle ProductCode={0}", args.BundleId));
            m_relatedBundleId = args.BundleId;
            //Workaround for bug of WiX 3.11/11.111.1405.0
            //不指定ProductCode，避免WiX Burn框架检查升级ProductCode为假(因为类似自定义的升级代码或SCM升级代码都是错的)，发生Planed/Execute时WixBundleErrorHandle对话框
            //但这个会导致反安装卸载产品时提示找不到对应的卸载包时不会自动删除
            //所以后续要自己来删除对应的卸载注册表，具体在DeleteOldUninstallRegKey()方法中
            args.State = RequestState.None;
        }

        /// <summary>
        /// Runs only after a successful apply. It removes the HKLM uninstall entry of the related
        /// bundle, plus the folder holding its cached bundle file when that file exists. Nothing
        /// happens when no related bundle was seen or the key is absent. Registry or IO errors are
        /// not caught, so they leave OnApplyComplete before GoNext is reached.
        /// </summary>
        private void DeleteOldUninstallRegKey()
        {
            BootstrapperApp.Engine.Log(LogLevel.Standard, "Enter DeleteOldUninstallRegKey() >>>");
            if (!string.IsNullOrEmpty(m_relatedBundleId))
            {
                BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("Try to delete old register key ProductCode={0} for windows uninstall", m_relatedBundleId));
                string SubKeyPath = AppConfig.InstallDef.TVCS_REG_WINDWOS_UNINSTALL + "\\" + m_relatedBundleId;
                BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("Reg Path={0}", SubKeyPath));

                // Opened read-only, only to read BundleCachePath. It is closed before the subtree
                // is deleted through the LocalMachine root.
                RegistryKey productKey = Registry.LocalMachine.OpenSubKey(SubKeyPath, false);
                if (productKey != null)
                {
                    string bundleCachePath = productKey.GetValue("BundleCachePath", "").ToString();
                    BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("BundleCachePath={0}", bundleCachePath));
                    if (!string.IsNullOrEmpty(bundleCachePath) && System.IO.File.Exists(bundleCachePath))
                    {
                        var bundleCachePathDir = System.IO.Path.GetDirectoryName(bundleCachePath);
                        BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("Path.GetDirectoryName(bundleCachePath)={0}", bundleCachePathDir));
                        // Deletes the whole directory containing the cached file, recursively, not
                        // just the file.
                        System.IO.Directory.Delete(bundleCachePathDir, true);
                    }
                    productKey.Close();

                    RegistryKey uninstallKey = Registry.LocalMachine;
                    BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("Delete old register key ProductCode={0}", SubKeyPath));
                    uninstallKey.DeleteSubKeyTree(SubKeyPath);
                    uninstallKey.Close();
                }
            }
        }

        private void BootstrapperApp_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            // Looks up the bundle's display name for the package. If m_baData is null, no package
            // matches, or the name is empty, the raw package id is shown instead.
            var bundlePackage = (m_baData != null) ? m_baData.Data.Packages.FirstOrDefault(x => x.Id == e.PackageId) : null;
            string packageName = (bundlePackage != null && !string.IsNullOrEmpty(bundlePackage.DisplayName)) ? bundlePackage.DisplayName : e.PackageId;

            if (Runtime.Action == LaunchAction.Uninstall)
            {
                SetLabelText(label1, string.Format(Resources.GetString("lbl_progressbar_uninstall_package_info"), packageName));
            }
            else
            {
                SetLabelText(label1, string.Format(Resources.GetString("lbl_progressbar_install_package_info"), packageName));
            }
        }

        /// <summary>
        /// Engine events arrive on a non-UI thread. Invoke runs the assignment on the label's
        /// thread and waits for it.
        /// </summary>
        private void SetLabelText(Label label, string text)
        {
            if (label.InvokeRequired)
            {
                label.Invoke(new MethodInvoker(() => { label.Text = text; }));
            }
            else
            {
                label.Text = text;
            }
        }

        private void OnExecMsiMessage(object sender, ExecuteMsiMessageEventArgs args)
        {
            BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("Package={0}, MsgType={1}, Msg={2}, Data={3}, DisplayParameters={4}, Result={5}", args.PackageId, args.MessageType.ToString(), args.Message, args.Data, args.DisplayParameters, args.Result));

            if (args.MessageType == InstallMessage.ActionStart)
            {
                // Takes the text after the first full-width ideographic full stop if the message
                // has one, otherwise after the first ASCII dot. For example, "InstallFiles.
                // Copying new files" yields " Copying new files", keeping the leading space. A
                // message with neither character is shown whole.
                int dotCharaterIndex = args.Message.Contains("。") ? args.Message.IndexOf("。") : args.Message.IndexOf(".");
                string actionData = (dotCharaterIndex >= 0) ? args.Message.Substring(dotCharaterIndex + 1) : args.Message;
                SetLabelText(label2, string.Format(Resources.GetString("lbl_progressbar_detail_info"), actionData));
            }
        }

        private void OnCacheProgressChanged(object sender, CacheAcquireProgressEventArgs args)
        {
            BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("OnCacheProgressChanged: PackageOrContainerId={0}, OverallPercentage={1}", args.PackageOrContainerId, args.OverallPercentage));

            this.cacheProgress = args.OverallPercentage;
            BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("OnCacheProgressChanged: totalProgress={0}, cacheProgress={1}, execProgress={2}", totalProgress, cacheProgress, execProgress));

            // The bar only follows the blended value. Cache progress can reach at most 20 on its
            // own.
            this.totalProgress = CalculateOverallPercentage(cacheProgress, execProgress);
            // In silent mode the totals are still tracked and logged, but the form is not touched.
            if (BootstrapperApp.Command.Display != Display.None)
            {
                UpdateProgressBar(totalProgress);
                BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("OnCacheProgressChanged: progressBar1.Value={0}", progressBar1.Value));
            }
        }

        private void OnExecProgressChanged(object sender, ExecuteProgressEventArgs args)
        {
            BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("OnExecProgressChanged: PackageId={0}, OverallPercentage={1}", args.PackageId, args.OverallPercentage));

            this.execProgress = args.OverallPercentage;
            this.totalProgress = CalculateOverallPercentage(cacheProgress, execProgress);
            BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("OnExecProgressChanged: totalProgress={0}, cacheProgress={1}, execProgress={2}", totalProgress, cacheProgress, execProgress));

            if (BootstrapperApp.Command.Display != Display.None)
            {
                UpdateProgressBar(totalProgress);
                BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("OnExecProgressChanged: progressBar1.Value={0}", progressBar1.Value));
            }
        }

        /// <summary>
        /// Order matters. A restart-required uninstall is handled first and exits with the engine's
        /// raw status, even when the apply also reported an error. Only after that are failures
        /// sent to GoFail. Otherwise the state becomes Completed, the old uninstall entry is
        /// cleaned up, and GoNext runs.
        /// </summary>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs args)
        {
            // The engine raises ApplyComplete on its Apply thread: the shown dialog is closed on its own thread
            if (this.InvokeRequired)
            {
                // Re-enters this method on the UI thread and returns, so the body below always
                // runs on the dialog's thread.
                this.Invoke(new MethodInvoker(() => OnApplyComplete(sender, args)));
                return;
            }
            BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("OnApplyComplete: Status={0}, Result={1}, Restart={2}", args.Status, args.Result, args.Restart));

            this.totalProgress = 100;
            if (BootstrapperApp.Command.Display != Display.None)
            {
                UpdateProgressBar(totalProgress);
                BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("OnApplyComplete: progressBar1.Value={0}", progressBar1.Value));
            }

            if (ApplyRestart.RestartRequired == args.Restart && Runtime.Action == LaunchAction.Uninstall)
            {
                MessageBox.Show(Resources.GetString("Err_RestartRequired"), Resources.GetString("SetupHeader"), MessageBoxButtons.OK);
                Runtime.State = args.Status;
                Exit();
                return;
            }
            if (args.Result == Result.Error || args.Status != 0)
            {
                Runtime.State = (int)ActionState.InstallFail;
                GoFail();
                return;
            }
            Runtime.State = (int)ActionState.Completed;

            DeleteOldUninstallRegKey();
            GoNext();
        }

        private void OnPlanComplete(object sender, PlanCompleteEventArgs args)
        {
            // A non-negative status means planning succeeded, following the HRESULT convention.
            // Apply is then started straight from the engine's thread, with no owner window
            // handle.
            if (args.Status >= 0)
            {
                Runtime.State = (int)ActionState.Applying;
                BootstrapperApp.Engine.Apply(IntPtr.Zero);
            }
            else
            {
                // PlanComplete comes on the engine's thread, as ApplyComplete does
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() => OnPlanComplete(sender, args)));
                    return;
                }
                Runtime.State = (int)ActionState.InstallFail;
                GoFail();
            }
        }

        /// <summary>
        /// Always goes through Invoke, which blocks the calling engine thread until the bar is set.
        /// The value must lie within 0 to 100, the Minimum and Maximum set on load.
        /// </summary>
        private void UpdateProgressBar(int percent)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("UpdateProgressBar: percent={0}", percent));
                progressBar1.Refresh();
                progressBar1.Value = percent;
            }));
        }

        /// <summary>
        /// Weights cache as 20% and execute as 80%, using integer division on each part. For
        /// example, cache 50 and execute 25 gives 10 + 20 = 30, and both at 100 gives 100. The sum
        /// is capped at 100 to stay within the bar's Maximum.
        /// </summary>
        private int CalculateOverallPercentage(int cachePercent, int execPercent)
        {
            //20% cache, 80% execute in one MSI and multiple MSIs(Bundle) installation scenario
            int totalPercent = (cachePercent * 20 / 100) + (execPercent * 80 / 100);
            if (totalPercent > 100)
            {
                totalPercent = 100;
            }
            return totalPercent;
        }

        private void PassVariablesToBootstrapperEngine(AppRuntime currentRuntime)
        {
            BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("UIShell.PassVariablesToBootstrapperEngine() >>>"));

            // Defaults come from BootstrapperCore.config in the application's base directory. The
            // filled result is written to InstallConfig.json in that same directory.
            var defaultConfig = new InstallConfig(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BootstrapperCore.config"));
            string installConfigPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallConfig.json");

            // BA Variables
            defaultConfig.Languages = currentRuntime.Session[AppConfig.Bootstrapper.Languages];
            defaultConfig.Build_Number = currentRuntime.Session[AppConfig.Bootstrapper.Build_Number];
            defaultConfig.Version = currentRuntime.Session[AppConfig.Bootstrapper.Version];
            defaultConfig.Menu_Ver = currentRuntime.Session[AppConfig.Bootstrapper.Menu_Ver];
            defaultConfig.DisplayVersion = currentRuntime.Session[AppConfig.Bootstrapper.DisplayVersion];
            defaultConfig.ServicePackVersion = currentRuntime.Session[AppConfig.Bootstrapper.ServicePackVersion];
            defaultConfig.PatchVersion = currentRuntime.Session[AppConfig.Bootstrapper.PatchVersion];
            defaultConfig.RepackVersion = currentRuntime.Session[AppConfig.Bootstrapper.RepackVersion];
            defaultConfig.SCMUpdateVersion = currentRuntime.Session[AppConfig.Bootstrapper.Build_Number];
            defaultConfig.DestFilePath = currentRuntime.Session[AppConfig.CustomDialog.txtInstallPath];
            // A few values are also set directly as Burn variables, besides going into the JSON
            // file: the install path, the path under it, the SQL Express flag and the password.
            SetBurnVariable(AppConfig.Bootstrapper.DestFilePath, currentRuntime.Session[AppConfig.CustomDialog.txtInstallPath]);

            SetBurnVariable(AppConfig.Bootstrapper.BRAVIBEXDestFilePath, System.IO.Path.Combine(currentRuntime.Session[AppConfig.CustomDialog.txtInstallPath], AppConfig.InstallDef.BRAVIBEX_SETUP_PATH));

            defaultConfig.KeyBackupPath = currentRuntime.Session[AppConfig.CustomDialog.txtCmKey];

            defaultConfig.IsKeyReuse = currentRuntime.Session[AppConfig.CustomDialog.IsCmKeyReuse];

            defaultConfig.ActivationKey = currentRuntime.Session[AppConfig.CustomDialog.txtActivationKey];

            defaultConfig.WebSecurityLevel = currentRuntime.Session[AppConfig.CustomDialog.cboAccessLevel];
            defaultConfig.WebSite = currentRuntime.Session[AppConfig.CustomDialog.cboWebSite];
            defaultConfig.WebAddress = currentRuntime.Session[AppConfig.CustomDialog.cboIpAddress];
            defaultConfig.WebSiteSSL = currentRuntime.Session[AppConfig.CustomDialog.txtSSLPort];
            defaultConfig.WebSiteTCP = currentRuntime.Session[AppConfig.CustomDialog.txtTcpPort];

            // Any selection other than "radSqlExpress" counts as not installing SQL Express.
            // Likewise, below, anything other than "radSqlAccount" selects Windows authentication.
            if (currentRuntime.Session[AppConfig.CustomDialog.pnlSqlServer] == "radSqlExpress")
            {
                defaultConfig.InstallSQLExpress = "1";
                SetBurnVariable(AppConfig.Bootstrapper.InstallSQLExpress, "1");
            }
            else
            {
                defaultConfig.InstallSQLExpress = "0";
                SetBurnVariable(AppConfig.Bootstrapper.InstallSQLExpress, "0");
            }

            if (currentRuntime.Session[AppConfig.CustomDialog.gpSqlAutheniation] == "radSqlAccount")
            {
                defaultConfig.DbMode = "Sql";
            }
            else
            {
                defaultConfig.DbMode = "Windows";
            }

            // An empty server name falls back to the local SQLEXPRESS instance.
            defaultConfig.DbServer = string.IsNullOrEmpty(currentRuntime.Session[AppConfig.CustomDialog.txrSqlServer]) ? "(local)\\SQLEXPRESS" : currentRuntime.Session[AppConfig.CustomDialog.txrSqlServer];
            defaultConfig.DbAccount = currentRuntime.Session[AppConfig.CustomDialog.txtSqlName];
            defaultConfig.DbPassword = currentRuntime.Session[AppConfig.CustomDialog.txtSqlPassword];

            var execCommand = new ExecCommandRepository(((logLevel, msg) => { BootstrapperApp.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Debug, msg); }));
            SetBurnVariable(AppConfig.Bootstrapper.DbPassword, execCommand.EncodeArgText(currentRuntime.Session[AppConfig.CustomDialog.txtSqlPassword], ExecCommandRepository.EncodeArgType.NotNeedEncode));
            defaultConfig.DbDatabase = currentRuntime.Session[AppConfig.CustomDialog.txtDbName];
            defaultConfig.SuperUserId = currentRuntime.Session[AppConfig.CustomDialog.txtUserID];

            defaultConfig.SuperUserFullName = currentRuntime.Session[AppConfig.CustomDialog.txtFullName];

            defaultConfig.SuperUserPwd = currentRuntime.Session[AppConfig.CustomDialog.txtPassword];


            defaultConfig.SuperUserMail = currentRuntime.Session[AppConfig.CustomDialog.txtEmailAddress];
            defaultConfig.CommandAction = currentRuntime.Action.ToString();

            defaultConfig.IsDropDb = currentRuntime.Session[AppConfig.Bootstrapper.IsDropDb];

            defaultConfig.WixBundleProviderKey = GetBurnVariable("WixBundleProviderKey");


            // File.WriteAllText with Encoding.UTF8 writes a byte order mark before the JSON.
            System.IO.File.WriteAllText(installConfigPath, defaultConfig.JsonConvertTo<InstallConfig>(), Encoding.UTF8);

            // Burn receives only the file's path. The settings themselves are read from the file.
            SetBurnVariable(AppConfig.Bootstrapper.InstallConfig, installConfigPath);

            BootstrapperApp.Engine.Log(LogLevel.Standard, string.Format("UIShell.PassVariablesToBootstrapperEngine() <<<"));
        }

        /// <summary>
        /// Every close request is cancelled unless skipConfrim is true. Together with the hidden
        /// control box, this keeps the dialog open while the engine runs.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (this.skipConfrim)
            {
                base.OnFormClosing(e);
                return;
            }
            e.Cancel = true;
        }
    }
}
