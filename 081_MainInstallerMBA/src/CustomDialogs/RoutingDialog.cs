/*
 * Drives the wizard page that chooses how incoming messages arrive and how outgoing ones leave. On
 * load it wires each radio button in both groups to a group handler found by name. It then
 * restores the checked buttons and address fields from the runtime session. Each group handler
 * forwards to a per-button handler through the dispatcher and stores the checked button's name in
 * the session. The proxy buttons insert the proxy page after this one before moving on, and Next
 * validates the stored port.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using RenmeNo.Configs;

namespace MainInstallerMBA.CustomDialogs
{
    public partial class RoutingDialog : BaseDialog
    {
        #region Constructor + Destructor

        /// <summary>
        /// Only Load and the buttons are wired here; the radio and text handlers are attached in
        /// the Load handler.
        /// </summary>
        public RoutingDialog(AppRuntime mRuntime,
                             BootstrapperApplication mBootstrap,
                             UIShell mShell)
            : base(mRuntime, mBootstrap, mShell)
        {
            Load += RoutingDialog_Load;
            btnBack.Click += new EventHandler(BtnBack_Click);
            btnNext.Click += new EventHandler(BtnNext_Click);
            btnCancel.Click += new EventHandler(BtnCancel_Click);
            btnSourceProxy.Click += new EventHandler(BtnProxy_Click);
            btnRouteProxy.Click += new EventHandler(BtnProxy_Click);
        }

        #endregion

        #region Private
        /// <summary>
        /// 以該GroupBox內為範圍，將裡面所有RadioButton的Checked Event進行註冊。
        /// GroupBox_CheckedChanged
        /// </summary>
        /// <param name="where"></param>
        private void setAllRadioButtonEvent(Control where)
        {
            // The group name becomes a handler name the same way the dispatcher builds one:
            // gpSourceMsg becomes GpSourceMsg_CheckedChanged. If no such private instance method
            // exists, @event is null and CreateDelegate throws on the first radio button.
            string funcName = (where as GroupBox).Name;
            MethodInfo @event = this.GetType().GetMethod(funcName.Remove(1).ToUpper() + funcName.Substring(1) + "_CheckedChanged", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (Control i in where.Controls)
            {
                Type t = i.GetType();
                // Only direct children whose exact type is RadioButton are wired.
                if (t.Name == "RadioButton")
                {
                    EventInfo _event = t.GetEvent("CheckedChanged");
                    // A new delegate bound to this dialog is attached per button, so calling this
                    // twice for one group attaches the handler twice.
                    Delegate _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, @event);
                    _event.AddEventHandler(i, _handler);
                }
            }
        }
        /// <summary>
        /// 將GroupBox內RadioButton的Checked Status，依據Target做更換。
        /// GroupBox_CheckedChanged
        /// </summary>
        /// <param name="where"></param>
        private void SetGroupRadioButtonChange(Control where, string Target)
        {
            foreach (Control i in where.Controls)
            {
                if (i.GetType().Name == "RadioButton")
                {
                    // If Target is null or matches no button, nothing changes and the designer
                    // default stays checked. Checking a button also raises CheckedChanged on the
                    // button it unchecks.
                    if ((i as RadioButton).Name == Target)
                    {
                        (i as RadioButton).Checked = true;
                        break;
                    }
                }
            }
        }
        #endregion

        #region UI Delegate

        private void RoutingDialog_Load(object sender, EventArgs e)
        {
            // Wiring comes before restoring, so setting Checked runs the group handlers, which
            // enable the matching proxy button or IP fields and write the choice back to the
            // session.
            setAllRadioButtonEvent(gpSourceMsg);
            SetGroupRadioButtonChange(gpSourceMsg, Runtime.Session[AppConfig.CustomDialog.gpSourceMsg_Checked]);
            setAllRadioButtonEvent(gpRouteMsg);
            SetGroupRadioButtonChange(gpRouteMsg, Runtime.Session[AppConfig.CustomDialog.gpRouteMsg_Checked]);
            // Text is set before the TextChanged handlers are attached, so loading from the
            // session does not write back to it.
            txtSourceIP.Text = Runtime.Session[AppConfig.CustomDialog.txtSourceIP];
            txtSourceIP.TextChanged += TxtSourceIP_TextChanged;
            txtSourcePort.Text = Runtime.Session[AppConfig.CustomDialog.txtSourcePort];
            txtSourcePort.TextChanged += TxtSourcePort_TextChanged;
        }

        /// <summary>
        /// 如果Checked的狀態有改變，則GroupBox進入DelegateEvnet做輪詢並執行子程序；然後再將該狀態設定為AppConfig.CustomDialog。
        /// RoutingDialog_第一頁Checked Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GpSourceMsg_CheckedChanged(object sender, EventArgs e)
        {
            // The dispatcher runs for both the button being unchecked and the one being checked,
            // so per-button handlers can disable as well as enable. Only the checked name is
            // stored.
            RadioButton rb = sender as RadioButton;
            delegateEvent(this, sender, e);
            if (rb.Checked)
                Runtime.Session[AppConfig.CustomDialog.gpSourceMsg_Checked] = rb.Name;
        }
        /// <summary>
        /// 如果Checked的狀態有改變，則GroupBox進入DelegateEvnet做輪詢並執行子程序；然後再將該狀態設定為AppConfig.CustomDialog。
        /// RoutingDialog_第二頁Checked Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GpRouteMsg_CheckedChanged(object sender, EventArgs e)
        {
            // Same pattern as the source group, stored under the outgoing-route key.
            RadioButton rb = sender as RadioButton;
            delegateEvent(this, sender, e);
            if (rb.Checked)
                Runtime.Session[AppConfig.CustomDialog.gpRouteMsg_Checked] = rb.Name;
        }

        /*Template:固定格式*/
        private void BtnBack_Click(object sender, EventArgs e)
        {
            GoPrev();
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            int checkPortRange = 0;
            // The port is read from the session, which the text handler keeps equal to the box.
            // Empty or non-numeric text leaves 0. For example, "8000" passes, while "0", "70000"
            // and "abc" fail.
            int.TryParse(Runtime.Session[AppConfig.CustomDialog.txtSourcePort], out checkPortRange); // 如果失敗的話，會是0，
            // The range test blocks Next only when IP port forwarding is chosen; with the other
            // choices, any stored port is accepted.
            if (!((checkPortRange > 0) && (checkPortRange < 65536)) && radSourceIP.Checked)
            {
                // A localized message is shown when the resource lookup returns one; otherwise the
                // built-in English text is used.
                MessageBox.Show(Resources.GetString("MSG_ERROR_PORT_NUMBER") ?? "Invalid port number. Port numbers must be between 1 to 65535. Please\ntype a valid port number and try again.",
                    Resources.GetString("SetupHeader"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                // Focus returns to the port box and GoNext is skipped, keeping the user on this
                // page.
                txtSourcePort.Focus();
                return;
            }
            GoNext();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }
        #region Sender - 路徑1

        private void RadSourceProxy_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            // The proxy button stays enabled only while its radio button is checked.
            btnSourceProxy.Enabled = rb.Checked;
        }

        private void RadSourceIP_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            // The IP and port boxes are enabled and disabled together.
            txtSourcePort.Enabled = txtSourceIP.Enabled = rb.Checked;
        }

        #endregion
        #region Sender - 路徑2

        private void RadRouteProxy_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            // The outgoing Direct button has no handler of its own; its selection reaches this
            // handler as an uncheck, which disables the button.
            btnRouteProxy.Enabled = rb.Checked;
        }

        #endregion

        private void BtnProxy_Click(object sender, EventArgs e)
        {
            int currentIndex = Shell.CurrentDialogIndex;
            // Inserting at the next index makes GoNext open the proxy page. That page removes its
            // own entry when closed. Both proxy buttons share this handler, and nothing records
            // which one was pressed.
            Shell.Dialogs.Insert(currentIndex + 1, typeof(ProxyConfigurationDialog)); // 設定Dialog為- 巢狀結構，可以往回防Preview
            GoNext();
        }

        private void TxtSourceIP_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Copying every change into the session keeps the value across page visits.
            Runtime.Session[AppConfig.CustomDialog.txtSourceIP] = tb.Text;
        }

        private void TxtSourcePort_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            // This stored value is the one BtnNext_Click validates.
            Runtime.Session[AppConfig.CustomDialog.txtSourcePort] = tb.Text;
        }
        #endregion

    }
}
