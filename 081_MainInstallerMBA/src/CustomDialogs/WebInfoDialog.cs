/*
 * Collects the web site, host address, TCP and SSL ports and web access security level, and keeps
 * every choice in Runtime.Session. In interactive mode, control handlers copy each edit into the
 * session as it happens, and Next validates the stored values before moving on. In silent mode the
 * constructor validates whatever the session already holds, then advances, or logs an error, sets
 * Runtime.State and exits. ValidateWebInfoSettings serves both paths and reads only the session,
 * never the controls, so the two modes apply the same rules.
 */
namespace MainInstallerMBA.CustomDialogs
{
    using MainInstallerMBA.Common;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using RenmeNo.Configs;
    using RenmeNo.Enums;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using System.Drawing;

    public class WebInfoDialog : BaseDialog
    {
        /// <summary>
        /// Fallback ports shown when the chosen site has no https or http binding.
        /// </summary>
        private const int SSL_DEFAULT_PORT = 443;
        private const int TCP_DEFAULT_PORT = 80;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Panel pnlLine;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblWebInfoDescription;
        private System.Windows.Forms.GroupBox gpWebInfo;
        private System.Windows.Forms.TextBox txtSSLPort;
        private System.Windows.Forms.Label lblSSLPort;
        private System.Windows.Forms.ComboBox cboWebSite;
        private System.Windows.Forms.ComboBox cboIpAddress;
        private System.Windows.Forms.TextBox txtTcpPort;
        private System.Windows.Forms.ComboBox cboAccessLevel;
        private System.Windows.Forms.Label lblAccessLevel;
        private System.Windows.Forms.Label lblTcpPort;
        private System.Windows.Forms.Label lblIpAddress;
        private System.Windows.Forms.Label lblWebSite;
        private Label lblSSLMemo;


        public WebInfoDialog(AppRuntime mRuntime,
                          BootstrapperApplication mBootstrap,
                          UIShell mShell)
            : base(mRuntime,
                   mBootstrap,
                   mShell)
        {
            if (BootstrapperApp.Command.Display == Display.None)
            {
                // Silent mode has no controls to fill anything in, so validation runs on the
                // session values exactly as supplied.
                WebInfoValidResult validResult = ValidateWebInfoSettings();
                if (validResult == WebInfoValidResult.Valid)
                {
                    // A Low access level stores SSL port "0" before advancing, the same as
                    // BtnNext_Click does interactively.
                    if (Runtime.Session[AppConfig.CustomDialog.cboAccessLevel] == "Low")
                    {
                        Runtime.Session[AppConfig.CustomDialog.txtSSLPort] = "0";
                    }

                    GoNext();
                }
                else
                {
                    // Silent mode treats any result other than Valid as fatal, a port collision
                    // included, since there is no user to ask.
                    string strMessage = string.Empty;

                    if (validResult == WebInfoValidResult.InvalidPort)
                    {
                        strMessage = Resources.GetString("ErrMsg_WebInfo_PortVaild_Text");
                    }
                    else if (validResult == WebInfoValidResult.InvalidWebSite)
                    {
                        strMessage = Resources.GetString("ErrMsg_WebInfo_InvalidWebSite_Text");
                    }
                    BootstrapperApp.Engine.Log(LogLevel.Error, strMessage);
                    // Runtime.State is set before Exit so that invalid web information is recorded
                    // as the outcome of the run.
                    Runtime.State = (int)MainInstallerMBA.ActionState.InvalidWebInfo;
                    Exit();
                }
            }
            else
            {
                // The web site and port handlers are wired here, before Load runs, so selecting
                // the first site during Load already pushes that site's ports into the session.
                Load += new EventHandler(WebInfoDialog_Load);
                btnBack.Click += new EventHandler(BtnBack_Click);
                btnNext.Click += new EventHandler(BtnNext_Click);
                btnCancel.Click += new EventHandler(BtnCancel_Click);
                txtSSLPort.TextChanged += new EventHandler(TxtSSLPort_TextChanged);
                txtTcpPort.TextChanged += new EventHandler(TxtTcpPort_TextChanged);
                cboWebSite.SelectedIndexChanged += new EventHandler(CboWebSite_SelectedIndexChanged);

                SetLocalizedStrings();
            }
        }

        private void SetLocalizedStrings()
        {
            this.Text = Resources.GetString("SetupHeader");
            this.btnNext.Text = Resources.GetString("btnNext");
            this.btnCancel.Text = Resources.GetString("btnCancel");
            this.btnBack.Text = Resources.GetString("btnBack");

            this.lblWebInfoDescription.Text = Resources.GetString("lblWebInfoDescription");
            this.lblWebSite.Text = Resources.GetString("lblWebSite");
            this.lblTcpPort.Text = Resources.GetString("lblTcpPort");
            this.lblSSLPort.Text = Resources.GetString("lblSSLPort");
            this.lblIpAddress.Text = Resources.GetString("lblIpAddress");
            this.lblAccessLevel.Text = Resources.GetString("lblAccessLevel");

            this.lblSSLMemo.Text = Resources.GetString("lblSSLMemo");

            this.gpWebInfo.Text = Resources.GetString("gpWebInfo");
        }

        private void WebInfoDialog_Load(object sender, EventArgs e)
        {
            // Site names from Utility.GetWebSites, sorted by name.
            string[] WebSites = (from i in Utility.GetWebSites() select i.Name).OrderBy(i => i).ToArray();

            this.cboWebSite.Items.AddRange(WebSites);

            // With no sites, nothing is selected and the session web site key keeps its previous
            // value; validation then fails with InvalidWebSite unless that value names an existing
            // site.
            if (WebSites.Length > 0)
            {
                // Setting Text on this drop-down list selects the matching item and raises
                // SelectedIndexChanged, which fills the port boxes and the session.
                this.cboWebSite.Text = WebSites[0];
            }


            // GetIPAddress(false) supplies the list entries; GetIPAddress(true) is used only to
            // pick a default below.
            var IPAddress = Utility.GetIPAddress(false).ToList();

            // An empty session value or the literal "Default" is replaced by the first address
            // from GetIPAddress(true). The same value is written under the txtIpAddress key too.
            if (string.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.cboIpAddress])
            || Runtime.Session[AppConfig.CustomDialog.cboIpAddress] == "Default")
            {
                Runtime.Session[AppConfig.CustomDialog.cboIpAddress] = Runtime.Session[AppConfig.CustomDialog.txtIpAddress] = Utility.GetIPAddress(true).FirstOrDefault().ToString();
            }

            // The list holds the addresses followed by the names from Utility.GetFQDN, and the
            // session value is shown as the current text.
            this.cboIpAddress.Items.AddRange(IPAddress.ToArray());
            this.cboIpAddress.Items.AddRange(Utility.GetFQDN.ToArray());
            this.cboIpAddress.Text = Runtime.Session[AppConfig.CustomDialog.cboIpAddress];
            // Attached only after the initial text is set, so filling the list does not write back
            // over the session value.
            this.cboIpAddress.SelectedIndexChanged += new EventHandler(CboIpAddress_SelectedIndexChanged);

            // Items are bound by Key and shown by Value. The session therefore stores the key,
            // which is compared against "Low", while the user sees the text from
            // Utility.WebSecurityLevel.
            this.cboAccessLevel.ValueMember = "Key";
            this.cboAccessLevel.DisplayMember = "Value";
            this.cboAccessLevel.DataSource = Utility.WebSecurityLevel(Resources);

            // The handler is attached after binding and preselection, because setting a DataSource
            // raises SelectedIndexChanged and would otherwise replace the stored level with the
            // first item's key.
            this.cboAccessLevel.SelectedValue = Runtime.Session[AppConfig.CustomDialog.cboAccessLevel];
            this.cboAccessLevel.SelectedIndexChanged += new EventHandler(CboAccessLevel_SelectedIndexChanged);
        }

        private void TxtTcpPort_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Stores the raw text; parsing happens only in ValidateWebInfoSettings.
            Runtime.Session[AppConfig.CustomDialog.txtTcpPort] = tb.Text;
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            GoPrev();
        }

        /// <summary>
        /// Checks run in order, and the first failure wins: port range, then SSL port collision on
        /// the chosen site, then site existence. Unparsable text leaves a port at 0, so "" or "abc"
        /// gives InvalidPort, while "8080" passes. With access level "Low" both port checks are
        /// skipped, and only the site has to exist.
        /// </summary>
        private WebInfoValidResult ValidateWebInfoSettings()
        {
            int iPort = 0;
            int tPort = 0;

            int.TryParse(Runtime.Session[AppConfig.CustomDialog.txtSSLPort], out iPort);
            int.TryParse(Runtime.Session[AppConfig.CustomDialog.txtTcpPort], out tPort);

            if (Runtime.Session[AppConfig.CustomDialog.cboAccessLevel] != "Low")
            {
                if (iPort < 1 || iPort > 65535 || tPort < 1 || tPort > 65535)
                {
                    return WebInfoValidResult.InvalidPort;
                }
                else if (Utility.CheckBindPortCollision(Runtime.Session[AppConfig.CustomDialog.cboWebSite], iPort))
                {
                    return WebInfoValidResult.PortCollision;
                }
            }

            // The site check applies at every access level.
            if (Utility.GetWebSiteInfo(Runtime.Session[AppConfig.CustomDialog.cboWebSite]) == null)
            {
                return WebInfoValidResult.InvalidWebSite;
            }

            return WebInfoValidResult.Valid;
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            WebInfoValidResult validResult = ValidateWebInfoSettings();
            if (validResult == WebInfoValidResult.InvalidPort)
            {
                MessageBox.Show(Resources.GetString("ErrMsg_WebInfo_PortVaild_Text"),
                                Resources.GetString("SetupHeader"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                // Focus goes to the SSL box; the TCP box is read-only in the designer.
                txtSSLPort.Focus();
            }
            else if (validResult == WebInfoValidResult.PortCollision)
            {
                // A collision only warns. No is the default button, and Yes proceeds with the
                // colliding port. PortCollision is returned only when the level is not "Low", so
                // this path needs no SSL port reset.
                if (MessageBox.Show(Resources.GetString("WarnMsg_BindPort_Collision_Text"),
                                    Resources.GetString("SetupHeader"),
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning,
                                    MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
                {
                    GoNext();
                }
                else
                {
                    txtSSLPort.Focus();
                }
            }
            else
            {
                // At the Low level the SSL port is stored as "0" before advancing.
                if (Runtime.Session[AppConfig.CustomDialog.cboAccessLevel] == "Low")
                {
                    Runtime.Session[AppConfig.CustomDialog.txtSSLPort] = "0";
                }

                GoNext();
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Uses the base Cancel here, whereas the silent failure path calls Exit.
            Cancel();
        }

        private void CboWebSite_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cbo = sender as ComboBox;
            // The name is stored before the lookup, so an unknown name still reaches the session;
            // in that case the port boxes are left unchanged.
            Runtime.Session[AppConfig.CustomDialog.cboWebSite] = cbo.Text;

            var selectedWebSite = Utility.GetWebSiteInfo(cbo.Text);

            if (selectedWebSite != null)
            {
                // Only the first binding of each protocol is used. For example, a site with https
                // on 8443 and http on 8080 shows SSL 8443 (locked) and TCP 8080; a site with no
                // https binding shows 443, editable.
                var httpsBinding = selectedWebSite.Bindings.FirstOrDefault(bind => bind.Protocol == "https");
                var httpBinding = selectedWebSite.Bindings.FirstOrDefault(bind => bind.Protocol == "http");

                if (httpsBinding != null)
                {
                    this.txtSSLPort.Text = httpsBinding.EndPoint.Port.ToString();

                    // Locked so the SSL port stays equal to the site's existing https binding.
                    // Setting Text also fires the TextChanged handlers, so the port reaches the
                    // session.
                    this.txtSSLPort.Enabled = false;
                }
                else
                {
                    this.txtSSLPort.Text = SSL_DEFAULT_PORT.ToString();
                    this.txtSSLPort.Enabled = true;
                }

                if (httpBinding != null)
                {
                    this.txtTcpPort.Text = httpBinding.EndPoint.Port.ToString();
                }
                else
                {
                    this.txtTcpPort.Text = TCP_DEFAULT_PORT.ToString();
                }
            }
        }

        private void CboIpAddress_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cboIp = sender as ComboBox;
            // The stored text may be an IP address or one of the GetFQDN names.
            Runtime.Session[AppConfig.CustomDialog.cboIpAddress] = cboIp.Text;
        }

        private void TxtSSLPort_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            Runtime.Session[AppConfig.CustomDialog.txtSSLPort] = tb.Text;
        }

        private void CboAccessLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cboAL = sender as ComboBox;
            // SelectedValue is the Key of the bound item, not its displayed Value.
            Runtime.Session[AppConfig.CustomDialog.cboAccessLevel] = cboAL.SelectedValue.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this class, so only base.Dispose does any work here.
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
            this.pnlLine = new System.Windows.Forms.Panel();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblWebInfoDescription = new System.Windows.Forms.Label();
            this.gpWebInfo = new System.Windows.Forms.GroupBox();
            this.txtSSLPort = new System.Windows.Forms.TextBox();
            this.lblSSLPort = new System.Windows.Forms.Label();
            this.cboWebSite = new System.Windows.Forms.ComboBox();
            this.cboIpAddress = new System.Windows.Forms.ComboBox();
            this.txtTcpPort = new System.Windows.Forms.TextBox();
            this.cboAccessLevel = new System.Windows.Forms.ComboBox();
            this.lblAccessLevel = new System.Windows.Forms.Label();
            this.lblTcpPort = new System.Windows.Forms.Label();
            this.lblIpAddress = new System.Windows.Forms.Label();
            this.lblWebSite = new System.Windows.Forms.Label();
            this.lblSSLMemo = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.gpWebInfo.SuspendLayout();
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
            // pnlLine
            // 
            this.pnlLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Location = new System.Drawing.Point(0, 277);
            this.pnlLine.Name = "pnlLine";
            this.pnlLine.Size = new System.Drawing.Size(485, 1);
            this.pnlLine.TabIndex = 1;
            this.pnlLine.TabStop = true;
            // 
            // btnBack
            // 
            this.btnBack.Location = new System.Drawing.Point(226, 298);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 2;
            this.btnBack.Text = "< Back";
            this.btnBack.UseVisualStyleBackColor = true;
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(307, 298);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 3;
            this.btnNext.Text = "Next >";
            this.btnNext.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(388, 298);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblWebInfoDescription
            // 
            this.lblWebInfoDescription.Location = new System.Drawing.Point(131, 2);
            this.lblWebInfoDescription.Name = "lblWebInfoDescription";
            this.lblWebInfoDescription.Size = new System.Drawing.Size(332, 31);
            this.lblWebInfoDescription.TabIndex = 5;
            this.lblWebInfoDescription.Text = "Specify the host address for the Apex Central server.";
            this.lblWebInfoDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // gpWebInfo
            // 
            this.gpWebInfo.Controls.Add(this.txtSSLPort);
            this.gpWebInfo.Controls.Add(this.lblSSLPort);
            this.gpWebInfo.Controls.Add(this.cboWebSite);
            this.gpWebInfo.Controls.Add(this.cboIpAddress);
            this.gpWebInfo.Controls.Add(this.txtTcpPort);
            this.gpWebInfo.Controls.Add(this.cboAccessLevel);
            this.gpWebInfo.Controls.Add(this.lblAccessLevel);
            this.gpWebInfo.Controls.Add(this.lblTcpPort);
            this.gpWebInfo.Controls.Add(this.lblIpAddress);
            this.gpWebInfo.Controls.Add(this.lblWebSite);
            this.gpWebInfo.Location = new System.Drawing.Point(134, 33);
            this.gpWebInfo.Name = "gpWebInfo";
            this.gpWebInfo.Size = new System.Drawing.Size(338, 145);
            this.gpWebInfo.TabIndex = 6;
            this.gpWebInfo.TabStop = false;
            this.gpWebInfo.Text = "Web site information";
            // 
            // txtSSLPort
            // 
            this.txtSSLPort.Location = new System.Drawing.Point(251, 73);
            this.txtSSLPort.Name = "txtSSLPort";
            this.txtSSLPort.Size = new System.Drawing.Size(73, 20);
            this.txtSSLPort.TabIndex = 11;
            this.txtSSLPort.Text = "443";
            // 
            // lblSSLPort
            // 
            this.lblSSLPort.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblSSLPort.AutoSize = true;
            this.lblSSLPort.Location = new System.Drawing.Point(170, 76);
            this.lblSSLPort.Name = "lblSSLPort";
            this.lblSSLPort.Size = new System.Drawing.Size(51, 13);
            this.lblSSLPort.TabIndex = 10;
            this.lblSSLPort.Text = "SSL port:";
            this.lblSSLPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cboWebSite
            // 
            this.cboWebSite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboWebSite.FormattingEnabled = true;
            this.cboWebSite.Location = new System.Drawing.Point(105, 19);
            this.cboWebSite.Name = "cboWebSite";
            this.cboWebSite.Size = new System.Drawing.Size(219, 21);
            this.cboWebSite.TabIndex = 9;
            // 
            // cboIpAddress
            // 
            this.cboIpAddress.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboIpAddress.FormattingEnabled = true;
            this.cboIpAddress.Location = new System.Drawing.Point(105, 46);
            this.cboIpAddress.Name = "cboIpAddress";
            this.cboIpAddress.Size = new System.Drawing.Size(218, 21);
            this.cboIpAddress.TabIndex = 8;
            // 
            // txtTcpPort
            // 
            this.txtTcpPort.Location = new System.Drawing.Point(105, 73);
            this.txtTcpPort.Name = "txtTcpPort";
            this.txtTcpPort.ReadOnly = true;
            this.txtTcpPort.Size = new System.Drawing.Size(49, 20);
            this.txtTcpPort.TabIndex = 5;
            this.txtTcpPort.Text = "80";
            // 
            // cboAccessLevel
            // 
            this.cboAccessLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAccessLevel.FormattingEnabled = true;
            this.cboAccessLevel.Location = new System.Drawing.Point(92, 116);
            this.cboAccessLevel.Name = "cboAccessLevel";
            this.cboAccessLevel.Size = new System.Drawing.Size(231, 21);
            this.cboAccessLevel.TabIndex = 4;
            // 
            // lblAccessLevel
            // 
            this.lblAccessLevel.AutoSize = true;
            this.lblAccessLevel.Location = new System.Drawing.Point(3, 98);
            this.lblAccessLevel.Name = "lblAccessLevel";
            this.lblAccessLevel.Size = new System.Drawing.Size(134, 13);
            this.lblAccessLevel.TabIndex = 3;
            this.lblAccessLevel.Text = "Web access security level:";
            // 
            // lblTcpPort
            // 
            this.lblTcpPort.AutoSize = true;
            this.lblTcpPort.Location = new System.Drawing.Point(3, 76);
            this.lblTcpPort.Name = "lblTcpPort";
            this.lblTcpPort.Size = new System.Drawing.Size(52, 13);
            this.lblTcpPort.TabIndex = 2;
            this.lblTcpPort.Text = "TCP port:";
            // 
            // lblIpAddress
            // 
            this.lblIpAddress.AutoSize = true;
            this.lblIpAddress.Location = new System.Drawing.Point(3, 48);
            this.lblIpAddress.Name = "lblIpAddress";
            this.lblIpAddress.Size = new System.Drawing.Size(60, 13);
            this.lblIpAddress.TabIndex = 1;
            this.lblIpAddress.Text = "IP address:";
            // 
            // lblWebSite
            // 
            this.lblWebSite.AutoSize = true;
            this.lblWebSite.Location = new System.Drawing.Point(3, 22);
            this.lblWebSite.Name = "lblWebSite";
            this.lblWebSite.Size = new System.Drawing.Size(54, 13);
            this.lblWebSite.TabIndex = 0;
            this.lblWebSite.Text = "Web Site:";
            // 
            // lblSSLMemo
            // 
            this.lblSSLMemo.Location = new System.Drawing.Point(134, 181);
            this.lblSSLMemo.Name = "lblSSLMemo";
            this.lblSSLMemo.Size = new System.Drawing.Size(338, 33);
            this.lblSSLMemo.TabIndex = 7;
            this.lblSSLMemo.Text = "The SSL Port is requisite for Medium and High security level.";
            // 
            // WebInfoDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(484, 341);
            this.Controls.Add(this.lblSSLMemo);
            this.Controls.Add(this.gpWebInfo);
            this.Controls.Add(this.lblWebInfoDescription);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.picLogo);
            this.Name = "WebInfoDialog";
            this.Text = "Specify Web Server Information";
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.gpWebInfo.ResumeLayout(false);
            this.gpWebInfo.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
