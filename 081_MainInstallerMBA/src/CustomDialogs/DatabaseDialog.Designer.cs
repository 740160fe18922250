namespace MainInstallerMBA.CustomDialogs
{
    partial class DatabaseDialog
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

        protected override void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.pnlLine = new System.Windows.Forms.Panel();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblDatabaseDescription = new System.Windows.Forms.Label();
            this.pnlSqlServer = new System.Windows.Forms.Panel();
            this.lblSqlServerSample = new System.Windows.Forms.Label();
            this.txrSqlServer = new System.Windows.Forms.TextBox();
            this.radSqlServer = new System.Windows.Forms.RadioButton();
            this.radSqlExpress = new System.Windows.Forms.RadioButton();
            this.gpSqlAutheniation = new System.Windows.Forms.GroupBox();
            this.txtSqlPassword = new System.Windows.Forms.TextBox();
            this.txtSqlName = new System.Windows.Forms.TextBox();
            this.radWindowsAccount = new System.Windows.Forms.RadioButton();
            this.radSqlAccount = new System.Windows.Forms.RadioButton();
            this.lblSqlPassword = new System.Windows.Forms.Label();
            this.lblSqlName = new System.Windows.Forms.Label();
            this.gpDbName = new System.Windows.Forms.GroupBox();
            this.txtDbName = new System.Windows.Forms.TextBox();
            this.lblDbName = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.pnlSqlServer.SuspendLayout();
            this.gpSqlAutheniation.SuspendLayout();
            this.gpDbName.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(388, 298);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(307, 298);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 13;
            this.btnNext.Text = "Next >";
            this.btnNext.UseVisualStyleBackColor = true;
            // 
            // btnBack
            // 
            this.btnBack.Location = new System.Drawing.Point(226, 298);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 12;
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
            this.pnlLine.Size = new System.Drawing.Size(485, 1);
            this.pnlLine.TabIndex = 11;
            this.pnlLine.TabStop = true;
            // 
            // picLogo
            // 
            this.picLogo.Image = global::MainInstallerMBA.Properties.Resources.BrandImage20190117;
            this.picLogo.Location = new System.Drawing.Point(0, 0);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(125, 277);
            this.picLogo.TabIndex = 10;
            this.picLogo.TabStop = false;
            // 
            // lblDatabaseDescription
            // 
            this.lblDatabaseDescription.Location = new System.Drawing.Point(131, 9);
            this.lblDatabaseDescription.Name = "lblDatabaseDescription";
            this.lblDatabaseDescription.Size = new System.Drawing.Size(341, 44);
            this.lblDatabaseDescription.TabIndex = 15;
            this.lblDatabaseDescription.Text = "Select a database for use with Apex Central, and provide the required information. When applicable, specify the instance of the SQL server.";
            // 
            // pnlSqlServer
            // 
            this.pnlSqlServer.Controls.Add(this.lblSqlServerSample);
            this.pnlSqlServer.Controls.Add(this.txrSqlServer);
            this.pnlSqlServer.Controls.Add(this.radSqlServer);
            this.pnlSqlServer.Controls.Add(this.radSqlExpress);
            this.pnlSqlServer.Location = new System.Drawing.Point(131, 58);
            this.pnlSqlServer.Name = "pnlSqlServer";
            this.pnlSqlServer.Size = new System.Drawing.Size(341, 66);
            this.pnlSqlServer.TabIndex = 16;
            // 
            // lblSqlServerSample
            // 
            this.lblSqlServerSample.AutoEllipsis = true;
            this.lblSqlServerSample.Location = new System.Drawing.Point(15, 46);
            this.lblSqlServerSample.Name = "lblSqlServerSample";
            this.lblSqlServerSample.Size = new System.Drawing.Size(317, 17);
            this.lblSqlServerSample.TabIndex = 3;
            this.lblSqlServerSample.Text = "(ex: 10.231.5.1 or sqlhost.example\\sqlsvr1)";
            this.lblSqlServerSample.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txrSqlServer
            // 
            this.txrSqlServer.Enabled = false;
            this.txrSqlServer.Location = new System.Drawing.Point(94, 23);
            this.txrSqlServer.Name = "txrSqlServer";
            this.txrSqlServer.Size = new System.Drawing.Size(242, 20);
            this.txrSqlServer.TabIndex = 2;
            // 
            // radSqlServer
            // 
            this.radSqlServer.AutoSize = true;
            this.radSqlServer.Location = new System.Drawing.Point(3, 24);
            this.radSqlServer.Name = "radSqlServer";
            this.radSqlServer.Size = new System.Drawing.Size(80, 17);
            this.radSqlServer.TabIndex = 1;
            this.radSqlServer.Text = "SQL Server";
            this.radSqlServer.UseVisualStyleBackColor = true;
            // 
            // radSqlExpress
            // 
            this.radSqlExpress.AutoSize = true;
            this.radSqlExpress.Checked = true;
            this.radSqlExpress.Location = new System.Drawing.Point(3, 3);
            this.radSqlExpress.Name = "radSqlExpress";
            this.radSqlExpress.Size = new System.Drawing.Size(162, 17);
            this.radSqlExpress.TabIndex = 0;
            this.radSqlExpress.TabStop = true;
            this.radSqlExpress.Text = "Install Microsoft SQL Express";
            this.radSqlExpress.UseVisualStyleBackColor = true;
            // 
            // gpSqlAutheniation
            // 
            this.gpSqlAutheniation.Controls.Add(this.txtSqlPassword);
            this.gpSqlAutheniation.Controls.Add(this.txtSqlName);
            this.gpSqlAutheniation.Controls.Add(this.radWindowsAccount);
            this.gpSqlAutheniation.Controls.Add(this.radSqlAccount);
            this.gpSqlAutheniation.Controls.Add(this.lblSqlPassword);
            this.gpSqlAutheniation.Controls.Add(this.lblSqlName);
            this.gpSqlAutheniation.Location = new System.Drawing.Point(131, 126);
            this.gpSqlAutheniation.Name = "gpSqlAutheniation";
            this.gpSqlAutheniation.Size = new System.Drawing.Size(341, 99);
            this.gpSqlAutheniation.TabIndex = 17;
            this.gpSqlAutheniation.TabStop = false;
            this.gpSqlAutheniation.Text = "Database autheniation";
            // 
            // txtSqlPassword
            // 
            this.txtSqlPassword.Location = new System.Drawing.Point(115, 71);
            this.txtSqlPassword.Name = "txtSqlPassword";
            this.txtSqlPassword.PasswordChar = '●';
            this.txtSqlPassword.Size = new System.Drawing.Size(221, 20);
            this.txtSqlPassword.TabIndex = 5;
            // 
            // txtSqlName
            // 
            this.txtSqlName.Location = new System.Drawing.Point(115, 41);
            this.txtSqlName.Name = "txtSqlName";
            this.txtSqlName.ReadOnly = true;
            this.txtSqlName.Size = new System.Drawing.Size(221, 20);
            this.txtSqlName.TabIndex = 4;
            this.txtSqlName.Text = "sa";
            // 
            // radWindowsAccount
            // 
            this.radWindowsAccount.AutoSize = true;
            this.radWindowsAccount.Location = new System.Drawing.Point(174, 19);
            this.radWindowsAccount.Name = "radWindowsAccount";
            this.radWindowsAccount.Size = new System.Drawing.Size(112, 17);
            this.radWindowsAccount.TabIndex = 3;
            this.radWindowsAccount.Text = "Windows Account";
            this.radWindowsAccount.UseVisualStyleBackColor = true;
            // 
            // radSqlAccount
            // 
            this.radSqlAccount.AutoSize = true;
            this.radSqlAccount.Checked = true;
            this.radSqlAccount.Location = new System.Drawing.Point(9, 19);
            this.radSqlAccount.Name = "radSqlAccount";
            this.radSqlAccount.Size = new System.Drawing.Size(123, 17);
            this.radSqlAccount.TabIndex = 2;
            this.radSqlAccount.TabStop = true;
            this.radSqlAccount.Text = "SQL Server Account";
            this.radSqlAccount.UseVisualStyleBackColor = true;
            // 
            // lblSqlPassword
            // 
            this.lblSqlPassword.AutoSize = true;
            this.lblSqlPassword.Location = new System.Drawing.Point(3, 74);
            this.lblSqlPassword.Name = "lblSqlPassword";
            this.lblSqlPassword.Size = new System.Drawing.Size(56, 13);
            this.lblSqlPassword.TabIndex = 1;
            this.lblSqlPassword.Text = "Password:";
            // 
            // lblSqlName
            // 
            this.lblSqlName.AutoSize = true;
            this.lblSqlName.Location = new System.Drawing.Point(3, 44);
            this.lblSqlName.Name = "lblSqlName";
            this.lblSqlName.Size = new System.Drawing.Size(61, 13);
            this.lblSqlName.TabIndex = 0;
            this.lblSqlName.Text = "User name:";
            // 
            // gpDbName
            // 
            this.gpDbName.Controls.Add(this.txtDbName);
            this.gpDbName.Controls.Add(this.lblDbName);
            this.gpDbName.Location = new System.Drawing.Point(131, 231);
            this.gpDbName.Name = "gpDbName";
            this.gpDbName.Size = new System.Drawing.Size(341, 45);
            this.gpDbName.TabIndex = 18;
            this.gpDbName.TabStop = false;
            this.gpDbName.Text = "AlmeZo Apex Central database";
            // 
            // txtDbName
            // 
            this.txtDbName.Location = new System.Drawing.Point(149, 20);
            this.txtDbName.Name = "txtDbName";
            this.txtDbName.Size = new System.Drawing.Size(187, 20);
            this.txtDbName.TabIndex = 1;
            this.txtDbName.Text = "db_ControlManager";
            // 
            // lblDbName
            // 
            this.lblDbName.AutoSize = true;
            this.lblDbName.Location = new System.Drawing.Point(3, 24);
            this.lblDbName.Name = "lblDbName";
            this.lblDbName.Size = new System.Drawing.Size(85, 13);
            this.lblDbName.TabIndex = 0;
            this.lblDbName.Text = "Database name:";
            // 
            // DatabaseDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(484, 341);
            this.Controls.Add(this.gpDbName);
            this.Controls.Add(this.gpSqlAutheniation);
            this.Controls.Add(this.pnlSqlServer);
            this.Controls.Add(this.lblDatabaseDescription);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.picLogo);
            this.Name = "DatabaseDialog";
            this.Text = "Setup Apex Central Database";
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.pnlSqlServer.ResumeLayout(false);
            this.pnlSqlServer.PerformLayout();
            this.gpSqlAutheniation.ResumeLayout(false);
            this.gpSqlAutheniation.PerformLayout();
            this.gpDbName.ResumeLayout(false);
            this.gpDbName.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Panel pnlLine;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblDatabaseDescription;
        private System.Windows.Forms.Panel pnlSqlServer;
        private System.Windows.Forms.TextBox txrSqlServer;
        private System.Windows.Forms.RadioButton radSqlServer;
        private System.Windows.Forms.RadioButton radSqlExpress;
        private System.Windows.Forms.Label lblSqlServerSample;
        private System.Windows.Forms.GroupBox gpSqlAutheniation;
        private System.Windows.Forms.TextBox txtSqlPassword;
        private System.Windows.Forms.TextBox txtSqlName;
        private System.Windows.Forms.RadioButton radWindowsAccount;
        private System.Windows.Forms.RadioButton radSqlAccount;
        private System.Windows.Forms.Label lblSqlPassword;
        private System.Windows.Forms.Label lblSqlName;
        private System.Windows.Forms.GroupBox gpDbName;
        private System.Windows.Forms.TextBox txtDbName;
        private System.Windows.Forms.Label lblDbName;
    }
}
