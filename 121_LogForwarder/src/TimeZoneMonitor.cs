using System;
using System.Threading;
using System.Windows.Forms;

using System.Runtime.InteropServices;
using Microsoft.Win32;

/// <summary>
/// TimeZoneMonitor monitors time zone change through listening to Windows time change event.
/// It will refresh the local culture info of current thread to the latest status and
/// make sure it always reflects the latest local time zone.
/// </summary>
public class TimeZoneMonitor
{
    /// <summary>
    /// static instance is the singleton instance of single TimeZoneMonitor object
    /// </summary>
    static readonly TimeZoneMonitor instance = new TimeZoneMonitor();
    
    /// <summary>
    /// Since we need listen to Windows message, we need to run application message loop.
    /// In anther words, we need to have a UI running.
    /// We create a hidden UI for running the message loop.
    /// </summary>
    class HiddenForm : Form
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
            this.FormClosing += new FormClosingEventHandler(this.HiddenForm_FormClosing);
            this.ResumeLayout(false);

        }
        #endregion


        /// <summary>
        /// Subscribing on Load ties the handler to the form's lifetime; FormClosing removes it, so
        /// a closed form is not kept alive by SystemEvents.
        /// </summary>
        private void HiddenForm_Load(object sender, EventArgs e)
        {
            //start listening event if hidden form is loaded
            SystemEvents.TimeChanged += SystemEvents_TimeChanged;
        }

        private void HiddenForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            //stop listening event if hidden form is closed
            SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
        }

        /// <summary>
        /// In order to make sure the thread culture info matches the current time zone
        /// we clear the culture cache so .NET has to refetch the latest time zone data
        /// next time when we try to access the culture.
        /// </summary>
        /// <remarks>
        /// Clear cache will deeply refresh the culture info meaning it not only updates
        /// thread current culture info, but also culture related info like 
        /// DateTime.Now which is affected by a surrounding culture info.
        /// 
        /// Clear with Refresh method doesn't equal to Clear cache!
        /// Clear with Refresh method will only fetch latest definition for specific
        /// culture info like timezone display name, but not info like timezone offset,
        /// daylight saving offset which really are related to this use case.
        /// 
        /// Clear cache is a silver bullet to make sure whole culture system is up-to-date.
        /// </remarks>
        void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // The cleared data is cached for the whole process, so later time conversions on any
            // thread see the new offsets.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();    
        }
    }
    

    /// <summary>
    /// private instance initializer to prevent create TimeZoneMonitor object outside this class.
    /// </summary>
    private TimeZoneMonitor () {}
    
    /// <summary>
    /// Get the only singleton TimeZoneMonitor instance
    /// </summary>
    public static TimeZoneMonitor Instance
    {
        get
        {
            return instance ;
        }
    }

    /// <summary>
    /// Since we need listen to Windows message, we need to run application message loop.
    /// In anther words, we need to have a UI running.
    /// We create a hidden UI for running the message loop.
    /// </summary>
    static void RunMessagePump()
    {
        // Blocks this thread until the form closes; the thread's whole life is this one message
        // loop.
        Application.Run(new HiddenForm());
    }

    /// <summary>
    /// Start monitoring time zone change feature
    /// </summary>
    /// <remarks>
    /// A new thread is created since we want to run the message
    /// loop in a separate thread that won't block the main one.
    /// </remarks>
    public void Start()
    {
        // Each call starts a new foreground thread with its own hidden form, so the process stays
        // alive until Stop ends the message loops.
        Thread thread = new Thread(RunMessagePump);
        thread.Start();
    }

    /// <summary>
    /// Stop monitoring time zone change feature
    /// </summary>
    /// <remarks>
    /// We need to exit from message loop. Otherwise, thread will be blocked forever.
    /// </remarks>
    public void Stop()
    {
        // Application.Exit ends every message loop in the process and closes the hidden form,
        // which raises FormClosing and unsubscribes from TimeChanged.
        Application.Exit();
    }

}
