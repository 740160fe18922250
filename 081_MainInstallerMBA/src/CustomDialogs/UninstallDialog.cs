// The first page of removal (missing from the part), written like its siblings: the removal title and
// text and a box to drop the database too (session IsDropDb). Without a full UI it goes straight on.
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using RenmeNo.Configs;

namespace MainInstallerMBA.CustomDialogs
{
    public class UninstallDialog : WelcomeDialog
    {
        CheckBox chkRemoveDB;

        public UninstallDialog(AppRuntime mRuntime, BootstrapperApplication mBootstrap, UIShell mShell) : base(mRuntime, mBootstrap, mShell)
        {
            if (BootstrapperApp.Command.Display != Display.Full)
                return;
            Text = Resources.GetString("UninstallHeader");
            lblTitle.Text = Resources.GetString("lblUninstallTitle");
            lblDescription.Text = Resources.GetString("lblUninstallDescription");
            chkRemoveDB.Text = Resources.GetString("removeDB");
            chkRemoveDB.Checked = Runtime.Session.ContainsKey(AppConfig.Bootstrapper.IsDropDb) && Runtime.Session[AppConfig.Bootstrapper.IsDropDb] == "1";
            chkRemoveDB.CheckedChanged += (s, e) => Runtime.Session[AppConfig.Bootstrapper.IsDropDb] = chkRemoveDB.Checked ? "1" : "0";
        }

        protected override void InitializeComponent()
        {
            base.InitializeComponent();
            lblTitle.Parent.Controls.Add(chkRemoveDB = new CheckBox { Name = "chkRemoveDB", Location = new Point(180, 200), Size = new Size(290, 22) });
        }
    }
}
