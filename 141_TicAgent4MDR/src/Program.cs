/*
 * Runs the agent as a process controlled over local IPC. Main sets up curl, the TLS protocols, the
 * time-change monitor and the MainProcessor. It starts the agent only if the MDR service is
 * enabled, then opens the IPC server and polls _exitEvent until a STOP_SERVICE message sets it.
 * OnIPCMessage answers STOP_SERVICE, QUERY_PROCESS and SEND_COMMAND, passing commands to the
 * shared _processor. Shutdown stops the processor, forces pending finalizers to run, and ends the
 * monitor's message loop.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using CurlSharp;
using log4net;
using Microsoft.Win32;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.IPC;

namespace TicAgent4MDR
{
    class Program
    {
        static ILog m_log = LogManager.GetLogger(typeof(Program));

        static MainProcessor _processor;
        static TICAgentIPCServer _ipcServer;
        static ManualResetEvent _exitEvent;

        static IPCResponseHandler _IPChandler;
        
        /// <summary>
        /// Reads a 16-bit message ID and writes the reply into response; unknown IDs add nothing.
        /// Any exception, including one from handleMessage, is logged and swallowed, so response
        /// keeps only what was already added.
        /// </summary>
        protected static void OnIPCMessage(IPCBufferReader request, ref StreamBuffer response)
        {
            try
            {
                short nMsgId = request.PopInt16();
                m_log.DebugFormat("OnIPCMessage: msg ID = {0}.", nMsgId); 
                switch (nMsgId)
                {
                    case (short)IPC_MESSAGE.STOP_SERVICE:
                        {
                            // This only signals Main's wait loop; the real shutdown runs on Main's
                            // thread after the ack is sent.
                            _exitEvent.Set();
                            response.AddInt16((short)IPC_MESSAGE.STOP_SERVICE_ACK);
                            break;
                        }
                    case (short)IPC_MESSAGE.QUERY_PROCESS:
                        {
                            uint guid = 0;
                            uint error = 0;

                            Process proc = Process.GetCurrentProcess();
                            // The current process ID is returned as the identifier, and error is
                            // always 0.
                            guid = (uint)proc.Id;

                            response.AddUInt16((ushort)IPC_MESSAGE.QUERY_PROCESS_ACK);
                            response.AddUInt32(guid);
                            response.AddUInt32(error);
                            break;
                        }
                    case (short)IPC_MESSAGE.SEND_COMMAND:
                        {
                            string strResponse = string.Empty;
                            int retVal = 0;

                            // The key must come before the command name and parameter in the
                            // request. If it fails, those strings are never read and the reply is
                            // status 99 with a fixed message.
                            if (request.PopAndCheckInternalIPCKey())
                            {
                                string cmdName = request.PopUnicodeStr();
                                string parameter = request.PopUnicodeStr();
                                m_log.DebugFormat("OnIPCMessage: cmdName= {0}, parameter= {1}", cmdName, parameter);
                                retVal = _processor.handleMessage(cmdName, parameter, ref strResponse);
                            }
                            else
                            {
                                retVal = 99;
                                strResponse = "Fail to validate internal IPC key";
                            }
                            m_log.DebugFormat("OnIPCMessage: status={0}, response={1}", retVal, strResponse);
                            // The reply is a 32-bit status (0, 1 or 99) followed by the response
                            // text.
                            response.AddUInt32((uint)retVal);
                            response.AddUnicodeStr(strResponse);
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("[OnIPCMessage] Exception:{0}", e.ToString());
            }
        }

        static string getDbConnectionString()
        {
            // Reads the named connection string from the "/WebApp" configuration.
            AlmeZo.CALLEDOR.Utilities.Configuration.IConnectionString connetionString = new AlmeZo.CALLEDOR.Utilities.Configuration.SystemConnectionStrings("/WebApp", "db_CMConnectionString");
            return connetionString.GetConnectionString();
        }

        /// <summary>
        /// Keeps culture and time-zone caches current after a system time change. Start runs a
        /// hidden form's message loop on a thread of its own. The form subscribes to
        /// SystemEvents.TimeChanged when it loads and unsubscribes when it closes. Stop calls
        /// Application.Exit, which closes the form and ends that loop.
        /// </summary>
        public class TimeZoneMonitor
        {
            public static TimeZoneMonitor Instance { get { return instance; } }

            static readonly TimeZoneMonitor instance = new TimeZoneMonitor();

            private class HiddenForm : System.Windows.Forms.Form
            {
                private readonly IContainer components = null;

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
                    this.AutoScaleDimensions = new SizeF(6F, 13F);
                    this.AutoScaleMode = AutoScaleMode.Font;
                    this.ClientSize = new Size(0, 0);
                    this.FormBorderStyle = FormBorderStyle.None;
                    this.Name = "HiddenForm";
                    this.Text = "HiddenForm";
                    this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
                    this.Load += new System.EventHandler(this.HiddenForm_Load);
                    this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HiddenForm_FormClosing);
                    this.ResumeLayout(false);
                }

                private void HiddenForm_Load(object sender, EventArgs e)
                {
                    Microsoft.Win32.SystemEvents.TimeChanged += new System.EventHandler(this.SystemEvents_TimeChanged);
                }

                private void HiddenForm_FormClosing(object sender, FormClosingEventArgs e)
                {
                    Microsoft.Win32.SystemEvents.TimeChanged -= new System.EventHandler(this.SystemEvents_TimeChanged);
                }

                private void SystemEvents_TimeChanged(object sender, EventArgs e)
                {
                    // Clearing the cached data makes later local-time conversions pick up the
                    // changed clock or time-zone settings.
                    System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
                }
            }

            // Private constructor to ensure there can be only one instance
            private TimeZoneMonitor()
            {
            }

            /// <summary>
            /// Application.Run blocks this thread for as long as the hidden form's message loop
            /// runs.
            /// </summary>
            static private void RunMessagePump()
            {
                Application.Run(new HiddenForm());
            }

            public void Start()
            {
                Thread messageHandlerThread = new Thread(RunMessagePump);
                messageHandlerThread.Start();
            }

            public void Stop()
            {
                Application.Exit();
            }
        }

		static void Main(string[] args)
        {
            m_log.Info("TICAgentForCM.exe begin");

            // The event is created signaled and reset just before the wait loop begins.
            _exitEvent = new ManualResetEvent(true);

            CurlCode globalInitCode = CurlCode.Ok;
            // A curl initialization failure is only logged; startup continues.
            if((globalInitCode = Curl.GlobalInit(CurlInitFlag.All)) != CurlCode.Ok)
            {
                m_log.ErrorFormat("[TICAgentForMDR]: Curl.GlobalInit() return error ({0})", globalInitCode.ToString());
            }
			
            // Allows TLS 1.0, 1.1 and 1.2 for connections this process makes through
            // ServicePointManager.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls|SecurityProtocolType.Tls11|SecurityProtocolType.Tls12;

            string connectString = getDbConnectionString();
            
            TimeZoneMonitor.Instance.Start();

            _processor = new MainProcessor(connectString);

            // When the MDR service is disabled, the processor exists but its agent is not started;
            // a later check_service_status command can resume it.
            if (CMUtility.Instance.CheckMDRServiceStatus())
            {
                _processor.Start();
            }

            _IPChandler = new IPCResponseHandler(OnIPCMessage);
            // From here on requests can reach OnIPCMessage, and _processor is already set by this
            // point.
            _ipcServer = new TICAgentIPCServer(_IPChandler);

            _exitEvent.Reset();
            // Checks every 500 ms until STOP_SERVICE sets the event; the empty body does nothing.
            do
            {

            } while (!_exitEvent.WaitOne(500));

            _processor.Stop();
            // The dropped agent's finalizer stops its log receiver, whose foreground thread would keep the process.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The message loop is ended last, after the agent has stopped.
            TimeZoneMonitor.Instance.Stop();

            m_log.Info("TICAgentForCM.exe end");
        }
    }
}
