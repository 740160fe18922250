/*
 * Keeps culture date and time data current after the system time changes. It runs a hidden,
 * borderless form on a background message-pump thread and clears CultureInfo cached data on every
 * SystemEvents.TimeChanged. Start launches the pump and Stop ends it through Application.Exit. The
 * single instance is created eagerly when the class is first used, and the private constructor
 * means it is the only one.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.Globalization;

public class TimeZoneMonitor
{
    private static readonly TimeZoneMonitor instance = new TimeZoneMonitor();

    private TimeZoneMonitor()
    { }
    public static TimeZoneMonitor Instance
    {
        get
        {
            return instance;
        }
    }

    private static void RunMessagePump()
    {
        // Blocks this thread until the form closes or the loop is exited.
        Application.Run(new HiddenForm());
    }

    public void Start()
    {
        // Background thread: Main waits for the exit event itself, and Stop's Application.Exit, called from
        // another thread, does not always end this loop under Mono, which would keep the process alive.
        Thread t = new System.Threading.Thread(RunMessagePump) { IsBackground = true };
        t.Start();   
    }

    public void Stop()
    {
        // Closing the forms raises FormClosing, which detaches the TimeChanged handler.
        Application.Exit();
    }

    private class HiddenForm : System.Windows.Forms.Form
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
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HiddenForm_FormClosing);
            this.ResumeLayout(false);
        }

        private void HiddenForm_Load(object sender, EventArgs e)
        {
            // Attached when the form loads, so the handler is registered once the form is running
            // on the pump thread.
            SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);
        }

        private void HiddenForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A new delegate with the same target and method counts as equal, so this removes the
            // one added in Load.
            SystemEvents.TimeChanged -= new EventHandler(SystemEvents_TimeChanged);
        }

        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // Drops the cached culture data so the next use reads the current system settings.
            CultureInfo.CurrentCulture.ClearCachedData();
        }
    }
}
