/*
 * Runs the installer's database page: the user picks between installing a local SQL Express or
 * using an existing SQL server, chooses an authentication mode and enters credentials and a
 * database name. Every field and radio choice is mirrored into Runtime.Session as it changes, so
 * leaving and reopening the page restores the previous input. The Next handler validates only
 * those session values, tests the connection for an existing server, and asks for confirmation
 * before advancing. Radio buttons are wired by reflection: a group handler records the choice,
 * then dispatches to a per-button handler that enables or disables the related text boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using RenmeNo.Configs;
using System.Reflection;
using MainInstallerMBA.Common;

namespace MainInstallerMBA.CustomDialogs
{
    public partial class DatabaseDialog : BaseDialog
    {
        public DatabaseDialog(AppRuntime mRuntime, BootstrapperApplication mBootstrap, UIShell mShell) : base(mRuntime, mBootstrap, mShell)
        {
            // In a silent run the page advances at once and returns, so no events are wired and no
            // strings are localized.
            if (BootstrapperApp.Command.Display == Display.None)
            {
                GoNext();
                return;
            }
            this.Load += DatabaseDialog_Load;
            this.btnBack.Click += BtnBack_Click;
            this.btnNext.Click += BtnNext_Click;
            this.btnCancel.Click += BtnCancel_Click;

            SetLocalizedStrings();
        }

        /// <summary>
        /// Binds one handler, found by its name, to every radio button inside the given container.
        /// A private instance method whose name is built from the container's name must exist, for
        /// example "gpSqlAutheniation" becomes "GpSqlAutheniation_CheckedChanged".
        /// </summary>
        private void setAllRadioButtonEvent(Control where)
        {
            // From "pnlSqlServer" to "PnlSqlServer_CheckedChanged"
            string functionName = where.Name;
            functionName = functionName.Remove(1).ToUpper() + functionName.Substring(1) + "_CheckedChanged";
            var method = this.GetType().GetMethod(functionName, BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (Control radioButton in where.Controls)
            {
                Type type = radioButton.GetType();
                // The type name must match exactly, so labels, text boxes and any RadioButton
                // subclass are skipped.
                if (type.Name != "RadioButton") continue;
                var evnt = type.GetEvent("CheckedChanged");
                Delegate handler = Delegate.CreateDelegate(evnt.EventHandlerType, this, method);
                evnt.AddEventHandler(radioButton, handler);
            }
        }

        /// <summary>
        /// Checks the first radio button whose Name equals Target; the others in the same container
        /// uncheck automatically. A null or unmatched Target leaves the current choice unchanged.
        /// </summary>
        private void setGroupRadioButtonChange(Control where, string Target)
        {
            foreach (Control radioButton in where.Controls)
            {
                if (radioButton.GetType().Name != "RadioButton") continue;
                if ((radioButton as RadioButton).Name == Target)
                {
                    (radioButton as RadioButton).Checked = true;
                    break;
                }
            }
        }


        /// <summary>
        /// Shared dispatcher called from the group handlers. It turns the sender's name into a
        /// per-button handler name, e.g. "radSqlServer" into "RadSqlServer_CheckedChanged", and
        /// invokes it on target. Buttons without such a method, such as radSqlAccount
        /// ("RadSqlAccount_CheckedChanged" does not exist), are skipped silently.
        /// </summary>
        private Action<object, object, EventArgs> delegateEvent = (target, sender, e) =>
        {
            var radioButton = sender as RadioButton;
            string functionName = radioButton.Name;
            functionName = functionName.Remove(1).ToUpper() + functionName.Substring(1) + "_CheckedChanged";
            var method = target.GetType().GetMethod(functionName, BindingFlags.Instance | BindingFlags.NonPublic);
            
            if (method != null) 
            {
                method.Invoke(target, new[] { sender, e});
            }
        };

        /// <summary>
        /// Overwrites the designer text with localized resource strings, keyed mostly by control
        /// name.
        /// </summary>
        private void SetLocalizedStrings()
        {
            this.Text = Resources.GetString("SetupHeader");
            this.btnNext.Text = Resources.GetString("btnNext");
            this.btnCancel.Text = Resources.GetString("btnCancel");
            this.btnBack.Text = Resources.GetString("btnBack");
            this.lblDatabaseDescription.Text = Resources.GetString("lblDatabaseDescription");
            this.radSqlExpress.Text = Resources.GetString("radSqlExpress");
            this.radSqlServer.Text = Resources.GetString("radSqlServer");
            this.lblSqlServerSample.Text = Resources.GetString("lblSqlServerSample");
            this.radSqlAccount.Text = Resources.GetString("radSqlAccount");
            this.radWindowsAccount.Text = Resources.GetString("radWindowsAccount");
            this.lblSqlName.Text = Resources.GetString("lblSqlName");
            this.lblSqlPassword.Text = Resources.GetString("lblSqlPassword");
            this.gpDbName.Text = Resources.GetString("gpDbName");
            this.gpSqlAutheniation.Text = Resources.GetString("gpSqlAutheniation");
            this.lblDbName.Text = Resources.GetString("lblDbName");
        }

        void DatabaseDialog_Load(object sender, EventArgs e)
        {
            // The instance lookup logs through the bootstrapper engine and runs before the form is
            // filled; its result decides below whether the SQL Express option stays available.
            var instances = Utility.FindAllLocalSqlServerInstances((msg) => { BootstrapperApp.Engine.Log(LogLevel.Standard, msg); });

            // Fields are filled from the session before the TextChanged handlers are attached, so
            // this restore does not write back into the session.
            txrSqlServer.Text = Runtime.Session[AppConfig.CustomDialog.txrSqlServer];
            txtSqlName.Text = Runtime.Session[AppConfig.CustomDialog.txtSqlName];
            txtSqlPassword.Text = Runtime.Session[AppConfig.CustomDialog.txtSqlPassword];
            txtDbName.Text = Runtime.Session[AppConfig.CustomDialog.txtDbName];

            this.txrSqlServer.TextChanged += TxrSqlServer_TextChanged;
            this.txtSqlName.TextChanged += TxtSqlName_TextChanged;
            this.txtSqlPassword.TextChanged += TxtSqlPassword_TextChanged;
            this.txtDbName.TextChanged += TxtDbName_TextChanged;

            // Radio handlers are attached before the saved choices are restored, so restoring a
            // choice also runs the enable/disable logic and records the choice again.
            setAllRadioButtonEvent(pnlSqlServer);
            setAllRadioButtonEvent(gpSqlAutheniation);

            setGroupRadioButtonChange(pnlSqlServer, Runtime.Session[AppConfig.CustomDialog.pnlSqlServer]);
            setGroupRadioButtonChange(gpSqlAutheniation, Runtime.Session[AppConfig.CustomDialog.gpSqlAutheniation]);

            // CanInstallSQLExpress is true only when no instance has a non-empty name, and a null
            // list counts the same. Clearing the server box here also clears the session value,
            // because its TextChanged handler is already attached.
            if (instances == null || CanInstallSQLExpress(instances))
            {
                radSqlExpress.Select();
                txrSqlServer.Text = string.Empty;
            }
            else
            {
                // With a named instance present, the Express option is disabled and the
                // existing-server option is selected instead.
                radSqlExpress.Enabled = false;
                radSqlServer.Select();
            }
        }

        void BtnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        void BtnNext_Click(object sender, EventArgs e)
        {
            // All three buttons stay disabled while validation and any connection test run. Every
            // path that does not reach GoNext turns them back on.
            this.btnNext.Enabled = false;
            this.btnBack.Enabled = false;
            this.btnCancel.Enabled = false;

            Boolean status;
            status = true;

            try
            {
                // Shows an error box. The text comes from the resource key when that key resolves
                // to a non-empty string, formatted with msgParam when parameters are given;
                // otherwise defaultStr is shown. For example, a failed connection passes two
                // values that fill {0} and {1}.
                Action<string, string[], string> ErrMessageDialog = (rmStr, msgParam, defaultStr) =>
                {
                    string msgContent; 
                    if (!String.IsNullOrEmpty(Resources.GetString(rmStr)))
                    {
                        if (msgParam == null || msgParam.Length == 0)
                            msgContent = Resources.GetString(rmStr);
                        else
                            msgContent = string.Format(Resources.GetString(rmStr), msgParam.Select(x => x.ToString()).ToArray()); 
                    }
                    else
                        msgContent = defaultStr;

                    System.Windows.Forms.MessageBox.Show(
                        msgContent,
                        Resources.GetString("SetupHeader"),
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                };

                // Validation reads the session, not the text boxes, and relies on the TextChanged
                // handlers having kept the two in step. The Express branch checks the fields, the
                // name format and the password complexity, but tests no connection, since the
                // server does not exist yet.
                if (radSqlExpress.Checked)
                {
                    if (String.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtDbName]) ||
                        String.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtSqlName]) ||
                        String.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtSqlPassword]))
                    {
                        status = false;
                        ErrMessageDialog("ErrMsg_EmptyConnectionInfo", null,
                            "SQL Server, Database name, account or password should not be empty.");
                    }
                    // Check the format of DB name
                    else if (!Utility.CheckDBNameFormat(Runtime.Session[AppConfig.CustomDialog.txtDbName].ToString()))
                    {
                        status = false;
                        ErrMessageDialog("ErrMsg_DBInfo_Invalid_DBName_Text", null,
                            "The length of database name should not exceeds 128 characters.");
                        
                    }
                    else if (!Utility.CheckSQLPasswordComplexity(Runtime.Session[AppConfig.CustomDialog.txtSqlPassword], 
                        Runtime.Session[AppConfig.CustomDialog.txtSqlName]))
                    {
                        status = false;
                        ErrMessageDialog("ErrMsg_DBInfo_Invalid_Password_Text", null,
                            "Invalid password. The password must be between 8 to 128 characters in length, contain a mixture of alphanumeric " +
                            "and special characters, and not contain the user name. Type a valid password and try again.");
                    }
                }
                else if (radSqlServer.Checked)
                {
                    // An existing server also needs a server name, and it passes on to a live
                    // connection test instead of the password complexity check.
                    if (String.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txrSqlServer]) ||
                        String.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtDbName]) ||
                        String.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtSqlName]) ||
                        String.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtSqlPassword]))
                    {
                        status = false;
                        ErrMessageDialog("ErrMsg_EmptyConnectionInfo", null,
                            "SQL Server, Database name, account or password should not be empty.");
                    }
                    // Check the format of DB name
                    else if (!Utility.CheckDBNameFormat(Runtime.Session[AppConfig.CustomDialog.txtDbName].ToString()))
                    {
                        status = false;
                        ErrMessageDialog("ErrMsg_DBInfo_Invalid_DBName_Text", null,
                            "The length of database name should not exceeds 128 characters.");

                    }
                    else
                    {
                        // Test connection
                        var test = Utility.TestSQLConnection(Runtime.Session[AppConfig.CustomDialog.txrSqlServer], Runtime.Session[AppConfig.CustomDialog.txtDbName],
                            Runtime.Session[AppConfig.CustomDialog.txtSqlName], Runtime.Session[AppConfig.CustomDialog.txtSqlPassword], radSqlAccount.Checked == false,
                            (msg) => { BootstrapperApp.Engine.Log(LogLevel.Standard, msg); });

                        if (test.Item1 == false)
                        {
                            status = false;
                            ErrMessageDialog("ErrMsg_DBInfo_Test_Connection_Fail_Text", new[] { test.Item5.ToString(), test.Item6 },
                                "DataBase Connection Fail!");
                        }
                        // Check SQLDB version is supported with latest Apex Central.
                        else if (!Utility.IsSupportSQLServerVersion(test.Item2, 10.0))
                        {
                            status = false;
                            ErrMessageDialog("ErrMsg_DBInfo_Not_Support_Version_Text", null,
                                "The version of the specified SQL server is not supported. " + 
                                "Apex Central can only be installed with SQL Server 2008 or above."); 
                        }
                        // Check database exists
                        else if (test.Item3 == false)
                        {
                            // A missing or non-empty database is not an error: the user is asked,
                            // and only an answer other than Yes blocks the step.
                            if (MessageBox.Show(
                                Resources.GetString("InfoMsg_DBInfo_Database_Not_Exist_Text"),
                                Resources.GetString("SetupHeader"),
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) != DialogResult.Yes)
                                status = false;
                        }
                        // Check database empty
                        else if (test.Item3 == true && test.Item4 == false)
                        {
                            if (MessageBox.Show(
                                Resources.GetString("InfoMsg_DBInfo_Database_Not_Empty_Text"),
                                Resources.GetString("SetupHeader"),
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) != DialogResult.Yes)
                                status = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged at Error level and its full text is shown, then the page
                // stays open with its buttons re-enabled.
                BootstrapperApp.Engine.Log(LogLevel.Error, string.Format("Exception = {0}", ex.ToString()));
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                status = false;
            }
            
            if (status)
            {
                // Windows authentication needs one more Yes/No confirmation before advancing.
                // Declining re-enables the buttons like a failed check.
                if (radSqlAccount.Checked == false)
                {
                    if (MessageBox.Show(
                        Resources.GetString("InfoMsg_AddPrivilege"),
                        Resources.GetString("SetupHeader"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question
                        ) == System.Windows.Forms.DialogResult.Yes)
                        GoNext();
                    else
                    {
                        this.btnNext.Enabled = true;
                        this.btnCancel.Enabled = true;
                        this.btnBack.Enabled = true;
                    }
                }
                else
                    GoNext();
            }
            else
            {
                this.btnNext.Enabled = true;
                this.btnCancel.Enabled = true;
                this.btnBack.Enabled = true;
            }
           
        }

        void BtnBack_Click(object sender, EventArgs e)
        {
            GoPrev();
        }

        /// <summary>
        /// Each TextChanged handler copies its box into its session key, so the session always
        /// holds the latest typed value.
        /// </summary>
        void TxrSqlServer_TextChanged(object sender, EventArgs e)
        {
            Runtime.Session[AppConfig.CustomDialog.txrSqlServer] = (sender as TextBox).Text;
        }

        void TxtSqlName_TextChanged(object sender, EventArgs e)
        {
            Runtime.Session[AppConfig.CustomDialog.txtSqlName] = (sender as TextBox).Text;
        }

        void TxtSqlPassword_TextChanged(object sender, EventArgs e)
        {
            Runtime.Session[AppConfig.CustomDialog.txtSqlPassword] = (sender as TextBox).Text;
        }

        void TxtDbName_TextChanged(object sender, EventArgs e)
        {
            Runtime.Session[AppConfig.CustomDialog.txtDbName] = (sender as TextBox).Text;
        }

        /// <summary>
        /// Runs for every radio button in the server panel, on both check and uncheck. The
        /// per-button handler is always dispatched, but only the newly checked button's name is
        /// stored, so the session ends up holding the selected button.
        /// </summary>
        private void PnlSqlServer_CheckedChanged(object sender, EventArgs e)
        {
            var radioButton = sender as RadioButton;
            delegateEvent(this, sender, e);
            if(radioButton.Checked)
                Runtime.Session[AppConfig.CustomDialog.pnlSqlServer] = radioButton.Name;
        }

        /// <summary>
        /// Same pattern for the authentication group. The stored name is what
        /// setGroupRadioButtonChange matches on the next load.
        /// </summary>
        private void GpSqlAutheniation_CheckedChanged(object sender, EventArgs e)
        {
            var radioButton = sender as RadioButton;
            delegateEvent(this, sender, e);
            if (radioButton.Checked)
                Runtime.Session[AppConfig.CustomDialog.gpSqlAutheniation] = radioButton.Name;
        }

        /// <summary>
        /// Acts only on becoming checked. The server box is cleared and locked because Express
        /// needs no server address. Under SQL authentication the user name is forced to "sa" and
        /// locked; that assignment also updates the session through TxtSqlName_TextChanged.
        /// </summary>
        private void RadSqlExpress_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as RadioButton).Checked)
            {
                txrSqlServer.Enabled = false;
                txrSqlServer.Text = string.Empty;
                txrSqlServer.ReadOnly = true;

                if (radSqlAccount.Checked == true)
                {
                    txtSqlName.Text = "sa";
                    txtSqlName.ReadOnly = true;
                    txtSqlName.Enabled = false;
                }
                else
                {
                    txtSqlName.ReadOnly = false;
                    txtSqlName.Enabled = true;
                }
            }
        }

        private void RadSqlServer_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as RadioButton).Checked)
            {
                // The server box is unlocked, and if it is empty it is given a default local
                // instance, written both to the box and to the session.
                txrSqlServer.Enabled = true;
                txrSqlServer.ReadOnly = false;

                if (string.IsNullOrEmpty(txrSqlServer.Text))
                {
                    txrSqlServer.Text =
                        Runtime.Session[AppConfig.CustomDialog.txrSqlServer] = @"(local)\SQLEXPRESS";
                }

                // Any user name can be typed against an existing server, whatever the
                // authentication mode.
                txtSqlName.ReadOnly = false;
                txtSqlName.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on both check and uncheck. Unchecked means SQL authentication was chosen, and under
        /// Express that restores the locked "sa" user name; under an existing server the name stays
        /// editable.
        /// </summary>
        private void RadWindowsAccount_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as RadioButton).Checked)
            {
                txtSqlName.ReadOnly = false;
                txtSqlName.Enabled = true;
            }
            else
            {
                if (radSqlExpress.Checked)
                {
                    txtSqlName.Text = "sa";
                    txtSqlName.ReadOnly = true;
                    txtSqlName.Enabled = false;
                }
            }
        }



        /// <summary>
        /// Returns true when no found instance has a non-empty name. For example, an empty list
        /// gives true, and a list with one instance named "SQLEXPRESS" gives false.
        /// </summary>
        private bool CanInstallSQLExpress(List<MainInstallerMBA.Modules.SQLServerInfo> instances)
        {
            return !instances.Any(server => !String.IsNullOrEmpty(server.Name));
        }

    }
}
