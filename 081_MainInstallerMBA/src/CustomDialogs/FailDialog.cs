/*
 * Shows the installer's failure page, or ends the run at once when the bootstrapper runs with no
 * UI. The title names the failed action, taken from Runtime.Action. At load, the body text is
 * replaced by a message that earlier steps may have stored in Runtime.Session under the
 * condition-check key. Its one button, though named Cancel, is labeled with the finish text and
 * ends the run through Exit.
 */
namespace MainInstallerMBA.CustomDialogs
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using MainInstallerMBA.Common;
    using RenmeNo.Configs;

    public class FailDialog : BaseDialog
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Panel pnlBackground;
        private System.Windows.Forms.Panel pnlLine;
        private System.Windows.Forms.Label lblWelcomTitle;
        private System.Windows.Forms.Label lblWelcomDescription;
        private System.Windows.Forms.Button btnCancel;

        public FailDialog(AppRuntime mRuntime, BootstrapperApplication mBootstrap, UIShell mShell)
            : base(mRuntime, mBootstrap, mShell)
        {
            // With Display.None the dialog calls Exit straight away, with no event wiring and no
            // localization.
            if (BootstrapperApp.Command.Display == Display.None)
            {
                Exit();
            }
            else
            {
                Load += new EventHandler(FailDialog_Load);
                this.SetLocalizedStrings();
            }
        }

        /// <summary>
        /// Parameterless constructor: it wires Load but sets no localized strings.
        /// </summary>
        public FailDialog() : base()
        {
            Load += new EventHandler(FailDialog_Load);
        }

        private void FailDialog_Load(object sender, EventArgs e)
        {
            string strMessage = string.Empty;
            // TryGetValue leaves the designer's default content in place when the session holds no
            // message.
            if (Runtime.Session.TryGetValue(AppConfig.CustomDialog.conditionCheck, out strMessage))
            {
                this.lblWelcomDescription.Text = strMessage;
            }
            // The button's click handler is attached when the form loads, not in the constructor.
            btnCancel.Click += new EventHandler(BtnCancel_Click);
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            GoNext();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Exit();
        }

        private void SetLocalizedStrings()
        {
            this.Text = Resources.GetString("SetupHeader");

            // The title resource is a format string whose placeholder gets the localized action
            // word: Uninstall for LaunchAction.Uninstall, Install for every other action.
            lblWelcomTitle.Text = string.Format(Resources.GetString("FailDialogTitle"),
                Runtime.Action == LaunchAction.Uninstall ? Resources.GetString("LaunchAction_Uninstall") : Resources.GetString("LaunchAction_Install"));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.pnlBackground = new System.Windows.Forms.Panel();
            this.lblWelcomDescription = new System.Windows.Forms.Label();
            this.lblWelcomTitle = new System.Windows.Forms.Label();
            this.pnlLine = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.pnlBackground.SuspendLayout();
            this.SuspendLayout();
            // 
            // picLogo
            // 
            this.picLogo.Image = global::MainInstallerMBA.Properties.Resources.BrandImage20190117_1;
            this.picLogo.Location = new System.Drawing.Point(0, 0);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(165, 301);
            this.picLogo.TabIndex = 1;
            this.picLogo.TabStop = false;
            // 
            // pnlBackground
            // 
            this.pnlBackground.BackColor = System.Drawing.SystemColors.Window;
            this.pnlBackground.Controls.Add(this.lblWelcomDescription);
            this.pnlBackground.Controls.Add(this.lblWelcomTitle);
            this.pnlBackground.Location = new System.Drawing.Point(0, 0);
            this.pnlBackground.Name = "pnlBackground";
            this.pnlBackground.Size = new System.Drawing.Size(487, 302);
            this.pnlBackground.TabIndex = 2;
            // 
            // lblWelcomDescription
            // 
            this.lblWelcomDescription.Location = new System.Drawing.Point(173, 85);
            this.lblWelcomDescription.Name = "lblWelcomDescription";
            this.lblWelcomDescription.Size = new System.Drawing.Size(301, 214);
            this.lblWelcomDescription.TabIndex = 1;
            this.lblWelcomDescription.Text = Resources.GetString("FailDialogContent");
            // 
            // lblWelcomTitle
            // 
            this.lblWelcomTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.lblWelcomTitle.Location = new System.Drawing.Point(173, 21);
            this.lblWelcomTitle.Name = "lblWelcomTitle";
            this.lblWelcomTitle.Size = new System.Drawing.Size(301, 52);
            this.lblWelcomTitle.TabIndex = 0;
            this.lblWelcomTitle.Text = Resources.GetString("FailDialogTitle");
            // 
            // pnlLine
            // 
            this.pnlLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Location = new System.Drawing.Point(0, 301);
            this.pnlLine.Name = "pnlLine";
            this.pnlLine.Size = new System.Drawing.Size(486, 1);
            this.pnlLine.TabIndex = 0;
            this.pnlLine.TabStop = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(397, 309);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = Resources.GetString("btnFinish");
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FailDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(484, 341);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.pnlBackground);
            this.Name = "FailDialog";
            this.Text = Resources.GetString("SetupHeader");
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.pnlBackground.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
