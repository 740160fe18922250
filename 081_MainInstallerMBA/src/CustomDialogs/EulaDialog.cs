// The licence agreement page (missing from the part), written like its siblings: the licence text and
// an accept box that enables Next. Without a full UI it goes straight on.
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MainInstallerMBA.CustomDialogs
{
    public class EulaDialog : WelcomeDialog
    {
        TextBox txtLicense;
        CheckBox chkAccept;

        public EulaDialog(AppRuntime mRuntime, BootstrapperApplication mBootstrap, UIShell mShell) : base(mRuntime, mBootstrap, mShell)
        {
            if (BootstrapperApp.Command.Display != Display.Full)
                return;
            lblTitle.Text = Resources.GetString("lblLicenseDescription");
            lblDescription.Text = string.Empty;
            txtLicense.Text = Resources.GetString("lblLicenseUseDescription");
            chkAccept.Text = Resources.GetString("license");
            btnBack.Enabled = true;
            btnNext.Enabled = false;
            chkAccept.CheckedChanged += (s, e) => btnNext.Enabled = chkAccept.Checked;
        }

        protected override void InitializeComponent()
        {
            base.InitializeComponent();
            lblDescription.Size = new Size(290, 30);
            var background = lblTitle.Parent;
            background.Controls.Add(txtLicense = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Location = new Point(180, 95), Size = new Size(290, 170) });
            background.Controls.Add(chkAccept = new CheckBox { Name = "chkAccept", Location = new Point(180, 272), Size = new Size(290, 22) });
        }
    }
}
