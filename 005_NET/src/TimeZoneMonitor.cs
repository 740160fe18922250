/*
 * Clears cached culture and time zone data whenever the system time changes, so later local-time
 * conversions see current settings. Start runs a hidden form's message loop on a new thread. The
 * form subscribes to SystemEvents.TimeChanged when it loads and unsubscribes when it closes, and
 * Stop ends the loop through Application.Exit, which closes the form.
 */
using System.Windows.Forms;

public class TimeZoneMonitor
{
    /// <summary>
    /// Borderless, zero-size and minimized; its only role is to own the message loop that holds the
    /// time-change subscription.
    /// </summary>
    private class HiddenForm : Form
    {
        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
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
        #endregion

        public HiddenForm()
        {
            InitializeComponent();
        }

        private void HiddenForm_Load(object sender, System.EventArgs e)
        {
            Microsoft.Win32.SystemEvents.TimeChanged += SystemEvents_TimeChanged;
        }

        private void HiddenForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Microsoft.Win32.SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
        }

        private void SystemEvents_TimeChanged(object sender, System.EventArgs e)
        {
            // ClearCachedData also drops the cached local time zone, so the next lookup reads it
            // again.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
        }
    }

    /// <summary>
    /// Single shared instance, created when the type is first used.
    /// </summary>
    private static readonly TimeZoneMonitor instance = new TimeZoneMonitor();

    public static TimeZoneMonitor Instance
    {
        get { return instance; }
    }

    private TimeZoneMonitor()
    {
    }

    private static void RunMessagePump()
    {
        Application.Run(new HiddenForm());
    }

    public void Start()
    {
        // The new thread is a foreground thread, so the process keeps running until Stop ends its
        // loop.
        new System.Threading.Thread(RunMessagePump).Start();
    }

    public void Stop()
    {
        Application.Exit();
    }
}
