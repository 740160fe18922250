/*
 * Collects the root account details (user ID, full name, password with confirmation, email) for
 * the installer, with `Runtime.Session` as the shared store behind every field. In silent mode the
 * constructor validates values already in the session, then either advances or logs the error,
 * sets an invalid-user-info state and exits. Interactive mode fills the text boxes from the
 * session and writes each edit back through `TextChanged` handlers. Next then validates the
 * session values rather than the controls, so those handlers must stay wired for validation to see
 * what the user typed.
 */
using System;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using RenmeNo.Enums;
using RenmeNo.Configs;
using MainInstallerMBA.Common;

namespace MainInstallerMBA.CustomDialogs
{
    public partial class UserDialog : BaseDialog
    {
        /// <summary>
        /// The base constructor runs first, so `BootstrapperApp`, `Runtime` and the designer
        /// controls exist before the display mode is checked.
        /// </summary>
        public UserDialog(AppRuntime mRuntime, BootstrapperApplication mBootstrap, UIShell mShell)
            :base(mRuntime, mBootstrap, mShell)
        {
            // With no UI to show, this dialog only checks the session values that earlier steps
            // supplied and never waits for input.
            if(BootstrapperApp.Command.Display == Display.None)
            {
                UserInfoValidateResult mValidateRet = ValidateUserInfoSettings();
                string mLogText = string.Empty;
                if (mValidateRet == UserInfoValidateResult.SUCCESS)
                {
                    // Returning here skips the event wiring and localization below, because the
                    // dialog is passed through without being used interactively.
                    GoNext();
                    return;
                }
                else
                {
                    // Each failure result is mapped to the same resource text that `BtnNext_Click`
                    // shows in a message box, so silent and interactive runs report the same
                    // wording.
                    if(mValidateRet == UserInfoValidateResult.MissingFields)
                    {  
                        mLogText = Resources.GetString("ErrMsg_UserInfo_Missing_Fields_Text");
                    }
                    else if (mValidateRet == UserInfoValidateResult.InvalidRootID)
                    {
                        mLogText = Resources.GetString("ErrMsg_UserInfo_Invalid_UserID_Text");
                    }
                    else if (mValidateRet == UserInfoValidateResult.InvalidRootName)
                    {
                        mLogText = Resources.GetString("ErrMsg_UserInfo_Invalid_UserName_Text");
                    }
                    else if (mValidateRet == UserInfoValidateResult.InvalidRootPwd)
                    {
                        mLogText = Resources.GetString("ErrMsg_UserInfo_Invalid_UserPwd_Text");
                    }
                    else if (mValidateRet == UserInfoValidateResult.InvalidRootPwdCombination)
                    {
                        mLogText = Resources.GetString("ErrMsg_UserInfo_Inconsistent_UserPwd_Text");
                    }
                    else if (mValidateRet == UserInfoValidateResult.InvalidRootEmail)
                    {
                        mLogText = Resources.GetString("ErrMsg_UserInfo_Invalid_UserMail_Text");
                    }

                    // The error is logged before `Runtime.State` is set and `Exit` is called, so
                    // the log records why the install stopped.
                    BootstrapperApp.Engine.Log(LogLevel.Error, mLogText);
                    Runtime.State = (int)ActionState.InvalidUserInfo;
                    Exit();
                    return;
                }             
            }
            // These handlers are attached only on the interactive path; the silent path has
            // already returned above.
            Load += new EventHandler(UserDialog_Load);
            btnBack.Click += new EventHandler(BtnBack_Click);
            btnNext.Click += new EventHandler(BtnNext_Click);
            btnCancel.Click += new EventHandler(BtnCancel_Click);
            SetLocalizedStrings();
        }

        /// <summary>
        /// Replaces the designer's fixed English captions with resource strings, which also sets
        /// the window title to the `SetupHeader` text.
        /// </summary>
        private void SetLocalizedStrings()
        {
            ///設定標題
            this.Text = Resources.GetString("SetupHeader");
            ///設定按鈕
            btnBack.Text = Resources.GetString("btnBack");
            btnNext.Text = Resources.GetString("btnNext");
            btnCancel.Text = Resources.GetString("btnCancel");

            ///設定 Label UI
            lblUserAccountDescription.Text = Resources.GetString("lblUserAccountDescription");
            lblUserID.Text = Resources.GetString("lblUserID");
            lblPasswordConfirm.Text = Resources.GetString("lblPasswordConfirm");
            lblPassword.Text = Resources.GetString("lblPassword");
            lblFullName.Text = Resources.GetString("lblFullName");
            lblEmailAddress.Text = Resources.GetString("lblEmailAddress");
        }

        /// <summary>
        /// Runs when the form loads and restores values kept in the session, so moving back to this
        /// dialog and forward again shows earlier input.
        /// </summary>
        private void UserDialog_Load(object sender, EventArgs e)
        {
            ///會有單例問題，需要透過 AppRuntime 收集參數
            txtUserID.Text = Runtime.Session[AppConfig.CustomDialog.txtUserID];
            txtFullName.Text = Runtime.Session[AppConfig.CustomDialog.txtFullName];
            txtPassword.Text = Runtime.Session[AppConfig.CustomDialog.txtPassword];
            txtPasswordConfirm.Text = Runtime.Session[AppConfig.CustomDialog.txtPasswordConfirm];
            txtEmailAddress.Text = Runtime.Session[AppConfig.CustomDialog.txtEmailAddress];
            // `TextChanged` is subscribed only after the initial fill, so loading the stored
            // values does not trigger writes back into the session.
            txtUserID.TextChanged += new EventHandler(TxtUserID_TextChanged);
            txtFullName.TextChanged += new EventHandler(TxtFullName_TextChanged);
            txtPassword.TextChanged += new EventHandler(TxtPassword_TextChanged);
            txtPasswordConfirm.TextChanged += new EventHandler(TxtPasswordConfirm_TextChanged);
            txtEmailAddress.TextChanged += new EventHandler(TxtEmailAddress_TextChanged);
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            GoPrev();
        }

        /// <summary>
        /// Validates the session, not the text boxes, and relies on the `TextChanged` handlers
        /// having copied every edit there; the first failing check shows its message and keeps the
        /// dialog open.
        /// </summary>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            UserInfoValidateResult mValidateRet = ValidateUserInfoSettings();
            if(mValidateRet == UserInfoValidateResult.MissingFields)
            {
                MessageBox.Show(Resources.GetString("ErrMsg_UserInfo_Missing_Fields_Text"), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            else if(mValidateRet == UserInfoValidateResult.InvalidRootID)
            {
                MessageBox.Show(Resources.GetString("ErrMsg_UserInfo_Invalid_UserID_Text"), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            else if (mValidateRet == UserInfoValidateResult.InvalidRootName)
            {
                MessageBox.Show(Resources.GetString("ErrMsg_UserInfo_Invalid_UserName_Text"), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            else if(mValidateRet == UserInfoValidateResult.InvalidRootPwdCombination)
            {
                MessageBox.Show(Resources.GetString("ErrMsg_UserInfo_Inconsistent_UserPwd_Text"), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            else if (mValidateRet == UserInfoValidateResult.InvalidRootPwd)
            {
                MessageBox.Show(Resources.GetString("ErrMsg_UserInfo_Invalid_UserPwd_Text"), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            else if (mValidateRet == UserInfoValidateResult.InvalidRootEmail)
            {
                MessageBox.Show(Resources.GetString("ErrMsg_UserInfo_Invalid_UserMail_Text"), Resources.GetString("SetupHeader"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            ///成功就往下一步
            GoNext();
        }
        /// <summary>
        /// Returns the first failing check in a fixed order: required fields, user ID format,
        /// optional full name, password match, password complexity, optional email. For example,
        /// user ID "admin" with password "abc" and confirmation "abd" returns
        /// InvalidRootPwdCombination before complexity is checked.
        /// </summary>
        private UserInfoValidateResult ValidateUserInfoSettings()
        {
            // User ID, password and confirmation are required; full name and email are not part of
            // this check.
            if(string.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtUserID].ToString())
                || string.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtPassword].ToString())
                || string.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtPasswordConfirm].ToString()))
            {
                return UserInfoValidateResult.MissingFields;
            }
            if (!Utility.CheckUserIDFormat(Runtime.Session[AppConfig.CustomDialog.txtUserID].ToString()))
            {
                return UserInfoValidateResult.InvalidRootID;
            }
            // An empty full name is allowed, and the format check runs only when a name was
            // entered.
            if (!string.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtFullName].ToString()) && !Utility.CheckUserFullNameFormat(Runtime.Session[AppConfig.CustomDialog.txtFullName].ToString()))
            {
                return UserInfoValidateResult.InvalidRootName;
            }
            // The mismatch check comes before the complexity check, so a mismatched pair is
            // reported as inconsistent even if the password is also weak.
            if(Runtime.Session[AppConfig.CustomDialog.txtPasswordConfirm].ToString() != Runtime.Session[AppConfig.CustomDialog.txtPassword].ToString())
            {
                return UserInfoValidateResult.InvalidRootPwdCombination;
            }
            // The user ID is passed along with the password so the complexity rule can compare the
            // two.
            if (!Utility.CheckPasswordComplexity(Runtime.Session[AppConfig.CustomDialog.txtPassword].ToString(), Runtime.Session[AppConfig.CustomDialog.txtUserID].ToString()))
            {
                return UserInfoValidateResult.InvalidRootPwd;
            }
            // As with the full name, an empty email passes, and only a non-empty value is checked
            // by `CheckEmailAddressFormat`.
            if(!string.IsNullOrEmpty(Runtime.Session[AppConfig.CustomDialog.txtEmailAddress].ToString()) && !Utility.CheckEmailAddressFormat(Runtime.Session[AppConfig.CustomDialog.txtEmailAddress].ToString()))
            {
                return UserInfoValidateResult.InvalidRootEmail;
            }
            return UserInfoValidateResult.SUCCESS;
        }

        /// <summary>
        /// Hands cancellation to the base dialog's `Cancel` and leaves the session values as they
        /// are.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Each of these handlers copies its own box's text into the matching session key on every
        /// change, which keeps the session current for validation.
        /// </summary>
        private void TxtUserID_TextChanged(object sender, EventArgs e)
        {
            Runtime.Session[AppConfig.CustomDialog.txtUserID] = (sender as TextBox).Text;
        }

        private void TxtFullName_TextChanged(object sender, EventArgs e)
        {
            Runtime.Session[AppConfig.CustomDialog.txtFullName] = (sender as TextBox).Text;
        }

        private void TxtPassword_TextChanged(object sender, EventArgs e)
        {
            Runtime.Session[AppConfig.CustomDialog.txtPassword] = (sender as TextBox).Text;
        }

        private void TxtPasswordConfirm_TextChanged(object sender, EventArgs e)
        {
            Runtime.Session[AppConfig.CustomDialog.txtPasswordConfirm] = (sender as TextBox).Text;
        }

        private void TxtEmailAddress_TextChanged(object sender, EventArgs e)
        {
            Runtime.Session[AppConfig.CustomDialog.txtEmailAddress] = (sender as TextBox).Text;
        }
    }
}
