/*
 * Runs a hidden WinForms window on its own thread so the process receives system time-change
 * notifications. Each notification clears cached culture data, which refreshes later culture and
 * local-time lookups; Stop ends that message loop.
 */
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.CMEFScheduler.NET
{
    public class TimeZoneMonitor
    {
        private static readonly TimeZoneMonitor instance = new TimeZoneMonitor();
        private TimeZoneMonitor()
        {

        }

        public static TimeZoneMonitor Instance
        {
            get
            {
                return instance;
            }
        }	

        private static void RunMessagePump()
        {
            Application.Run(new HiddenForm());
        }

        public void Start()
        {
            // A new thread is a foreground thread by default, so Stop must end its message loop
            // before the process can exit.
            new Thread(RunMessagePump).Start();
        }

        public void Stop()
        {
            Application.Exit(); // signal message pump to terminate
        }
		
        private class HiddenForm : Form
        {
            private System.ComponentModel.IContainer components;

            public HiddenForm()
            {
                InitializeComponent();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (components != null)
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

            private void HiddenForm_Load(object sender, System.EventArgs e)
            {
                // The subscription is made from the thread that runs this form's message loop.
                SystemEvents.TimeChanged += new System.EventHandler(SystemEvents_TimeChanged);
            }

            private void HiddenForm_FormClosing(object sender, FormClosingEventArgs e)
            {
                SystemEvents.TimeChanged -= new System.EventHandler(SystemEvents_TimeChanged);
            }

            private void SystemEvents_TimeChanged(object sender, System.EventArgs e)
            {
                // ClearCachedData also clears the cached local time zone, so later DateTime
                // conversions use the new setting.
                CultureInfo.CurrentCulture.ClearCachedData();
            }
        }
    }
}
