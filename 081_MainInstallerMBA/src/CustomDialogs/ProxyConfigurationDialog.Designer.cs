namespace MainInstallerMBA.CustomDialogs
{
    partial class ProxyConfigurationDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Panel pnlLine;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblProxyDescription;
        private System.Windows.Forms.Label lblProxyServer;
        private System.Windows.Forms.TextBox txtProxyServer;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.GroupBox gpProtocol;
        private System.Windows.Forms.RadioButton radHttpOnly;
        private System.Windows.Forms.RadioButton radSocks;
        private System.Windows.Forms.RadioButton radHttp;
        private System.Windows.Forms.GroupBox gpAuthenication;
        private System.Windows.Forms.TextBox txtlblAuthenicationPwd;
        private System.Windows.Forms.Label lblAuthenicationPwd;
        private System.Windows.Forms.Label lblAuthenicationUserSample;
        private System.Windows.Forms.TextBox txtlblAuthenicationUser;
        private System.Windows.Forms.Label lblAuthenicationUser;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.pnlLine = new System.Windows.Forms.Panel();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblProxyDescription = new System.Windows.Forms.Label();
            this.lblProxyServer = new System.Windows.Forms.Label();
            this.txtProxyServer = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.gpProtocol = new System.Windows.Forms.GroupBox();
            this.radHttpOnly = new System.Windows.Forms.RadioButton();
            this.radSocks = new System.Windows.Forms.RadioButton();
            this.radHttp = new System.Windows.Forms.RadioButton();
            this.gpAuthenication = new System.Windows.Forms.GroupBox();
            this.txtlblAuthenicationPwd = new System.Windows.Forms.TextBox();
            this.lblAuthenicationPwd = new System.Windows.Forms.Label();
            this.lblAuthenicationUserSample = new System.Windows.Forms.Label();
            this.txtlblAuthenicationUser = new System.Windows.Forms.TextBox();
            this.lblAuthenicationUser = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.gpProtocol.SuspendLayout();
            this.gpAuthenication.SuspendLayout();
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
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(307, 298);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 13;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // pnlLine
            // 
            this.pnlLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Location = new System.Drawing.Point(0, 278);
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
            // lblProxyDescription
            // 
            this.lblProxyDescription.AutoSize = true;
            this.lblProxyDescription.Location = new System.Drawing.Point(137, 9);
            this.lblProxyDescription.Name = "lblProxyDescription";
            this.lblProxyDescription.Size = new System.Drawing.Size(194, 13);
            this.lblProxyDescription.TabIndex = 15;
            this.lblProxyDescription.Text = "Type the proxy server information below";
            // 
            // lblProxyServer
            // 
            this.lblProxyServer.AutoSize = true;
            this.lblProxyServer.Location = new System.Drawing.Point(137, 49);
            this.lblProxyServer.Name = "lblProxyServer";
            this.lblProxyServer.Size = new System.Drawing.Size(68, 13);
            this.lblProxyServer.TabIndex = 16;
            this.lblProxyServer.Text = "Proxy server:";
            // 
            // txtProxyServer
            // 
            this.txtProxyServer.Location = new System.Drawing.Point(211, 46);
            this.txtProxyServer.Name = "txtProxyServer";
            this.txtProxyServer.Size = new System.Drawing.Size(135, 20);
            this.txtProxyServer.TabIndex = 17;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(352, 49);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(29, 13);
            this.lblPort.TabIndex = 18;
            this.lblPort.Text = "Port:";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(387, 46);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(76, 20);
            this.txtPort.TabIndex = 19;
            this.txtPort.Text = "80";
            // 
            // gpProtocol
            // 
            this.gpProtocol.Controls.Add(this.radHttpOnly);
            this.gpProtocol.Controls.Add(this.radSocks);
            this.gpProtocol.Controls.Add(this.radHttp);
            this.gpProtocol.Location = new System.Drawing.Point(140, 88);
            this.gpProtocol.Name = "gpProtocol";
            this.gpProtocol.Size = new System.Drawing.Size(323, 59);
            this.gpProtocol.TabIndex = 20;
            this.gpProtocol.TabStop = false;
            this.gpProtocol.Text = "Protocol";
            // 
            // radHttpOnly
            // 
            this.radHttpOnly.AutoSize = true;
            this.radHttpOnly.Location = new System.Drawing.Point(227, 27);
            this.radHttpOnly.Name = "radHttpOnly";
            this.radHttpOnly.Size = new System.Drawing.Size(78, 17);
            this.radHttpOnly.TabIndex = 2;
            this.radHttpOnly.TabStop = true;
            this.radHttpOnly.Text = "HTTP Only";
            this.radHttpOnly.UseVisualStyleBackColor = true;
            // 
            // radSocks
            // 
            this.radSocks.AutoSize = true;
            this.radSocks.Location = new System.Drawing.Point(116, 27);
            this.radSocks.Name = "radSocks";
            this.radSocks.Size = new System.Drawing.Size(61, 17);
            this.radSocks.TabIndex = 1;
            this.radSocks.TabStop = true;
            this.radSocks.Text = "SOCKS";
            this.radSocks.UseVisualStyleBackColor = true;
            // 
            // radHttp
            // 
            this.radHttp.AutoSize = true;
            this.radHttp.Location = new System.Drawing.Point(10, 27);
            this.radHttp.Name = "radHttp";
            this.radHttp.Size = new System.Drawing.Size(54, 17);
            this.radHttp.TabIndex = 0;
            this.radHttp.TabStop = true;
            this.radHttp.Text = "HTTP";
            this.radHttp.UseVisualStyleBackColor = true;
            // 
            // gpAuthenication
            // 
            this.gpAuthenication.Controls.Add(this.txtlblAuthenicationPwd);
            this.gpAuthenication.Controls.Add(this.lblAuthenicationPwd);
            this.gpAuthenication.Controls.Add(this.lblAuthenicationUserSample);
            this.gpAuthenication.Controls.Add(this.txtlblAuthenicationUser);
            this.gpAuthenication.Controls.Add(this.lblAuthenicationUser);
            this.gpAuthenication.Location = new System.Drawing.Point(140, 153);
            this.gpAuthenication.Name = "gpAuthenication";
            this.gpAuthenication.Size = new System.Drawing.Size(323, 109);
            this.gpAuthenication.TabIndex = 21;
            this.gpAuthenication.TabStop = false;
            this.gpAuthenication.Text = "Authenication";
            // 
            // txtlblAuthenicationPwd
            // 
            this.txtlblAuthenicationPwd.Location = new System.Drawing.Point(71, 74);
            this.txtlblAuthenicationPwd.Name = "txtlblAuthenicationPwd";
            this.txtlblAuthenicationPwd.Size = new System.Drawing.Size(246, 20);
            this.txtlblAuthenicationPwd.TabIndex = 4;
            // 
            // lblAuthenicationPwd
            // 
            this.lblAuthenicationPwd.AutoSize = true;
            this.lblAuthenicationPwd.Location = new System.Drawing.Point(7, 77);
            this.lblAuthenicationPwd.Name = "lblAuthenicationPwd";
            this.lblAuthenicationPwd.Size = new System.Drawing.Size(56, 13);
            this.lblAuthenicationPwd.TabIndex = 3;
            this.lblAuthenicationPwd.Text = "Password:";
            // 
            // lblAuthenicationUserSample
            // 
            this.lblAuthenicationUserSample.AutoSize = true;
            this.lblAuthenicationUserSample.Location = new System.Drawing.Point(68, 46);
            this.lblAuthenicationUserSample.Name = "lblAuthenicationUserSample";
            this.lblAuthenicationUserSample.Size = new System.Drawing.Size(116, 13);
            this.lblAuthenicationUserSample.TabIndex = 2;
            this.lblAuthenicationUserSample.Text = "e.g., myDomain\\user id";
            // 
            // txtlblAuthenicationUser
            // 
            this.txtlblAuthenicationUser.Location = new System.Drawing.Point(71, 23);
            this.txtlblAuthenicationUser.Name = "txtlblAuthenicationUser";
            this.txtlblAuthenicationUser.Size = new System.Drawing.Size(246, 20);
            this.txtlblAuthenicationUser.TabIndex = 1;
            // 
            // lblAuthenicationUser
            // 
            this.lblAuthenicationUser.AutoSize = true;
            this.lblAuthenicationUser.Location = new System.Drawing.Point(7, 26);
            this.lblAuthenicationUser.Name = "lblAuthenicationUser";
            this.lblAuthenicationUser.Size = new System.Drawing.Size(61, 13);
            this.lblAuthenicationUser.TabIndex = 0;
            this.lblAuthenicationUser.Text = "User name:";
            // 
            // ProxyConfigurationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(484, 341);
            this.Controls.Add(this.gpAuthenication);
            this.Controls.Add(this.gpProtocol);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.txtProxyServer);
            this.Controls.Add(this.lblProxyServer);
            this.Controls.Add(this.lblProxyDescription);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.picLogo);
            this.Name = "ProxyConfigurationDialog";
            this.Text = "Proxy Configuration for Message Routing";
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.gpProtocol.ResumeLayout(false);
            this.gpProtocol.PerformLayout();
            this.gpAuthenication.ResumeLayout(false);
            this.gpAuthenication.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
