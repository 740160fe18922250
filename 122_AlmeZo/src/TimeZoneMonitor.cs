/*
 * Runs a hidden Windows Forms window on its own thread so the process receives system time-change
 * notifications. On each notification it clears cached culture data, runs PHPHelper.exe from the
 * application directory, waits for it to exit and logs its exit code. Start launches the
 * message-pump thread; Stop ends it through Application.Exit.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using System.Globalization;
using AlmeZo.CALLEDOR.LogProcessor;

public class TimeZoneMonitor
{
    private TimeZoneMonitor()
    {
    }

    /// <summary>
    /// Created eagerly when the class initializes; the private constructor leaves Instance as the
    /// only way to get it.
    /// </summary>
    private static readonly TimeZoneMonitor instance = new TimeZoneMonitor();

    private const String m_dbg = "TimeZoneMonitor";

    public static TimeZoneMonitor Instance
    {
        get
        {
            return instance;
        }
    }

    private class HiddenForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        public HiddenForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "HiddenForm";
            this.Text = "HiddenForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.HiddenForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HiddenForm_FormClosing);
            this.ResumeLayout(false);
        }

        private void HiddenForm_Load(object sender, EventArgs e)
        {
            // Subscribed on Load and removed on FormClosing, so the handler is attached only while
            // the form is open.
            SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);
        }

        private void HiddenForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            SystemEvents.TimeChanged -= new EventHandler(SystemEvents_TimeChanged);
        }

        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // Drops cached culture data so later date and time formatting reads the new system
            // settings.
            CultureInfo.CurrentCulture.ClearCachedData();

            // PHP helper tool is the wrapper to call PHP setTZ
            const String phpHelperName = "PHPHelper.exe";
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, phpHelperName);

            String phpini = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PHP", "php.ini");
            psi.Arguments = String.Format("-settz -s windowsZones.xml -phpini \"{0}\"", phpini);

            psi.UseShellExecute = false;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.CreateNoWindow = true;
            // WaitForExit blocks the form's thread, so further time-change notifications wait
            // until the helper has finished.
            using (Process p = Process.Start(psi))
            {
                Logger.Instance.InfoFormat("[{0}] Launch {1} {2}", m_dbg, psi.FileName, psi.Arguments);
                p.WaitForExit();
                Logger.Instance.InfoFormat("[{0}] Exit with code {1}", m_dbg, p.ExitCode);
            }
        }
    }

    private static void RunMessagePump()
    {
        Application.Run(new HiddenForm());
    }

    public void Start()
    {
        // A new Thread is a foreground thread by default, so it keeps the process alive until Stop
        // ends its message loop.
        Thread t = new Thread(new ThreadStart(RunMessagePump));
        t.Start();
    }

    public void Stop()
    {
        // Application.Exit closes the open forms, which fires FormClosing and unsubscribes the
        // handler.
        Application.Exit();
    }
}
