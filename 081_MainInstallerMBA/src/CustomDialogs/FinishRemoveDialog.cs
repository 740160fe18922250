using System;
using System.Windows.Forms;

namespace MainInstallerMBA.CustomDialogs
{
    public partial class FinishRemoveDialog : BaseDialog
    {
        /// <summary>
        /// Without a full UI (passive or silent) the dialog exits at once and returns before the Finish button or the
        /// strings are wired, so unattended removal never waits on this screen.
        /// </summary>
        public FinishRemoveDialog(AppRuntime mRuntime, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication mBootstrap, UIShell mShell) : base(mRuntime, mBootstrap, mShell)
        {
            if (BootstrapperApp.Command.Display != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full)
            {
                Exit();
                return;//passive 不應該執行finishRemove了
            }

            // Finish only exits, because nothing remains to run after removal.
            this.btnFinish.Click += BtnFinish_Click;
            this.SetLocalizedStrings();
        }

        private void BtnFinish_Click(object sender, EventArgs e)
        {
            Exit();
        }

        private void SetLocalizedStrings()
        {
            this.Text = Resources.GetString("FinishRemoveDialog");

            this.lblFinishRemoveTitle.Text = Resources.GetString("lblFinishRemoveTitle");
            this.lblFinishRemoveDescription.Text = Resources.GetString("lblFinishRemoveDescription");

            this.btnFinish.Text = Resources.GetString("btnFinish");
        }
    }
}
