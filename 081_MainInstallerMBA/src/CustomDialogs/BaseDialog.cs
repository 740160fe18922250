/*
 * Provides the common base for installer pages, plus helpers for window text. BaseDialog holds the
 * shared runtime, the WiX bootstrapper and the UI shell passed in by each page. Its navigation
 * methods tell the shell where to go and then close the form; a flag lets that close through,
 * while any other close attempt is turned into Cancel. FormExtension centres a form title with
 * spaces and fills control text from a named resource set. DiskCapacity checks an install path's
 * form before asking for free space, and two helpers read and write Burn string variables.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Text.RegularExpressions;
using log4net;
using System.Reflection;

namespace MainInstallerMBA.CustomDialogs
{
    public static class FormExtension
    {
        /// <summary>
        /// Centres the title by padding it with spaces. With a 400-pixel form, a 100-pixel title
        /// and 5-pixel spaces, the target is 200 - 50 = 150, and the loop adds 29 spaces to the
        /// first one, giving 30 spaces or 150 pixels. Note that width / 2 is integer division, and
        /// Trim removes old padding before measuring.
        /// </summary>
        public static void UpdateTextPosition(this Form form)
        {
            var graphics = form.CreateGraphics();
            var width = form.Width;
            float textWidth = width / 2 - graphics.MeasureString(form.Text.Trim(), form.Font).Width / 2;
            float _width = graphics.MeasureString(" ", form.Font).Width;

            string preStr = " ";
            for (double i = 0; i + _width < textWidth; i += _width)
            {
                preStr += " ";
            }

            form.Text = preStr + form.Text.Trim();
        }

        /// <summary>
        /// Walks the tree depth first and hands only leaf controls to add. A control with children
        /// is descended into but not added itself.
        /// </summary>
        private static void FindAllControl(Control ctr, Action<Control> add)
        {
            foreach (Control c in ctr.Controls)
            {
                if (c.HasChildren)
                {
                    FindAllControl(c, add);
                }
                else
                {
                    add(c);
                }
            }
        }

        /// <summary>
        /// With control given, only that control is translated and the form title is left alone;
        /// otherwise the title, the top-level controls and the leaves under them are all
        /// translated. A resource value is split on commas and fed to string.Format over the
        /// current text. "Free {0} MB" with "200" becomes "Free 200 MB", while "OK" with "Confirm"
        /// formats to itself, so "Confirm" replaces it whole.
        /// </summary>
        public static void LanguageCenter(this Form form, string resName, Control control = null)
        {
            ResourceManager res = new ResourceManager(string.Format("ApexCentral.Languages.{0}", resName),
                typeof(BaseDialog).Assembly);
            List<Control> controls = new List<Control>();

            if (control != null)
            {
                controls.Add(control);
            }
            else
            {
                var txt0 = res.GetString(form.Name);
                if (!string.IsNullOrEmpty(txt0))
                {
                    var _txt = txt0.Split(',');
                    var mainTxt = string.Format(form.Text, _txt);
                    form.Text = string.Equals(mainTxt, form.Text) ? txt0 : mainTxt;
                }
                // Top-level controls are added even when they have children, because
                // FindAllControl yields only the leaves below them.
                var _controls = form.Controls.Cast<Control>();
                controls.AddRange(_controls);

                foreach (Control ctr in _controls)
                {
                    FindAllControl(ctr, delegate (Control c)
                    {
                        controls.Add(c);
                    });
                }
            }

            foreach (Control con in controls)
            {
                var txt = res.GetString(con.Name);
                // Controls with no resource entry, for which GetString returns null, keep their
                // current text.
                if (!string.IsNullOrEmpty(txt))
                {
                    var _txt = txt.Split(',');
                    string newText = string.Format(con.Text, _txt);
                    con.Text = string.Equals(newText, con.Text) ? txt : newText;
                }
            }
        }
    }
    public class BaseDialog : Form
    {
        private const int CP_NOCLOSE_BUTTON = 0x200;
        /// <summary>
        /// Holds the form size captured right after InitializeComponent, before any later resizing.
        /// </summary>
        public Size ReSize { get; private set; }
        public UIShell Shell { set; get; }
        public BootstrapperApplication BootstrapperApp { get; set; }
        /// <summary>
        /// Builds a new ResourceManager on every access, so each GetString call in the pages goes
        /// through a fresh manager for the project's Resources.
        /// </summary>
        public ResourceManager Resources
        {
            get
            {
                return new ResourceManager("MainInstallerMBA.Properties.Resources",
                    typeof(Properties.Resources).Assembly);
            }
        }
        public AppRuntime Runtime { get; set; }
        /// <summary>
        /// The logger is named after BaseDialog, the type that declares this initializer, for every
        /// derived page as well.
        /// </summary>
        public readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The default constructor.
        /// </summary>
        public BaseDialog()
        {
            // InitializeComponent is virtual, so a page's override builds its controls here,
            // before the page's own constructor body runs.
            this.InitializeComponent();
            this.ReSize = this.Size;
            // This overload creates its own runtime. Shell and BootstrapperApp stay unset and must
            // be assigned before any navigation helper or Burn variable call.
            Runtime = new AppRuntime();
        }
        /// <summary>
        /// The BaseDialog custom constructor
        /// </summary>
        /// <param name="mRuntime">AppRuntime class</param>
        /// <param name="mBootstrap">WiX BootstrapperApplication</param>
        /// <param name="mShell">UIShell</param>
        public BaseDialog(AppRuntime mRuntime,
            BootstrapperApplication mBootstrap,
            UIShell mShell)
        {
            this.InitializeComponent();
            this.ReSize = this.Size;
            Runtime = mRuntime;
            this.BootstrapperApp = mBootstrap;
            this.Shell = mShell;
        }

        /// <summary>
        /// The OnFormClosing event.
        /// DONT USE : "Close" to interrupt to process.
        /// PLS USE : "Hide,Shell.GoXXX,Close"
        /// and the skipConfrim=true will be no interrupt. 
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closes started by the navigation helpers pass straight through. Any other close is
            // cancelled and turned into Cancel, which sets the flag and closes the form again.
            if (skipConfrim)
            {
                base.OnFormClosing(e);
                return;
            }
            e.Cancel = true;
            Cancel();
        }
        /// <summary>
        /// The OnClosed event.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }
        protected virtual void InitializeComponent()
        { }

        /// <summary>
        /// Whether to skip the verification FormClosing function.
        /// </summary>
        public bool skipConfrim = false;

        #region ML CODE
        /// <summary>
        /// The shell is told first, then the form hides and closes. GoPrev, Exit, Cancel and GoFail
        /// follow the same order and differ only in the shell call.
        /// </summary>
        protected void GoNext()
        {
            // The flag must be set before Close; otherwise OnFormClosing would cancel this close
            // and also call Cancel on the shell.
            skipConfrim = true;
            Shell.GoNext();
            this.Hide();
            Close();
        }
        protected void GoPrev()
        {
            skipConfrim = true;
            Shell.GoPrev();
            this.Hide();
            Close();

        }
        protected void Exit()
        {
            skipConfrim = true;
            Shell.Exit();
            this.Hide();
            Close();

        }
        protected void Cancel()
        {
            skipConfrim = true;
            Shell.Cancel();
            this.Hide();
            Close();

        }
        protected void GoFail()
        {
            skipConfrim = true;
            Shell.GoFail();
            this.Hide();
            Close();

        }
        /// <summary>
        /// Validated to avoid illegal characters on the full path.
        /// </summary>
        /// <param name="path">The full path.</param>
        /// <param name="Valid">when exception trigger the action</param>
        /// <returns>Disk Capacity</returns>
        public int DiskCapacity(string path,Action<string> Valid)
        {
            // Stays 0 when the path is rejected or the lookup throws, so callers get 0 plus a
            // Valid callback rather than an exception. Valid must not be null.
            int FreeSpaces = 0;
            try
            {
                // Requires a drive-letter root with a backslash, followed by none of / : * ? " < >
                // | or comma. "D:\Program Files\App" passes, while "D:/App", a UNC path and
                // "D:\a,b" fail.
                if (!Regex.IsMatch(path, @"^([a-zA-Z]:\\)[^\/\:\*\?\""\<\>\|\,]*$"))
                {
                    // The localized message is filled in with the path, and its <br /> markers are
                    // turned into newlines for display.
                    Valid(string.Format(Resources.GetString("DiskCapacityRegexVaild"),
                        path).Replace(@"<br />", Environment.NewLine));
                    return FreeSpaces;
                }
                FreeSpaces = MainInstallerMBA.Common.Utility.GetDiskToMegabytes(path);
            }
            catch (Exception)
            {
                // Any exception from the lookup reports the same message as a malformed path.
                Valid(string.Format(Resources.GetString("DiskCapacityRegexVaild"),
                        path).Replace(@"<br />", Environment.NewLine));
            }
            return FreeSpaces;
        }

        /// <summary>
        /// The Get Burn Variable from the burn engine.
        /// </summary>
        /// <param name="strName">string name</param>
        /// <returns>returns the string value</returns>
        public string GetBurnVariable(string strName)
        {
            // Reads a string variable from the Burn engine through the WiX bootstrapper, so
            // BootstrapperApp must be set.
            return this.BootstrapperApp.Engine.StringVariables[strName];
        }

        /// <summary>
        /// The Set Burn Variable in the burn engine.
        /// </summary>
        /// <param name="strName">string name</param>
        /// <param name="strValue">string set value</param>
        public void SetBurnVariable(string strName, string strValue)
        {
            // Writes the value into the engine's string variables, replacing any earlier value
            // under that name.
            this.BootstrapperApp.Engine.StringVariables[strName] = strValue;
        }
        #endregion
        /// <summary>
        /// Sets the user interface language of the current thread.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "SetThreadUILanguage", CharSet = CharSet.Auto)]
        public static extern ushort SetThreadUILanguage(ushort LangId);
    }
}
