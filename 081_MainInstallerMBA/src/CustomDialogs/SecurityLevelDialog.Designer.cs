namespace MainInstallerMBA.CustomDialogs
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using MainInstallerMBA.Common;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using RenmeNo.Configs;

    /// <summary>
    /// Enter Security Level dialog for Apex Central
    /// </summary>
    public class SecurityLevelDialog : BaseDialog
    {
        private System.ComponentModel.IContainer components = null;
        private PictureBox picLogo;
        private Panel pnlLine;
        private Button btnBack;
        private Button btnNext;
        private Button btnCancel;
        private Label lblSecurityDescription;
        private Label lblSecurityLevel;
        private ComboBox cboSecurityLevel;
        private GroupBox gpHostAddress;
        private RadioButton radFQDN;
        private TextBox txtIpAddress;
        private ComboBox cboFQDN;
        private RadioButton radIpAddress;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mRuntime">AppRuntime</param>
        /// <param name="mBootstrap">BootstrapperApplication</param>
        /// <param name="mShell">UIShell</param>
        public SecurityLevelDialog(AppRuntime mRuntime,
            BootstrapperApplication mBootstrap, UIShell mShell)
            : base(mRuntime, mBootstrap, mShell)
        {
            // Check command mode
            if (BootstrapperApp.Command.Display == Display.None)
            {
                GoNext();
                return;
            }

            // Button events
            Load += new EventHandler(this.SecurityLevelDialog_Load);
            this.btnBack.Click += new EventHandler(this.BtnBack_Click);
            this.btnNext.Click += new EventHandler(this.BtnNext_Click);
            this.btnCancel.Click += new EventHandler(this.BtnCancel_Click);

            // Set localized strings
            this.SetLocalizedStrings();
        }

        /// <summary>
        ///  Set the controls text by localized language
        /// </summary>
        private void SetLocalizedStrings()
        {
            this.Text = Resources.GetString("InstallerTitle");
            this.btnNext.Text = Resources.GetString("btnNext");
            this.btnCancel.Text = Resources.GetString("btnCancel");
            this.btnBack.Text = Resources.GetString("btnBack");
            this.gpHostAddress.Text = Resources.GetString("gpHostAddress");
            this.lblSecurityDescription.Text = Resources.GetString("lblSecurityDescription");
            this.lblSecurityLevel.Text = Resources.GetString("lblSecurityLevel");
            this.radFQDN.Text = Resources.GetString("radFQDN");
            this.radIpAddress.Text = Resources.GetString("radIpAddress");
        }

        /// <summary>
        /// Set all RadioButton control CheckedChanged event.
        /// </summary>
        /// <param name="where">Current control</param>
        private void setAllRadioButtonEvent(Control where)
        {
            foreach (Control con in where.Controls)
            {
                if (con.GetType().Name == "RadioButton")
                {
                    (con as RadioButton).CheckedChanged += new EventHandler(this.RadioButton_CheckedChanged);
                }
            }
        }

        /// <summary>
        /// Set group radio button selection
        /// </summary>
        /// <param name="where">Current control</param>
        /// <param name="Target">selection name</param>
        private void setGroupRadioButtonChange(Control where, string Target)
        {
            foreach (Control con in where.Controls)
            {
                if (con.GetType().Name == "RadioButton" && (con as RadioButton).Name == Target)
                {
                    (con as RadioButton).Checked = true;
                    return;
                }
            }
        }


        private void SecurityLevelDialog_Load(object sender, EventArgs e)
        {
            // Security level ComboBox package
            cboSecurityLevel.ValueMember = "Key";
            cboSecurityLevel.DisplayMember = "Value";
            cboSecurityLevel.DataSource = Utility.SecurityLevel(Resources);
            cboSecurityLevel.SelectedValue = this.Runtime.Session[AppConfig.CustomDialog.cboSecurityLevel];
            cboSecurityLevel.SelectedIndexChanged += new EventHandler(this.CboSecurityLevel_SelectedIndexChanged);

            // FQDN text change
            this.cboFQDN.TextChanged += new EventHandler(this.CboFQDN_TextChanged);
            this.txtIpAddress.TextChanged += new EventHandler(this.TxtIpAddress_TextChanged);
            this.Runtime.Session[AppConfig.CustomDialog.cboFQDN_ShowMessagebox] = false.ToString();

            var FQDN_Item = Utility.GetFQDN;
            cboFQDN.Items.AddRange(FQDN_Item);
            cboFQDN.SelectedText = FQDN_Item[0].ToString();

            var IP = Utility.GetIPAddress(false);
            txtIpAddress.Text = IP[0].ToString();


            // Set all radio button event.
            this.setAllRadioButtonEvent(this.gpHostAddress);

            // Set default Checked radio.
            this.setGroupRadioButtonChange(this.gpHostAddress, Runtime.Session[AppConfig.CustomDialog.gpHostAddress_Checked]);
        }

        private void TxtIpAddress_TextChanged(object sender, EventArgs e)
        {
            this.Runtime.Session[AppConfig.CustomDialog.txtIpAddress] = this.txtIpAddress.Text;
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            // Reset Fully qualified domain name (FQDN) for do not show MessageBox.
            this.Runtime.Session[AppConfig.CustomDialog.cboFQDN_ShowMessagebox] = false.ToString();

            GoPrev();
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            // When radFQDN is checked and Session[cboFQDN_ShowMessagebox] is true then show the MessageBox.
            if ((this.radFQDN.Checked) && bool.Parse(this.Runtime.Session[AppConfig.CustomDialog.cboFQDN_ShowMessagebox]))
            {
                if (MessageBox.Show(this.Resources.GetString("MessageBox_FQDN_TextChange") ?? "Do you want to change the Fully qualified domain name (FQDN) or\nhost name?\nAn incorrect setting disables the system",
                    this.Resources.GetString("SetupHeader"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    this.Runtime.Session[AppConfig.CustomDialog.cboFQDN_ShowMessagebox] = false.ToString();
                    GoNext();
                }

                return;
            }

            GoNext();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        private void CboSecurityLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            var combo = sender as ComboBox;

            this.Runtime.Session[AppConfig.CustomDialog.cboSecurityLevel] =
                combo.SelectedValue.ToString();
        }

        private void CboFQDN_TextChanged(object sender, EventArgs e)
        {
            // Set the Session[cboFQDN_ShowMessagebox] parameter for show MessageBox when click BtnNext_Click.
            this.Runtime.Session[AppConfig.CustomDialog.cboFQDN_ShowMessagebox] = true.ToString();

            this.Runtime.Session[AppConfig.CustomDialog.cboFQDN] = cboFQDN.Text;
            this.Runtime.Session[AppConfig.CustomDialog.cboIpAddress] = cboFQDN.Text;
        }

        /// <summary>
        /// Change ComboBox Enabled property and save the radio button selection checked item name.
        /// </summary>
        /// <param name="sender">radio button</param>
        /// <param name="e">EventArgs</param>
        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            var radio = sender as RadioButton;

            if (radio.Name == "radFQDN")
            {
                this.cboFQDN.Enabled = radio.Checked;
            }

            // When click "radIpAddress" radioButton then reset the Session[cboFQDN_ShowMessagebox].
            if (radio.Name == "radIpAddress")
            {
                this.Runtime.Session[AppConfig.CustomDialog.cboFQDN_ShowMessagebox] = false.ToString();
            }

            if (radio.Checked)
            {
                this.Runtime.Session[AppConfig.CustomDialog.gpHostAddress_Checked] = radio.Name;
            }
        }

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        protected override void InitializeComponent()
        {
            picLogo = new PictureBox();
            pnlLine = new Panel();
            btnBack = new Button();
            btnNext = new Button();
            btnCancel = new Button();
            lblSecurityDescription = new Label();
            lblSecurityLevel = new Label();
            cboSecurityLevel = new ComboBox();
            gpHostAddress = new GroupBox();
            txtIpAddress = new TextBox();
            cboFQDN = new ComboBox();
            radIpAddress = new RadioButton();
            radFQDN = new RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.gpHostAddress.SuspendLayout();
            SuspendLayout();
            //
            // picLogo
            //
            picLogo.Image = Properties.Resources.BrandImage20190117;
            picLogo.Location = new System.Drawing.Point(0, 0);
            picLogo.Name = "picLogo";
            picLogo.Size = new System.Drawing.Size(125, 277);
            picLogo.TabIndex = 0;
            picLogo.TabStop = false;
            //
            // pnlLine
            //
            pnlLine.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            pnlLine.BorderStyle = BorderStyle.FixedSingle;
            pnlLine.Location = new System.Drawing.Point(0, 277);
            pnlLine.Name = "pnlLine";
            pnlLine.Size = new System.Drawing.Size(485, 1);
            pnlLine.TabIndex = 1;
            pnlLine.TabStop = true;
            //
            // btnBack
            //
            btnBack.Location = new System.Drawing.Point(226, 298);
            btnBack.Name = "btnBack";
            btnBack.Size = new System.Drawing.Size(75, 23);
            btnBack.TabIndex = 2;
            btnBack.Text = "< Back";
            btnBack.UseVisualStyleBackColor = true;
            //
            // btnNext
            //
            btnNext.Location = new System.Drawing.Point(307, 298);
            btnNext.Name = "btnNext";
            btnNext.Size = new System.Drawing.Size(75, 23);
            btnNext.TabIndex = 3;
            btnNext.Text = "Next >";
            btnNext.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            btnCancel.Location = new System.Drawing.Point(388, 298);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            //
            // lblSecurityDescription
            //
            lblSecurityDescription.Location = new System.Drawing.Point(143, 9);
            lblSecurityDescription.Name = "lblSecurityDescription";
            lblSecurityDescription.Size = new System.Drawing.Size(329, 70);
            lblSecurityDescription.TabIndex = 5;
            lblSecurityDescription.Text = "Select a security level and the host address used by the Apex Central communication module. Host address information will be used by Apex Central agents to locate the server.";
            //
            // lblSecurityLevel
            //
            lblSecurityLevel.AutoSize = true;
            lblSecurityLevel.Location = new System.Drawing.Point(143, 91);
            lblSecurityLevel.Name = "lblSecurityLevel";
            lblSecurityLevel.Size = new System.Drawing.Size(76, 13);
            lblSecurityLevel.TabIndex = 6;
            lblSecurityLevel.Text = "Security level :";
            //
            // cboSecurityLevel
            //
            cboSecurityLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            cboSecurityLevel.FormattingEnabled = true;
            cboSecurityLevel.Location = new System.Drawing.Point(261, 86);
            cboSecurityLevel.Name = "cboSecurityLevel";
            cboSecurityLevel.Size = new System.Drawing.Size(202, 21);
            cboSecurityLevel.TabIndex = 7;
            //
            // gpHostAddress
            //
            gpHostAddress.Controls.Add(txtIpAddress);
            gpHostAddress.Controls.Add(cboFQDN);
            gpHostAddress.Controls.Add(radIpAddress);
            gpHostAddress.Controls.Add(radFQDN);
            gpHostAddress.Location = new System.Drawing.Point(146, 132);
            gpHostAddress.Name = "gpHostAddress";
            gpHostAddress.Size = new System.Drawing.Size(317, 126);
            gpHostAddress.TabIndex = 8;
            gpHostAddress.TabStop = false;
            gpHostAddress.Text = "Host address";
            //
            // txtIpAddress
            //
            txtIpAddress.Location = new System.Drawing.Point(34, 92);
            txtIpAddress.Name = "txtIpAddress";
            txtIpAddress.ReadOnly = true;
            txtIpAddress.Size = new System.Drawing.Size(261, 20);
            txtIpAddress.TabIndex = 3;
            //
            // cboFQDN
            //
            cboFQDN.Enabled = false;
            cboFQDN.FormattingEnabled = true;
            cboFQDN.Location = new System.Drawing.Point(34, 42);
            cboFQDN.Name = "cboFQDN";
            cboFQDN.Size = new System.Drawing.Size(261, 21);
            cboFQDN.TabIndex = 2;
            //
            // radIpAddress
            //
            radIpAddress.AutoSize = true;
            radIpAddress.Checked = true;
            radIpAddress.Location = new System.Drawing.Point(19, 69);
            radIpAddress.Name = "radIpAddress";
            radIpAddress.Size = new System.Drawing.Size(75, 17);
            radIpAddress.TabIndex = 1;
            radIpAddress.TabStop = true;
            radIpAddress.Text = "&IP address";
            radIpAddress.UseVisualStyleBackColor = true;
            //
            // radFQDN
            //
            radFQDN.AutoSize = true;
            radFQDN.Location = new System.Drawing.Point(19, 19);
            radFQDN.Name = "radFQDN";
            radFQDN.Size = new System.Drawing.Size(257, 17);
            radFQDN.TabIndex = 0;
            radFQDN.Text = "&Fully qualified domain name (FQDN) or host name";
            radFQDN.UseVisualStyleBackColor = true;
            //
            // SecurityLevelDialog
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Inherit;
            ClientSize = new System.Drawing.Size(484, 341);
            Controls.Add(gpHostAddress);
            Controls.Add(cboSecurityLevel);
            Controls.Add(lblSecurityLevel);
            Controls.Add(lblSecurityDescription);
            Controls.Add(btnCancel);
            Controls.Add(btnNext);
            Controls.Add(btnBack);
            Controls.Add(pnlLine);
            Controls.Add(picLogo);
            Name = "SecurityLevelDialog";
            Text = "Select Security Level and Host Address";
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.gpHostAddress.ResumeLayout(false);
            this.gpHostAddress.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
