// The wizard's first page (missing from the part), written like its siblings: the brand picture, the
// welcome title and text, Next and Cancel. Without a full UI it goes straight on.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MainInstallerMBA.CustomDialogs
{
    public class WelcomeDialog : BaseDialog
    {
        protected Label lblTitle, lblDescription;
        protected Button btnBack, btnNext, btnCancel;

        public WelcomeDialog(AppRuntime mRuntime, BootstrapperApplication mBootstrap, UIShell mShell) : base(mRuntime, mBootstrap, mShell)
        {
            if (BootstrapperApp.Command.Display != Display.Full)
            {
                GoNext();
                return;
            }
            Text = Resources.GetString("SetupHeader");
            lblTitle.Text = Resources.GetString("WelcomeDialogTitle");
            lblDescription.Text = Resources.GetString("WelcomeDialogContent");
            btnBack.Text = Resources.GetString("btnBack");
            btnNext.Text = Resources.GetString("btnNext");
            btnCancel.Text = Resources.GetString("btnCancel");
            btnBack.Enabled = false;
            btnBack.Click += (s, e) => GoPrev();
            btnNext.Click += (s, e) => OnNext();
            btnCancel.Click += (s, e) => Cancel();
        }

        protected virtual void OnNext() { GoNext(); }

        /// <summary>The page layout the siblings share: picture on the left, text on the right, buttons below a line.</summary>
        protected override void InitializeComponent()
        {
            ClientSize = new Size(484, 341);
            var background = new Panel { BackColor = SystemColors.Window, Location = new Point(0, 0), Size = new Size(487, 302) };
            background.Controls.Add(new PictureBox { Image = Properties.Resources.BrandImage20190117, Location = new Point(0, 0), Size = new Size(165, 303) });
            background.Controls.Add(lblTitle = new Label { Name = "lblTitle", Font = new Font(Font, FontStyle.Bold), Location = new Point(180, 21), Size = new Size(290, 30) });
            background.Controls.Add(lblDescription = new Label { Name = "lblDescription", Location = new Point(180, 62), Size = new Size(290, 120) });
            Controls.Add(new Panel { BorderStyle = BorderStyle.FixedSingle, Location = new Point(0, 301), Size = new Size(486, 1) });
            Controls.Add(btnBack = new Button { Name = "btnBack", Text = "< Back", Location = new Point(235, 309), Size = new Size(75, 23) });
            Controls.Add(btnNext = new Button { Name = "btnNext", Text = "Next >", Location = new Point(316, 309), Size = new Size(75, 23) });
            Controls.Add(btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(397, 309), Size = new Size(75, 23) });
            Controls.Add(background);
            Name = GetType().Name;
        }
    }
}
