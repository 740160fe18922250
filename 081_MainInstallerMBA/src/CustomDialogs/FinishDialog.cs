// The last page of install and upgrade (missing from the part), written like FinishRemoveDialog: the
// finish title and text and a Finish button that ends the wizard.
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MainInstallerMBA.CustomDialogs
{
    public class FinishDialog : WelcomeDialog
    {
        public FinishDialog(AppRuntime mRuntime, BootstrapperApplication mBootstrap, UIShell mShell) : base(mRuntime, mBootstrap, mShell)
        {
            if (BootstrapperApp.Command.Display != Display.Full)
                return;
            lblTitle.Text = Resources.GetString("lblFinishTitle");
            lblDescription.Text = Resources.GetString("lblFinishDescription");
            btnNext.Text = Resources.GetString("btnFinish");
            btnCancel.Visible = false;
            ControlBox = false;
        }

        /// <summary>Next past the last page: the wizard ends (Exit), and with no full UI it ends at once.</summary>
        protected override void OnNext() { Exit(); }
    }
}
