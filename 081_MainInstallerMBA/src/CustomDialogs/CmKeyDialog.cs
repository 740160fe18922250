/*
 * Implements one page of a WiX Burn bootstrapper wizard where the user picks a folder for key
 * backup files, and keeps that choice in the shared Runtime.Session dictionary. In silent runs
 * (Display.None) the constructor moves straight to the next page. Otherwise Load restores the
 * earlier path from the session. Browse opens a folder picker and passes the result to CheckPath,
 * and Next runs CheckPath on the text box again and applies a length limit before advancing.
 * CheckPath asks whether to reuse existing keys when a backup INI and the three files it names are
 * present, then writes the path to both the text box and the session.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.IO;
using IniParser;
using IniParser.Model;
using RenmeNo.Configs;

namespace MainInstallerMBA.CustomDialogs
{
    public class CmKeyDialog : BaseDialog
    {
        /// <summary>
        /// Upper bound checked in BtnNext_Click: a 47-character folder path is accepted, while a
        /// 48-character one shows the invalid-path error.
        /// </summary>
        private int MAX_PATH_LENGTH { get; } = 47;

        public CmKeyDialog(AppRuntime mRuntime, BootstrapperApplication mBootstrap, UIShell mShell)
            : base(mRuntime, mBootstrap, mShell)
        {
            // Silent runs advance and return before any handler is attached or strings are
            // localized, so this page never calls CheckPath and leaves the session keys as they
            // were.
            if (BootstrapperApp.Command.Display == Display.None)
            {
                GoNext();
                return;
            }

            Load += CmKeyDialog_Load;
            btnCmKeyBrowse.Click += BtnCmKeyBrowse_Click;
            btnBack.Click += BtnBack_Click;
            btnNext.Click += BtnNext_Click;
            btnCancel.Click += BtnCancel_Click;
            // Resource strings replace the placeholder texts that InitializeComponent assigned.
            SetLocalizedStrings();
        }

        private void SetLocalizedStrings()
        {
            Text = Resources.GetString("SetupHeader");
            btnNext.Text = Resources.GetString("btnNext");
            btnBack.Text = Resources.GetString("btnBack");
            btnCancel.Text = Resources.GetString("btnCancel");
            lblCmKeyDescription.Text = Resources.GetString("lblCmKeyDescription");
            lblCmKeyTitle.Text = Resources.GetString("lblCmKeyTitle");
            btnCmKeyBrowse.Text = Resources.GetString("btnFolderBrowse");
        }

        /// <summary>
        /// Validates the specified path for can reuse key or not.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="type">The type.</param>
        private bool CheckPath(string path, String type)
        {
            // The flag is reset to "0" on every call, so it becomes "1" only after a Yes in this
            // call; a later call on a folder without keys clears an earlier Yes.
            Runtime.Session[AppConfig.CustomDialog.IsCmKeyReuse] = "0";
            if (Directory.Exists(path))
            {
                // Check CmKey exists
                if (File.Exists(Path.Combine(path, AppConfig.InstallDef.TVCS_KEY_BACKUP_INI)))
                {
                    string iniFileContent = File.ReadAllText(Path.Combine(path, AppConfig.InstallDef.TVCS_KEY_BACKUP_INI));
                    var parserIni = new IniParser.Parser.IniDataParser();
                    IniData parsedData = parserIni.Parse(iniFileContent);
                    // Each value read from the INI is a file name that is resolved relative to the
                    // chosen folder, not an absolute path.
                    string pubKeyName = parsedData.Sections[AppConfig.InstallDef.TVCS_KEY_BACKUP_SECTION][AppConfig.InstallDef.TVCS_KEY_BACKUP_PUB_FILE];
                    string priKeyName = parsedData.Sections[AppConfig.InstallDef.TVCS_KEY_BACKUP_SECTION][AppConfig.InstallDef.TVCS_KEY_BACKUP_PRI_FILE];
                    string certFileName = parsedData.Sections[AppConfig.InstallDef.TVCS_KEY_BACKUP_SECTION][AppConfig.InstallDef.TVCS_KEY_BACKUP_CERT_FILE];
                    // All three names must be non-empty and all three files must exist in the
                    // folder; if any check fails, no question is shown and the flag stays "0".
                    if (!string.IsNullOrEmpty(pubKeyName) && !string.IsNullOrEmpty(priKeyName) && !string.IsNullOrEmpty(certFileName) &&
                        File.Exists(Path.Combine(path, pubKeyName)) && File.Exists(Path.Combine(path, priKeyName)) && File.Exists(Path.Combine(path, certFileName)))
                    {
                        if (MessageBox.Show(Resources.GetString("QuestionMsg_CmKeyReuse_Text"), Resources.GetString("SetupHeader"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            Runtime.Session[AppConfig.CustomDialog.IsCmKeyReuse] = "1";
                        }
                    }
                }
            }
            // These steps run whether or not the folder exists. The text box and the session key
            // are updated together, so Load can restore the same value later.
            Runtime.Session[AppConfig.CustomDialog.isTxtCmKeyInit] = "0";
            txtCmKey.Text = path;
            Runtime.Session[AppConfig.CustomDialog.txtCmKey] = txtCmKey.Text;
            return true;
        }

        #region Event Handlers

        /// <summary>
        /// Handles the Load event of the CmKeyDialog control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CmKeyDialog_Load(object sender, EventArgs e)
        {
            // When the user navigates back to this page, the text box shows the path that
            // CheckPath last stored in the session.
            txtCmKey.Text = Runtime.Session[AppConfig.CustomDialog.txtCmKey];
        }

        /// <summary>
        /// Handles the Click event of the BtnCmKeyBrowse control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void BtnCmKeyBrowse_Click(object sender, EventArgs e)
        {
            // The text box is read-only, so this folder picker, opened at the current text, is the
            // only way the user can change the path here.
            var dialog = new CommonOpenFileDialog
            {
                EnsurePathExists = true,
                EnsureFileExists = false,
                AllowNonFileSystemItems = false,
                IsFolderPicker = true,
                InitialDirectory = txtCmKey.Text
            };
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // A cancelled picker changes nothing; a chosen folder may trigger the reuse
                // question and then replaces the stored path.
                CheckPath(dialog.FileName, "Browse");
            }
        }

        /// <summary>
        /// Handles the Click event of the BtnBack control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void BtnBack_Click(object sender, EventArgs e)
        {
            GoPrev();
        }

        /// <summary>
        /// Handles the Click event of the BtnNext control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            // CheckPath runs first and always returns true, so only the length decides the result.
            // An overlong path is still stored and may trigger the reuse question before the error
            // message appears.
            if (CheckPath(txtCmKey.Text, "Next") == true && txtCmKey.Text.Length <= MAX_PATH_LENGTH)
            {
                GoNext();
            }
            else
            {
                // The page stays open so the user can browse to a shorter folder; the session
                // already holds the rejected path.
                MessageBox.Show(Resources.GetString("ErrMsg_CmKeyBackup_InvalidPath_Text"), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handles the Click event of the BtnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }
        #endregion

        #region Ignore

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is only non-null if designer-added components were created; the base
            // class then disposes the controls.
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
            this.pnlTitle = new System.Windows.Forms.Panel();
            this.lblCmKeyTitle = new System.Windows.Forms.Label();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.pnlLine = new System.Windows.Forms.Panel();
            this.lblCmKeyDescription = new System.Windows.Forms.Label();
            this.txtCmKey = new System.Windows.Forms.TextBox();
            this.btnCmKeyBrowse = new System.Windows.Forms.Button();
            this.pnlTitle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.SystemColors.Window;
            this.pnlTitle.Controls.Add(this.lblCmKeyTitle);
            this.pnlTitle.Controls.Add(this.picLogo);
            this.pnlTitle.Location = new System.Drawing.Point(-2, 0);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new System.Drawing.Size(503, 50);
            this.pnlTitle.TabIndex = 2;
            // 
            // lblCmKeyTitle
            // 
            this.lblCmKeyTitle.AutoEllipsis = true;
            this.lblCmKeyTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.lblCmKeyTitle.Location = new System.Drawing.Point(14, 14);
            this.lblCmKeyTitle.Name = "lblCmKeyTitle";
            this.lblCmKeyTitle.Size = new System.Drawing.Size(388, 36);
            this.lblCmKeyTitle.TabIndex = 3;
            this.lblCmKeyTitle.Text = "Choose Destination Location";
            this.lblCmKeyTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // picLogo
            // 
            this.picLogo.Image = global::MainInstallerMBA.Properties.Resources.trend_ball20190117;
            this.picLogo.Location = new System.Drawing.Point(2, 14);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(500, 36);
            this.picLogo.TabIndex = 2;
            this.picLogo.TabStop = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(388, 298);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(307, 298);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 11;
            this.btnNext.Text = "Next >";
            this.btnNext.UseVisualStyleBackColor = true;
            // 
            // btnBack
            // 
            this.btnBack.Location = new System.Drawing.Point(226, 298);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 10;
            this.btnBack.Text = "< Back";
            this.btnBack.UseVisualStyleBackColor = true;
            // 
            // pnlLine
            // 
            this.pnlLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Location = new System.Drawing.Point(0, 277);
            this.pnlLine.Name = "pnlLine";
            this.pnlLine.Size = new System.Drawing.Size(499, 1);
            this.pnlLine.TabIndex = 13;
            this.pnlLine.TabStop = true;
            // 
            // lblCmKeyDescription
            // 
            this.lblCmKeyDescription.Location = new System.Drawing.Point(27, 67);
            this.lblCmKeyDescription.Name = "lblCmKeyDescription";
            this.lblCmKeyDescription.Size = new System.Drawing.Size(436, 55);
            this.lblCmKeyDescription.TabIndex = 14;
            this.lblCmKeyDescription.Text = "Specify the location for Apex Central backup and authenication files.Re-use the k" +
    "ey , and keep it in the orignal location , to retain control of the existing";
            // 
            // txtCmKey
            // 
            this.txtCmKey.Location = new System.Drawing.Point(30, 145);
            this.txtCmKey.Name = "txtCmKey";
            this.txtCmKey.ReadOnly = true;
            this.txtCmKey.Size = new System.Drawing.Size(352, 20);
            this.txtCmKey.TabIndex = 15;
            // 
            // btnCmKeyBrowse
            // 
            this.btnCmKeyBrowse.Location = new System.Drawing.Point(388, 144);
            this.btnCmKeyBrowse.Name = "btnCmKeyBrowse";
            this.btnCmKeyBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnCmKeyBrowse.TabIndex = 16;
            this.btnCmKeyBrowse.Text = "Browse...";
            this.btnCmKeyBrowse.UseVisualStyleBackColor = true;
            // 
            // CmKeyDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(498, 341);
            this.Controls.Add(this.btnCmKeyBrowse);
            this.Controls.Add(this.txtCmKey);
            this.Controls.Add(this.lblCmKeyDescription);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.pnlTitle);
            this.Controls.Add(this.btnBack);
            this.Name = "CmKeyDialog";
            this.Text = "Fabrikam Apex Central 2019 Setup";
            this.pnlTitle.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion

        #region InitialialComponent
        /// <summary>
        /// Stays null unless the designer adds non-visual components, which is why Dispose checks
        /// it for null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlTitle;
        private System.Windows.Forms.Label lblCmKeyTitle;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Panel pnlLine;
        private System.Windows.Forms.Label lblCmKeyDescription;
        private System.Windows.Forms.TextBox txtCmKey;
        private System.Windows.Forms.Button btnCmKeyBrowse;
        #endregion

    }
}
