namespace MainInstallerMBA.CustomDialogs
{
    partial class FinishRemoveDialog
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
            this.btnFinish = new System.Windows.Forms.Button();
            this.pnlLine = new System.Windows.Forms.Panel();
            this.pnlBackground = new System.Windows.Forms.Panel();
            this.lblFinishRemoveDescription = new System.Windows.Forms.Label();
            this.lblFinishRemoveTitle = new System.Windows.Forms.Label();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pnlBackground.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnFinish
            // 
            this.btnFinish.Location = new System.Drawing.Point(397, 309);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(75, 23);
            this.btnFinish.TabIndex = 7;
            this.btnFinish.Text = "Finish";
            this.btnFinish.UseVisualStyleBackColor = true;
            // 
            // pnlLine
            // 
            this.pnlLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Location = new System.Drawing.Point(0, 301);
            this.pnlLine.Name = "pnlLine";
            this.pnlLine.Size = new System.Drawing.Size(486, 1);
            this.pnlLine.TabIndex = 5;
            this.pnlLine.TabStop = true;
            // 
            // pnlBackground
            // 
            this.pnlBackground.BackColor = System.Drawing.SystemColors.Window;
            this.pnlBackground.Controls.Add(this.pictureBox1);
            this.pnlBackground.Controls.Add(this.lblFinishRemoveDescription);
            this.pnlBackground.Controls.Add(this.lblFinishRemoveTitle);
            this.pnlBackground.Controls.Add(this.picLogo);
            this.pnlBackground.Location = new System.Drawing.Point(0, 0);
            this.pnlBackground.Name = "pnlBackground";
            this.pnlBackground.Size = new System.Drawing.Size(487, 302);
            this.pnlBackground.TabIndex = 9;
            // 
            // lblFinishRemoveDescription
            // 
            this.lblFinishRemoveDescription.Location = new System.Drawing.Point(212, 62);
            this.lblFinishRemoveDescription.Name = "lblFinishRemoveDescription";
            this.lblFinishRemoveDescription.Size = new System.Drawing.Size(260, 63);
            this.lblFinishRemoveDescription.TabIndex = 9;
            this.lblFinishRemoveDescription.Text = "Apex Central has been successfully removed from this computer.";
            // 
            // lblFinishRemoveTitle
            // 
            this.lblFinishRemoveTitle.AutoSize = true;
            this.lblFinishRemoveTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.lblFinishRemoveTitle.Location = new System.Drawing.Point(209, 21);
            this.lblFinishRemoveTitle.Name = "lblFinishRemoveTitle";
            this.lblFinishRemoveTitle.Size = new System.Drawing.Size(144, 13);
            this.lblFinishRemoveTitle.TabIndex = 8;
            this.lblFinishRemoveTitle.Text = "Uninstallation Complete!";
            // 
            // picLogo
            // 
            this.picLogo.Image = global::MainInstallerMBA.Properties.Resources.BrandImage20190117_1;
            this.picLogo.Location = new System.Drawing.Point(0, 0);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(165, 303);
            this.picLogo.TabIndex = 7;
            this.picLogo.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::MainInstallerMBA.Properties.Resources.ico_ok20190117;
            this.pictureBox1.Location = new System.Drawing.Point(171, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 10;
            this.pictureBox1.TabStop = false;
            // 
            // FinishRemoveDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(484, 341);
            this.Controls.Add(this.btnFinish);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.pnlBackground);
            this.Name = "FinishRemoveDialog";
            this.Text = "AlmeZo Apex Central Uninstall";
            this.pnlBackground.ResumeLayout(false);
            this.pnlBackground.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Panel pnlLine;
        private System.Windows.Forms.Panel pnlBackground;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblFinishRemoveDescription;
        private System.Windows.Forms.Label lblFinishRemoveTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
