/*
 * Lets the user choose and check the install folder, keeping the accepted path in the shared
 * Runtime.Session. ChangeInstallDir is the single check: it trims extra separators from the path,
 * then tests the drive type, path length, path format and free space, and only on success writes
 * the session keys and enables Next or moves on. With a full UI, the constructor wires Load and
 * the buttons; Load fills in a default path and checks it, and Browse sends a picked folder
 * through the same check. Without a full UI, the session path is checked in the constructor, and a
 * failure is logged, recorded in Runtime.State and ends the dialog instead of showing a message.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace MainInstallerMBA.CustomDialogs
{
    public partial class InstallFolderDialog : BaseDialog
    {
        #region initial ChangeInstallDir function
        /// <summary>
        /// The two sizes are always used as a sum, 8192 + 2048 = 10240 MB, both for the free-space
        /// test and for the figure shown in txtRequired.
        /// </summary>
        private const int APEX_CENTRAL_REQUIRE_SPACE_IN_MB = 8192;
        private const int SQL_EXPRESS_REQUIRE_SPACE_IN_MB = 2048;
        /// <summary>
        /// Counts characters of the trimmed path; for example "C:\Program Files\AlmeZo" has 23 and
        /// passes, while any path of 36 or more is rejected.
        /// </summary>
        private const int APEX_CENTRAL_INSTALL_PATH_MAX_LENGTH = 35;

        /// <summary>
        /// The tests run in a fixed order and only the first failing one reports. Free space is
        /// read from the path as passed in, before any trimming.
        /// </summary>
        private void ChangeInstallDir(string selectedPath)
        {
            // Each full-UI failure branch clears this flag, so the session is left unchanged and
            // Next is not enabled.
            bool isAvailableDrive = true;
            // The result is in megabytes and is compared below with the 10240 MB total.
            int availableDiskSpace = MainInstallerMBA.Common.Utility.GetDiskToMegabytes(selectedPath);

            // 不是只有個磁碟代號時，移除前後的 "\"，才可以當作Directory名稱
            string dirRoot = Path.GetPathRoot(selectedPath);
            if (dirRoot != selectedPath)
            {
                // For example, "C:\Apps\\Data\" becomes "C:\Apps\Data". A bare root such as "C:\"
                // is kept whole, because stripping its separator would leave "C:", which is not
                // rooted.
                // The root is kept as it is, so a path from "/" stays rooted where that is the root.
                selectedPath = dirRoot + string.Join(Path.DirectorySeparatorChar.ToString(), selectedPath.Substring(dirRoot.Length).Split(Path.DirectorySeparatorChar).Where(i => !String.IsNullOrEmpty(i)));
            }

            // DriveInfo names carry the trailing separator, as dirRoot does, so they compare
            // ignoring case. A missing drive or any non-fixed type, such as removable or network, is
            // rejected.
            var drive = DriveInfo.GetDrives().FirstOrDefault(i => string.Equals(i.Name, dirRoot, StringComparison.OrdinalIgnoreCase));
            // Covers a root that matches no drive, for example a path on a drive letter that is
            // not present.
            if (drive == null || (drive != null && drive.DriveType != DriveType.Fixed))
            {
                isAvailableDrive = false;
                // The message text takes the trimmed path as its argument, and any "<br />" in the
                // resource string becomes a line break.
                MessageBox.Show(string.Format(Resources.GetString("DiskCapacityRegexVaild"), selectedPath).Replace("<br />", Environment.NewLine), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (selectedPath.Length > APEX_CENTRAL_INSTALL_PATH_MAX_LENGTH)
            {
                // Without a full UI no one can answer a message box, so the error is written to
                // the engine log and the dialog exits.
                if (BootstrapperApp.Command.Display != Display.Full)
                {
                    BootstrapperApp.Engine.Log(LogLevel.Error, string.Format(Resources.GetString("ErrMsg_InstallPath_Length_Text")));
                    // Runtime.State holds the reason for the stop, in place of the message shown
                    // in full UI.
                    Runtime.State = (int)ActionState.InstallPathInvliad;
                    this.Exit();
                }
                else
                {
                    isAvailableDrive = false;
                    MessageBox.Show(string.Format(Resources.GetString("ErrMsg_InstallPath_Length_Text"), APEX_CENTRAL_INSTALL_PATH_MAX_LENGTH), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if (!MainInstallerMBA.Common.Utility.ValidateFolderPath(selectedPath) || !Path.IsPathRooted(selectedPath))
            {
                // Reached when the path is short enough but Utility.ValidateFolderPath rejects it
                // or it is not rooted.
                if (BootstrapperApp.Command.Display != Display.Full)
                {
                    BootstrapperApp.Engine.Log(LogLevel.Error, string.Format(Resources.GetString("ErrMsg_InstallPath_Invalid_Text")));
                    Runtime.State = (int)ActionState.InstallPathInvliad;
                    this.Exit();
                }
                else
                {
                    isAvailableDrive = false;
                    MessageBox.Show(Resources.GetString("ErrMsg_InstallPath_Invalid_Text"), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if (availableDiskSpace < APEX_CENTRAL_REQUIRE_SPACE_IN_MB + SQL_EXPRESS_REQUIRE_SPACE_IN_MB)
            {
                // For example, 9000 MB free is below 10240 MB and fails, while 10240 MB free
                // passes.
                if (BootstrapperApp.Command.Display != Display.Full)
                {
                    BootstrapperApp.Engine.Log(LogLevel.Error, string.Format(Resources.GetString("ErrMsg_NotEnough_DiskSpace_Text")));
                    Runtime.State = (int)ActionState.DiskSpaceNotEnough;
                    this.Exit();
                }
                else
                {
                    isAvailableDrive = false;
                    // The arguments are the drive root, the 10240 MB total and then its two parts,
                    // 8192 and 2048.
                    MessageBox.Show(string.Format(Resources.GetString("ErrMsg_NotEnough_DiskSpace_Text"), Path.GetPathRoot(selectedPath), APEX_CENTRAL_REQUIRE_SPACE_IN_MB + SQL_EXPRESS_REQUIRE_SPACE_IN_MB, APEX_CENTRAL_REQUIRE_SPACE_IN_MB, SQL_EXPRESS_REQUIRE_SPACE_IN_MB), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Reached only after every test has passed, or in non-full mode.
            if (isAvailableDrive)
            {
                // The chained assignment writes the same trimmed path to the text box and to the
                // session, so the two stay equal.
                Runtime.Session[RenmeNo.Configs.AppConfig.CustomDialog.txtInstallPath] = this.txtInstallPath.Text = selectedPath;
                //設定cmkeybackup路徑
                Runtime.Session[RenmeNo.Configs.AppConfig.CustomDialog.txtCmKey] = Path.Combine(Runtime.Session[RenmeNo.Configs.AppConfig.CustomDialog.txtInstallPath], "CmKeyBackup");
                // The backup path is derived from the install path, so "C:\Apps\Data" gives
                // "C:\Apps\Data\CmKeyBackup". The "1" flag is set together with it.
                Runtime.Session[RenmeNo.Configs.AppConfig.CustomDialog.isTxtCmKeyInit] = "1";
                this.txtAvailable.Text = string.Format(Resources.GetString("DiskSpace_Template"), availableDiskSpace);
                // An unattended run moves forward at once, while the full UI waits for the user to
                // click Next.
                if (BootstrapperApp.Command.Display != Display.Full)
                {
                    this.GoNext();
                }
                else
                {
                    this.btnNext.Enabled = true;
                }
            }
        }
        #endregion

        #region initial dialog event

        public InstallFolderDialog(AppRuntime mRuntime, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication mBootstrap, UIShell mShell) : base(mRuntime, mBootstrap, mShell)
        {
            // Without a full UI (passive or silent) the path already in the session is validated and the constructor
            // returns before any handler is wired, so Load and the buttons never run.
            if (BootstrapperApp.Command.Display != Display.Full)
            {
                // Unattended mode never runs Load, so no default is filled in here and the session
                // value is checked as it stands.
                this.ChangeInstallDir(Runtime.Session[RenmeNo.Configs.AppConfig.CustomDialog.txtInstallPath]);
                return;
            }

            this.Load += new System.EventHandler(this.InstallFolderDialog_Load);
            this.btnInstallBrowse.Click += new System.EventHandler(this.BtnInstallBrowse_Click);
            this.btnBack.Click += new System.EventHandler(this.BtnBack_Click);
            this.btnNext.Click += new System.EventHandler(this.BtnNext_Click);
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            this.SetLocalizedStrings();
        }

        private void InstallFolderDialog_Load(object sender, EventArgs e)
        {
            // A path already in the session, such as one kept after going Back, is reused. Only an
            // empty value gets the Program Files folder combined with the resource string.
            if (String.IsNullOrEmpty(Runtime.Session[RenmeNo.Configs.AppConfig.CustomDialog.txtInstallPath]))
            {//初始值，預設安裝目錄
                Runtime.Session[RenmeNo.Configs.AppConfig.CustomDialog.txtInstallPath] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Resources.GetString("txtInstallPath"));
            }
            this.txtInstallPath.Text = Runtime.Session[RenmeNo.Configs.AppConfig.CustomDialog.txtInstallPath];
            // Free space is shown before the check runs, so the box is filled even when the path
            // is then rejected.
            this.txtAvailable.Text = string.Format(Resources.GetString("DiskSpace_Template"), MainInstallerMBA.Common.Utility.GetDiskToMegabytes(this.txtInstallPath.Text));
            this.btnNext.Enabled = false;//初始先不允許往下一步走，必須等ChangeInstallDir的運算結果
            this.ChangeInstallDir(this.txtInstallPath.Text);
        }

        /// <summary>
        /// 使用者介面上的所有文字設定
        /// </summary>
        private void SetLocalizedStrings()
        {
            this.Text = Resources.GetString("SetupHeader");
            this.btnBack.Text = Resources.GetString("btnBack");
            this.btnNext.Text = Resources.GetString("btnNext");
            this.btnCancel.Text = Resources.GetString("btnCancel");

            this.gpDestinationFolder.Text = Resources.GetString("gpDestinationFolder");

            this.lblAvailable.Text = Resources.GetString("lblAvailable");
            this.lblRequired.Text = Resources.GetString("lblRequired");
            this.lblInstallDescription.Text = Resources.GetString("lblInstallDescription");
            this.lblInstallMemo.Text = Resources.GetString("lblInstallMemo");
            this.btnInstallBrowse.Text = Resources.GetString("btnFolderBrowse");

            // The required figure is the combined total, and available shows 0 until Load replaces
            // it.
            this.txtRequired.Text = string.Format(Resources.GetString("DiskSpace_Template"), APEX_CENTRAL_REQUIRE_SPACE_IN_MB + SQL_EXPRESS_REQUIRE_SPACE_IN_MB);
            this.txtAvailable.Text = string.Format(Resources.GetString("DiskSpace_Template"), 0);
        }
        #endregion

        #region Event
        #region func:使用者會觸發的事件
        private void BtnInstallBrowse_Click(object sender, EventArgs e)
        {
            // Opens a folder picker at the current path. If the user cancels, nothing changes.
            var dialog = new CommonOpenFileDialog
            {
                EnsurePathExists = true,
                EnsureFileExists = false,
                AllowNonFileSystemItems = false,
                IsFolderPicker = true,
                InitialDirectory = this.txtInstallPath.Text
            };

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // The chosen folder goes through the same checks as the startup path.
                this.ChangeInstallDir(dialog.FileName);
            }
        }
        private void BtnBack_Click(object sender, EventArgs e)
        {
            // Navigation is handled by BaseDialog; going back leaves the session path as it was.
            this.GoPrev();
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            // In full UI this button is enabled only after ChangeInstallDir accepts a path.
            this.GoNext();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Cancelling is handed to BaseDialog and this dialog does nothing more.
            this.Cancel();
        }
        #endregion
        #endregion
    }
}
