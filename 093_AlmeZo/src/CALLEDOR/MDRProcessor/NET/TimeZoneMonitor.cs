/*
 * Keeps culture and time-zone data current while the process runs. Start launches a thread that
 * runs a Windows Forms message loop around a hidden form. The form listens for system time changes
 * and clears CultureInfo's cached data on each one, and Stop ends the loop.
 */
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    public class TimeZoneMonitor
    {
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

            #region Windows Form Designer generated code

            
            private void InitializeComponent()
            {
                this.SuspendLayout();
                // 
                // HiddenForm
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(0, 0);
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                this.Name = "HiddenForm";
                this.Text = "HiddenForm";
                this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
                this.Load += new System.EventHandler(this.HiddenForm_Load);
                this.FormClosing += new FormClosingEventHandler(this.HiddenForm_FormClosing);
                this.ResumeLayout(false);

            }
            #endregion

            void HiddenForm_Load(object sender, System.EventArgs e)
            {
                // Subscribed when the form loads on the pump thread, and removed again when
                // Application.Exit closes the form.
                SystemEvents.TimeChanged += SystemEvents_TimeChanged;
            }

            void HiddenForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
            {
                SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
            }

            void SystemEvents_TimeChanged(object sender, System.EventArgs e)
            {
                // Clearing the cached data makes later local-time and culture lookups read the new
                // system settings.
                CultureInfo.CurrentCulture.ClearCachedData();
            }
        }

        TimeZoneMonitor() { }

        public static TimeZoneMonitor Instance { get { return instance; } }

        private static void RunMessagePump()
        {
            Application.Run(new HiddenForm());
        }

        public void Start()
        {
            // This is a foreground thread, so the process stays alive until Stop ends the message
            // loop.
            var thread = new Thread(TimeZoneMonitor.RunMessagePump);
            thread.Start();
        }

        public void Stop()
        {
            // Closes the hidden form, which lets Application.Run return and the pump thread
            // finish.
            Application.Exit();
        }

        private static readonly TimeZoneMonitor instance = new TimeZoneMonitor();
    }
}
