/*
 * Presents the installer page that asks for a product activation key, checks the key's format, and
 * then verifies and activates it through the license wrapper. In a silent run with no display, the
 * constructor checks the key already stored in the session and either moves on or exits, without
 * showing anything. Otherwise it wires the button and text box handlers. The text box and the
 * check-mark picture share state through Runtime.Session: each edit stores the key and whether it
 * was valid, and Next advances only while the check mark is visible.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using RenmeNo.Configs;
using System.Text.RegularExpressions;
using MainInstallerMBA.Properties;


namespace MainInstallerMBA.CustomDialogs
{
    /// <summary>
    /// User Control that contains "Activation" setup page to collect user's activation key
    /// </summary>
    public class ActivationDialog : BaseDialog
    {
        #region Class Variable
        private System.ComponentModel.IContainer components;
        private PictureBox picLogo;
        private Panel pnlLine;
        private Label lblActivationDescription;
        private TextBox txtActivationKey;
        private Label lblActivationSample;
        private PictureBox picActivationKeyOK;
        private Button btnBack;
        private Button btnNext;
        private Button btnCancel;
        private Label lblOnlineMemo;
        private Label lblOnlineTilte;
        private LinkLabel lblOnlineDescription;
        #endregion

        #region Constructors
        /// <summary>
        /// The ActivationDialog Constructor.
        /// </summary>
        public ActivationDialog(AppRuntime mRuntime, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication mBootstrap, UIShell mShell)
            : base(mRuntime, mBootstrap, mShell)
        {
            // The base constructor has already run InitializeComponent, so the controls used below
            // exist here. In a silent run the page is never shown and decides at once from the key
            // stored in the session.
            if (BootstrapperApp.Command.Display == Display.None)
            {
                // The key comes straight from the session, and IsActivationKeyValid calls Replace
                // on it, so the session must hold a non-null string here.
                if (IsActivationKeyValid(Runtime.Session[AppConfig.CustomDialog.txtActivationKey]))
                {
                    GoNext();
                }
                else
                {
                    BootstrapperApp.Engine.Log(LogLevel.Error, Resources.GetString("ErrMsg_InvalidActivationKey_text"));
                    // Sets the shared runtime state to -4 before Exit hands control back to the
                    // shell.
                    Runtime.State = -4;
                    Exit();
                }
            }
            else
            {
                // Handlers are attached only in the interactive case. The text box handlers are
                // added later, in Load.
                this.Load += ActivationDialog_Load;
                btnBack.Click += BtnBack_Click;
                btnNext.Click += BtnNext_Click;
                btnCancel.Click += BtnCancel_Click;
                lblOnlineDescription.LinkClicked += LblOnlineDescription_LinkClicked;

                // Runs before Load and fills the key box with the placeholder, which Load may then
                // replace with a stored key.
                SetLocalizedStrings();
            }

        }

        private void LblOnlineDescription_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the localized link string with the system's default handler, such as the
            // default browser for a URL.
            Process.Start(Resources.GetString("lblOnlineDescription_Link"));

        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Handle "Load" event.
        /// </summary>
        void ActivationDialog_Load(object sender, EventArgs e)
        {
            btnNext.Focus();
            // A key saved earlier in the session replaces the placeholder set in
            // SetLocalizedStrings. With no saved key, the placeholder stays and is greyed.
            if (!string.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtActivationKey]))
            {
                txtActivationKey.Text = Runtime.Session[AppConfig.CustomDialog.txtActivationKey];
            }
            else
            {
                txtActivationKey.ForeColor = System.Drawing.Color.Gray;
            }

            // Restores the check mark from the stored validity flag instead of running activation
            // again. Boolean.Parse needs the session to hold "True" or "False" and throws on
            // anything else.
            picActivationKeyOK.Visible = Boolean.Parse(Runtime.Session[AppConfig.CustomDialog.picActivationKeyOK]);

            // These handlers are attached last so that the text set above does not fire
            // TextChanged, which would overwrite the session key with the placeholder and run
            // activation.
            txtActivationKey.TextChanged += TxtActivationKey_TextChanged;
            txtActivationKey.Leave += this.TxtActivationKey_Leave;
            txtActivationKey.Enter += this.TxtActivationKey_Enter;
        }

        /// <summary>
        /// Changes the text and tooltips in this dialog
        /// </summary>
        private void SetLocalizedStrings()
        {
            this.Text = Resources.GetString("SetupHeader");
            txtActivationKey.Text = Resources.GetString("txtActivationKey_Placeholder");
            btnBack.Text = Resources.GetString("btnBack");
            btnCancel.Text = Resources.GetString("btnCancel");
            btnNext.Text = Resources.GetString("btnNext");
            lblActivationDescription.Text = Resources.GetString("lblActivationDescription");
            lblOnlineTilte.Text = Resources.GetString("lblOnlineTilte");
            lblOnlineDescription.Text = Resources.GetString("lblOnlineDescription");

            //Start Linklabel Style
            lblOnlineDescription.LinkArea = new LinkArea(Convert.ToInt32(Resources.GetString("lblOnlineDescription_Link_Area_Start")), Convert.ToInt32(Resources.GetString("lblOnlineDescription_Link_Area_Length")));
            //End Linklabel Style
            lblOnlineMemo.Text = Resources.GetString("lblOnlineMemo");
        }

        /// <summary>
        /// Handle the "Enter" event of txtActivationKey.
        /// </summary>
        void TxtActivationKey_Enter(object sender, EventArgs e)
        {
            // Clears the greyed placeholder when the user enters the box and leaves a real key
            // untouched. Setting Text here fires TextChanged, which stores an empty key and hides
            // the check mark.
            if (txtActivationKey.Text == "" || txtActivationKey.Text == Resources.GetString("txtActivationKey_Placeholder"))
            {
                txtActivationKey.Text = "";
                txtActivationKey.ForeColor = System.Drawing.Color.Black;
            }

        }

        /// <summary>
        /// Handle the "Leave" event of txtActivationKey.
        /// </summary>
        void TxtActivationKey_Leave(object sender, EventArgs e)
        {
            // An empty box gets the grey placeholder back, and any other text is shown in black.
            if (txtActivationKey.Text == "" || txtActivationKey.Text == Resources.GetString("txtActivationKey_Placeholder"))
            {
                txtActivationKey.Text = Resources.GetString("txtActivationKey_Placeholder");
                txtActivationKey.ForeColor = System.Drawing.Color.Gray;
            }
            else
            {
                txtActivationKey.ForeColor = System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// Handle "Go Back" button event.
        /// </summary>
        void BtnBack_Click(object sender, EventArgs e)
        {
            GoPrev();
        }

        /// <summary>
        /// Handle "Go Next" button event.
        /// </summary>
        void BtnNext_Click(object sender, EventArgs e)
        {
            // The check mark's visibility serves as the validity flag. TextChanged sets it and
            // Load restores it, so Next does not validate again.
            if (picActivationKeyOK.Visible)
            {
                GoNext();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(Resources.GetString("ErrMsg_InvalidActivationKey_text"),
                                    Resources.GetString("SetupHeader"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handle "Cancel" button event.
        /// </summary>
        void BtnCancel_Click(object sender, EventArgs e)
        {
            Cancel();



        }

        /// <summary>
        /// Handle the "TextChanged" event of txtActivationKey.
        /// </summary>
        void TxtActivationKey_TextChanged(object sender, EventArgs e)
        {

            // Every text change is saved and validated, including the ones made by the Enter and
            // Leave handlers.
            string activationkey = ((TextBox)sender).Text;

            // Save the user entered value to the property.
            Runtime.Session[AppConfig.CustomDialog.txtActivationKey] = activationkey;
            // Update the user interface
            picActivationKeyOK.Visible = IsActivationKeyValid(activationkey);
            // Save the display setting to RuntimeSession
            Runtime.Session[AppConfig.CustomDialog.picActivationKeyOK] = picActivationKeyOK.Visible.ToString();

        }

        /// <summary>
        /// Cheap local checks run first, so the license wrapper is reached only for well-formed
        /// keys. For example, AB-CDEF-12345-12345-12345-12345-12345 loses its six dashes and keeps
        /// 2 + 4 + 5 × 5 = 31 characters. The &amp;&amp; runs ActivateProduct only when
        /// isCalledorMainServiceAcCode accepts the code, passing version, build number and
        /// languages from the session; a return of 0 counts as success.
        /// </summary>
        private bool IsActivationKeyValid(string acKey)
        {
            // The wrapper is pointed at the installer's base directory and is created on every
            // call, even when the key then fails the format checks.
            var lic = new TM_PR_Wrapper
            {
                m_strCMRootFolder = AppDomain.CurrentDomain.BaseDirectory
            };

            // Keys have the format: XX-YYYY-ZZZZZ-ZZZZZ-ZZZZZ-ZZZZZ-ZZZZZ
            // Replace - with empty string and check that 31 characters remain.
            if (acKey.Replace("-", "").Length == 31)
            {
                // Regex to validate the Product key
                if (Regex.IsMatch(acKey, @"^[a-zA-Z0-9]{2}-[a-zA-Z0-9]{4}-([a-zA-Z0-9]{5}-){4}[a-zA-Z0-9]{5}$"))
                {
                    // Next verify the activation code using LicenseManagement dll.
                    return lic.isCalledorMainServiceAcCode(acKey, false) && lic.ActivateProduct(acKey, Runtime.Session[AppConfig.Bootstrapper.Version], Runtime.Session[AppConfig.Bootstrapper.Build_Number], Runtime.Session[AppConfig.Bootstrapper.Languages], true) == 0;
                }
                else
                {
                    // Ends here for 31 usable characters in the wrong grouping, such as 31
                    // characters with no dashes at all.
                    return false;
                }
            }
            else
            {
                // Too few or too many characters remain once the dashes are stripped.
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Releases the designer container when one exists, then disposes the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Called from the BaseDialog constructor, so every control here exists before the
        /// ActivationDialog constructor body wires its events. Layout and image initialization are
        /// suspended while the resx resources apply positions and text, and resumed at the end.
        /// </summary>
        protected override void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationDialog));
            pnlLine = new Panel();
            lblActivationDescription = new Label();
            txtActivationKey = new TextBox();
            lblActivationSample = new Label();
            btnBack = new Button();
            btnNext = new Button();
            btnCancel = new Button();
            picActivationKeyOK = new PictureBox();
            picLogo = new PictureBox();
            lblOnlineMemo = new Label();
            lblOnlineTilte = new Label();
            lblOnlineDescription = new LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.picActivationKeyOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlLine
            // 
            resources.ApplyResources(this.pnlLine, "pnlLine");
            this.pnlLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLine.Name = "pnlLine";
            // 
            // lblActivationDescription
            // 
            resources.ApplyResources(this.lblActivationDescription, "lblActivationDescription");
            this.lblActivationDescription.Name = "lblActivationDescription";
            
            // 
            // txtActivationKey
            // 
            resources.ApplyResources(this.txtActivationKey, "txtActivationKey");
            this.txtActivationKey.Name = "txtActivationKey";
            // 
            // lblActivationSample
            // 
            resources.ApplyResources(this.lblActivationSample, "lblActivationSample");
            this.lblActivationSample.Name = "lblActivationSample";
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // picActivationKeyOK
            // 
            this.picActivationKeyOK.Image = Properties.Resources.ico_check20190117;
            resources.ApplyResources(this.picActivationKeyOK, "picActivationKeyOK");
            this.picActivationKeyOK.Name = "picActivationKeyOK";
            this.picActivationKeyOK.TabStop = false;
            // 
            // picLogo
            // 
            this.picLogo.Image = Properties.Resources.BrandImage20190117;
            resources.ApplyResources(this.picLogo, "picLogo");
            this.picLogo.Name = "picLogo";
            this.picLogo.TabStop = false;
            // 
            // lblOnlineMemo
            // 
            resources.ApplyResources(this.lblOnlineMemo, "lblOnlineMemo");
            this.lblOnlineMemo.Name = "lblOnlineMemo";
            // 
            // lblOnlineTilte
            // 
            resources.ApplyResources(this.lblOnlineTilte, "lblOnlineTilte");
            this.lblOnlineTilte.Name = "lblOnlineTilte";
            // 
            // lblOnlineDescription
            // 
            resources.ApplyResources(this.lblOnlineDescription, "lblOnlineDescription");
            this.lblOnlineDescription.Name = "lblOnlineDescription";
            this.lblOnlineDescription.TabStop = true;
            this.lblOnlineDescription.UseCompatibleTextRendering = true;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.lblOnlineDescription);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.lblOnlineMemo);
            this.Controls.Add(this.lblOnlineTilte);
            this.Controls.Add(this.picActivationKeyOK);
            this.Controls.Add(this.lblActivationSample);
            this.Controls.Add(this.txtActivationKey);
            this.Controls.Add(this.lblActivationDescription);
            this.Controls.Add(this.pnlLine);
            this.Controls.Add(this.picLogo);
            this.Name = "ActivationDialog";
            ((System.ComponentModel.ISupportInitialize)(this.picActivationKeyOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
