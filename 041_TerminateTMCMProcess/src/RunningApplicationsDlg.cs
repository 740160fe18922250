// Written from its caller in Program.cs (its form file is absent): a plain dialog listing the
// running applications, closed by its OK button.
using System.Windows.Forms;

namespace TerminateTMCMProcess
{
    class RunningApplicationsDlg : Form
    {
        public RunningApplicationsDlg(string[] apps)
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var list = new ListBox { Dock = DockStyle.Fill };
            list.Items.AddRange(apps);
            Controls.Add(list);
            Controls.Add(ok);
            AcceptButton = ok;
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
