/*
 * Closes a proxy settings page that the routing page has inserted into the shell's dialog list
 * just after itself. OK and Cancel do the same thing: each removes this page's entry at the
 * shell's current index and then steps back. The typed proxy values are not read or stored by this
 * code.
 */
using System;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using RenmeNo.Configs;

namespace MainInstallerMBA.CustomDialogs
{
    public partial class ProxyConfigurationDialog : BaseDialog
    {
        #region Constructor + Destructor

        public ProxyConfigurationDialog(AppRuntime mRuntime,
                                        BootstrapperApplication mBootstrap,
                                        UIShell mShell)
            : base(mRuntime, mBootstrap, mShell)
        {
            btnOK.Click += new EventHandler(BtnOK_Click);
            btnCancel.Click += new EventHandler(BtnCancel_Click);
        }

        #endregion

        #region UI Delegate
        //Template:固定格式
        private void BtnOK_Click(object sender, EventArgs e)
        {
            int currentIndex = Shell.CurrentDialogIndex;
            // The entry is removed before going back, so the list regains its earlier shape and a
            // later Next from the routing page does not land here again.
            Shell.Dialogs.RemoveAt(currentIndex);
            GoPrev();
        }
        //Template:固定格式
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            int currentIndex = Shell.CurrentDialogIndex;
            Shell.Dialogs.RemoveAt(currentIndex);
            GoPrev();
        }

        #endregion

    }
}
