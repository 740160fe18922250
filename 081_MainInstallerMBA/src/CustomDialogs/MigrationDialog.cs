// The first page of the upgrade wizard (missing from the part), written like its siblings: the
// upgrade text, Next and Cancel. Without a full UI it goes straight on.
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MainInstallerMBA.CustomDialogs
{
    public class MigrationDialog : WelcomeDialog
    {
        public MigrationDialog(AppRuntime mRuntime, BootstrapperApplication mBootstrap, UIShell mShell) : base(mRuntime, mBootstrap, mShell)
        {
            if (BootstrapperApp.Command.Display == Display.Full)
                lblDescription.Text = string.Format(Resources.GetString("MigrateDialogContent"), GetBurnVariable("TMCMVersion"));
        }
    }
}
