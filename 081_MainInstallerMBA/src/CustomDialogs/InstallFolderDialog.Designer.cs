namespace MainInstallerMBA.CustomDialogs
{
    partial class InstallFolderDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        protected override void InitializeComponent()
        {
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblInstallDescription = new System.Windows.Forms.Label();
            this.lblInstallMemo = new System.Windows.Forms.Label();
            this.gpDestinationFolder = new System.Windows.Forms.GroupBox();
            this.btnInstallBrowse = new System.Windows.Forms.Button();
            this.txtInstallPath = new System.Windows.Forms.TextBox();
            this.lblRequired = new System.Windows.Forms.Label();
            this.txtRequired = new System.Windows.Forms.TextBox();
            this.txtAvailable = new System.Windows.Forms.TextBox();
            this.lblAvailable = new System.Windows.Forms.Label();
            this.pnlLine = new System.Windows.Forms.Panel();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.gpDestinationFolder.SuspendLayout();
            this.SuspendLayout();
            // 
            // picLogo
            // 
            this.picLogo.Image = global::MainInstallerMBA.Properties.Resources.BrandImage20190117;
            this.picLogo.Location = new System.Drawing.Point(0, 0);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(125, 277);
            this.picLogo.TabIndex = 0;
            this.picLogo.TabStop = false;
            // 
            // lblInstallDescription
            // 
            this.lblInstallDescription.Location = new System.Drawing.Point(148, 11);
            this.lblInstallDescription.Name = "lblInstallDescription";
            this.lblInstallDescription.Size = new System.Drawing.Size(324, 61);
            this.lblInstallDescription.TabIndex = 1;
            this.lblInstallDescription.Text = "Setup will install AlmeZo Apex Central in the following folder. To install under a different folder, click Browse and select another folder.";
            // 
            // lblInstallMemo
            // 
            this.lblInstallMemo.Location = new System.Drawing.Point(148, 73);
            this.lblInstallMemo.Name = "lblInstallMemo";
            this.lblInstallMemo.Size = new System.Drawing.Size(324, 33);
            this.lblInstallMemo.TabIndex = 2;
            this.lblInstallMemo.Text = "Click Cancel to abort this operation, Next to continue.";
            // 
            // gpDestinationFolder
            // 
            this.gpDestinationFolder.Controls.Add(this.btnInstallBrowse);
            this.gpDestinationFolder.Controls.Add(this.txtInstallPath);
            this.gpDestinationFolder.Location = new System.Drawing.Point(151, 113);
            this.gpDestinationFolder.Name = "gpDestinationFolder";
            this.gpDestinationFolder.Size = new System.Drawing.Size(321, 76);
            this.gpDestinationFolder.TabIndex = 3;
            this.gpDestinationFolder.TabStop = false;
            this.gpDestinationFolder.Text = "Destination Folder";
            // 
            // btnInstallBrowse
            // 
            this.btnInstallBrowse.Location = new System.Drawing.Point(231, 34);
            this.btnInstallBrowse.Name = "btnInstallBrowse";
            this.btnInstallBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnInstallBrowse.TabIndex = 1;
            this.btnInstallBrowse.Text = "B&rowse...";
            this.btnInstallBrowse.UseVisualStyleBackColor = true;
            // 
            // txtInstallPath
            // 
            this.txtInstallPath.Location = new System.Drawing.Point(7, 34);
            this.txtInstallPath.Name = "txtInstallPath";
            this.txtInstallPath.ReadOnly = true;
            this.txtInstallPath.Size = new System.Drawing.Size(218, 20);
            this.txtInstallPath.TabIndex = 0;
            this.txtInstallPath.Text = "C:\\Program Files (x86)\\AlmeZo";
            // 
            // lblRequired
            // 
            this.lblRequired.Location = new System.Drawing.Point(155, 206);
            this.lblRequired.Name = "lblRequired";
            this.lblRequired.Size = new System.Drawing.Size(203, 20);
            this.lblRequired.TabIndex = 4;
            this.lblRequired.Text = "Required Disk Space";
            // 
            // txtRequired
            // 
            this.txtRequired.Location = new System.Drawing.Point(364, 206);
            this.txtRequired.Name = "txtRequired";
            this.txtRequired.ReadOnly = true;
            this.txtRequired.Size = new System.Drawing.Size(93, 20);
            this.txtRequired.TabIndex = 5;
            this.txtRequired.Text = "2348 MB";
            this.txtRequired.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // txtAvailable
            // 
            this.txtAvailable.Location = new System.Drawing.Point(364, 241);
            this.txtAvailable.Name = "txtAvailable";
            this.txtAvailable.ReadOnly = true;
            this.txtAvailable.Size = new System.Drawing.Size(93, 20);
            this.txtAvailable.TabIndex = 7;
            this.txtAvailable.Text = "0 MB";
            this.txtAvailable.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblAvailable
            // 
            this.lblAvailable.Location = new System.Drawing.Point(155, 241);
            this.lblAvailable.Name = "lblAvailable";
            this.lblAvailable.Size = new System.Drawing.Size(203, 20);
            this.lblAvailable.TabIndex = 6;
            this.lblAvailable.Text = "Available Disk Space";
            // 
            // pnlLine
            // 
            this.pnlLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Location = new System.Drawing.Point(0, 277);
            this.pnlLine.Name = "pnlLine";
            this.pnlLine.Size = new System.Drawing.Size(484, 1);
            this.pnlLine.TabIndex = 8;
            // 
            // btnBack
            // 
            this.btnBack.Location = new System.Drawing.Point(226, 298);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 9;
            this.btnBack.Text = "< Back";
            this.btnBack.UseVisualStyleBackColor = true;
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(307, 298);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 10;
            this.btnNext.Text = "Next >";
            this.btnNext.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(388, 298);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // InstallFolderDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(484, 341);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.txtAvailable);
            this.Controls.Add(this.lblAvailable);
            this.Controls.Add(this.txtRequired);
            this.Controls.Add(this.lblRequired);
            this.Controls.Add(this.gpDestinationFolder);
            this.Controls.Add(this.lblInstallMemo);
            this.Controls.Add(this.lblInstallDescription);
            this.Controls.Add(this.picLogo);
            this.Name = "InstallFolderDialog";
            this.Text = "Select Destination Folder";
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.gpDestinationFolder.ResumeLayout(false);
            this.gpDestinationFolder.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblInstallDescription;
        private System.Windows.Forms.Label lblInstallMemo;
        private System.Windows.Forms.GroupBox gpDestinationFolder;
        private System.Windows.Forms.Button btnInstallBrowse;
        private System.Windows.Forms.TextBox txtInstallPath;
        private System.Windows.Forms.Label lblRequired;
        private System.Windows.Forms.TextBox txtRequired;
        private System.Windows.Forms.TextBox txtAvailable;
        private System.Windows.Forms.Label lblAvailable;
        private System.Windows.Forms.Panel pnlLine;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnCancel;
    }
}
