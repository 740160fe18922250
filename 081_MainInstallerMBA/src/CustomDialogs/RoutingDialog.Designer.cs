namespace MainInstallerMBA.CustomDialogs
{
    partial class RoutingDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Panel pnlLine;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblRoutingDescription;
        private System.Windows.Forms.GroupBox gpSourceMsg;
        private System.Windows.Forms.TextBox txtSourcePort;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtSourceIP;
        private System.Windows.Forms.Button btnSourceProxy;
        private System.Windows.Forms.RadioButton radSourceIP;
        private System.Windows.Forms.RadioButton radSourceProxy;
        private System.Windows.Forms.RadioButton radSourceDirect;
        private System.Windows.Forms.GroupBox gpRouteMsg;
        private System.Windows.Forms.Button btnRouteProxy;
        private System.Windows.Forms.RadioButton radRouteProxy;
        private System.Windows.Forms.RadioButton radRouteDirect;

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
            this.btnNext = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.pnlLine = new System.Windows.Forms.Panel();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblRoutingDescription = new System.Windows.Forms.Label();
            this.gpSourceMsg = new System.Windows.Forms.GroupBox();
            this.txtSourcePort = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtSourceIP = new System.Windows.Forms.TextBox();
            this.btnSourceProxy = new System.Windows.Forms.Button();
            this.radSourceIP = new System.Windows.Forms.RadioButton();
            this.radSourceProxy = new System.Windows.Forms.RadioButton();
            this.radSourceDirect = new System.Windows.Forms.RadioButton();
            this.gpRouteMsg = new System.Windows.Forms.GroupBox();
            this.btnRouteProxy = new System.Windows.Forms.Button();
            this.radRouteProxy = new System.Windows.Forms.RadioButton();
            this.radRouteDirect = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.gpSourceMsg.SuspendLayout();
            this.gpRouteMsg.SuspendLayout();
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
            this.picLogo.Location = new System.Drawing.Point(0, 1);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(125, 277);
            this.picLogo.TabIndex = 10;
            this.picLogo.TabStop = false;
            // 
            // lblRoutingDescription
            // 
            this.lblRoutingDescription.Location = new System.Drawing.Point(137, 9);
            this.lblRoutingDescription.Name = "lblRoutingDescription";
            this.lblRoutingDescription.Size = new System.Drawing.Size(326, 60);
            this.lblRoutingDescription.TabIndex = 15;
            this.lblRoutingDescription.Text = "Choose how the server\'s communication module receives commands, logs, and how it i" +
    "ssues outgoing commands to entities. Normally, you can use the default settings." +
    "";
            // 
            // gpSourceMsg
            // 
            this.gpSourceMsg.Controls.Add(this.txtSourcePort);
            this.gpSourceMsg.Controls.Add(this.label1);
            this.gpSourceMsg.Controls.Add(this.txtSourceIP);
            this.gpSourceMsg.Controls.Add(this.btnSourceProxy);
            this.gpSourceMsg.Controls.Add(this.radSourceIP);
            this.gpSourceMsg.Controls.Add(this.radSourceProxy);
            this.gpSourceMsg.Controls.Add(this.radSourceDirect);
            this.gpSourceMsg.Location = new System.Drawing.Point(140, 72);
            this.gpSourceMsg.Name = "gpSourceMsg";
            this.gpSourceMsg.Size = new System.Drawing.Size(323, 107);
            this.gpSourceMsg.TabIndex = 16;
            this.gpSourceMsg.TabStop = false;
            this.gpSourceMsg.Text = "Source of incoming messages";
            // 
            // txtSourcePort
            // 
            this.txtSourcePort.Enabled = false;
            this.txtSourcePort.Location = new System.Drawing.Point(269, 76);
            this.txtSourcePort.Name = "txtSourcePort";
            this.txtSourcePort.Size = new System.Drawing.Size(37, 20);
            this.txtSourcePort.TabIndex = 6;
            this.txtSourcePort.Text = "8000";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(256, 79);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(10, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = ":";
            // 
            // txtSourceIP
            // 
            this.txtSourceIP.Enabled = false;
            this.txtSourceIP.Location = new System.Drawing.Point(132, 76);
            this.txtSourceIP.Name = "txtSourceIP";
            this.txtSourceIP.Size = new System.Drawing.Size(118, 20);
            this.txtSourceIP.TabIndex = 4;
            // 
            // btnSourceProxy
            // 
            this.btnSourceProxy.Enabled = false;
            this.btnSourceProxy.Location = new System.Drawing.Point(132, 45);
            this.btnSourceProxy.Name = "btnSourceProxy";
            this.btnSourceProxy.Size = new System.Drawing.Size(174, 23);
            this.btnSourceProxy.TabIndex = 3;
            this.btnSourceProxy.Text = "Proxy Server Configuration";
            this.btnSourceProxy.UseVisualStyleBackColor = true;
            // 
            // radSourceIP
            // 
            this.radSourceIP.AutoSize = true;
            this.radSourceIP.Location = new System.Drawing.Point(18, 77);
            this.radSourceIP.Name = "radSourceIP";
            this.radSourceIP.Size = new System.Drawing.Size(108, 17);
            this.radSourceIP.TabIndex = 2;
            this.radSourceIP.Text = "IP port forwarding";
            this.radSourceIP.UseVisualStyleBackColor = true;
            // 
            // radSourceProxy
            // 
            this.radSourceProxy.AutoSize = true;
            this.radSourceProxy.Location = new System.Drawing.Point(18, 48);
            this.radSourceProxy.Name = "radSourceProxy";
            this.radSourceProxy.Size = new System.Drawing.Size(85, 17);
            this.radSourceProxy.TabIndex = 1;
            this.radSourceProxy.Text = "Proxy Server";
            this.radSourceProxy.UseVisualStyleBackColor = true;
            // 
            // radSourceDirect
            // 
            this.radSourceDirect.AutoSize = true;
            this.radSourceDirect.Checked = true;
            this.radSourceDirect.Location = new System.Drawing.Point(18, 19);
            this.radSourceDirect.Name = "radSourceDirect";
            this.radSourceDirect.Size = new System.Drawing.Size(160, 17);
            this.radSourceDirect.TabIndex = 0;
            this.radSourceDirect.TabStop = true;
            this.radSourceDirect.Text = "Direct from registered agents";
            this.radSourceDirect.UseVisualStyleBackColor = true;
            // 
            // gpRouteMsg
            // 
            this.gpRouteMsg.Controls.Add(this.btnRouteProxy);
            this.gpRouteMsg.Controls.Add(this.radRouteProxy);
            this.gpRouteMsg.Controls.Add(this.radRouteDirect);
            this.gpRouteMsg.Location = new System.Drawing.Point(140, 185);
            this.gpRouteMsg.Name = "gpRouteMsg";
            this.gpRouteMsg.Size = new System.Drawing.Size(323, 86);
            this.gpRouteMsg.TabIndex = 17;
            this.gpRouteMsg.TabStop = false;
            this.gpRouteMsg.Text = "Route for outgoing messages";
            // 
            // btnRouteProxy
            // 
            this.btnRouteProxy.Enabled = false;
            this.btnRouteProxy.Location = new System.Drawing.Point(132, 48);
            this.btnRouteProxy.Name = "btnRouteProxy";
            this.btnRouteProxy.Size = new System.Drawing.Size(174, 23);
            this.btnRouteProxy.TabIndex = 7;
            this.btnRouteProxy.Text = "Proxy Server Configuration";
            this.btnRouteProxy.UseVisualStyleBackColor = true;
            // 
            // radRouteProxy
            // 
            this.radRouteProxy.AutoSize = true;
            this.radRouteProxy.Location = new System.Drawing.Point(18, 53);
            this.radRouteProxy.Name = "radRouteProxy";
            this.radRouteProxy.Size = new System.Drawing.Size(85, 17);
            this.radRouteProxy.TabIndex = 1;
            this.radRouteProxy.TabStop = true;
            this.radRouteProxy.Text = "Proxy Server";
            this.radRouteProxy.UseVisualStyleBackColor = true;
            // 
            // radRouteDirect
            // 
            this.radRouteDirect.AutoSize = true;
            this.radRouteDirect.Checked = true;
            this.radRouteDirect.Location = new System.Drawing.Point(18, 19);
            this.radRouteDirect.Name = "radRouteDirect";
            this.radRouteDirect.Size = new System.Drawing.Size(149, 17);
            this.radRouteDirect.TabIndex = 0;
            this.radRouteDirect.TabStop = true;
            this.radRouteDirect.Text = "Direct to registered agents";
            this.radRouteDirect.UseVisualStyleBackColor = true;
            // 
            // RoutingDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(484, 341);
            this.Controls.Add(this.gpRouteMsg);
            this.Controls.Add(this.gpSourceMsg);
            this.Controls.Add(this.lblRoutingDescription);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.picLogo);
            this.Name = "RoutingDialog";
            this.Text = "Specify Message Routing Path";
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.gpSourceMsg.ResumeLayout(false);
            this.gpSourceMsg.PerformLayout();
            this.gpRouteMsg.ResumeLayout(false);
            this.gpRouteMsg.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
