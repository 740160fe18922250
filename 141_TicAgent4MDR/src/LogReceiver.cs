/*
 * Accepts one local TCP connection at a time from the plug-in and turns each framed message into a
 * CMLog for the LogSender it was given. Start picks the listen port, saves it with the MDR service
 * state into the plug-in configuration, binds a loopback listener and starts socketThreadReceive.
 * That thread issues BeginAccept and blocks on allDone. AcceptCallback then runs the whole session
 * on the accepting thread and, through ReleaseSocketChannel, sets allDone so that the next accept
 * is issued. Stop sets stopThread and allDone, which ends both loops, and then joins the thread.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.IPC;
using log4net;

namespace TicAgent4MDR
{
    /// <summary>
    /// Receive log data from plug-in, using TCP Socket communication first.
    /// </summary>
    class LogReceiver
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly LogSender logSender;
        /// <summary>
        /// Set as ReceiveTimeout on the channel before each body read. A Receive that waits longer
        /// throws a SocketException, which ends that body read as a failure.
        /// </summary>
        private readonly int RECV_TIMEOUT = LuwakAgentConfigManager.Instance.SOCKET_RECEIVE_TIME_OUT_SEC * 1000; // ms
        private readonly int THREAD_WAITTIMEOUT_DEF = LuwakAgentConfigManager.Instance.SOCKET_TIME_OUT_SEC * 1000; // ms
        /// <summary>
        /// Upper bound for the body length in a header, checked before the body buffer is
        /// allocated. Example: 1000001 ends the session, while 1000000 is accepted.
        /// </summary>
        private readonly int MAX_ONE_LOG_SIZE = 1000000; // byte
        /// <summary>
        /// Sleep between Poll attempts when nothing is readable on the channel.
        /// </summary>
        private readonly int CHECH_SOCKET_TIME = LuwakAgentConfigManager.Instance.LOG_RECEIVE_INTERVAL_SEC * 1000; // ms
        /// <summary>
        /// Shared by the accept loop and AcceptCallback. It is reset before each BeginAccept and
        /// set when a session ends or when Stop is called.
        /// </summary>
        private readonly ManualResetEvent allDone = new ManualResetEvent(false);
        /// <summary>
        /// Replaced in Start when the IPC lookup succeeds. The listener binds whatever value it
        /// holds at that point.
        /// </summary>
        private int socketPort = TICPlugInConfig.PLUGIN_PORT;
        private Socket socketListener = null;
        /// <summary>
        /// The connected plug-in socket. AcceptCallback uses it, and ReleaseSocketChannel closes it
        /// and sets it back to null.
        /// </summary>
        private Socket socketChannel = null;
        /// <summary>
        /// Declared volatile because Stop writes it on the caller's thread while the accept thread
        /// and the callback thread read it.
        /// </summary>
        private volatile bool stopThread = false;
        private Thread socketThread;
        /// <summary>
        /// True while AcceptCallback runs. The accept thread spins on it before closing the
        /// listener, so the listener is closed only after the callback has finished.
        /// </summary>
        private volatile bool socketAcceptRun = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public LogReceiver(ref LogSender inLogSender)
        {
            // Each accepted log that passes both filters is queued on this sender through
            // AddLogQueue.
            logSender = inLogSender;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~LogReceiver()
        {
            // The finalizer runs the same shutdown as Stop: it signals the thread and joins it.
            Stop();
        }

        /// <summary>
        /// Start to receive log
        /// </summary>
        public void Start()
        {
            LOGGER.Info("Log receiver start!");

            try
            {
                // log receive plugin port
                {
                    TICPlugInConfig plugInConfig = new TICPlugInConfig();
                    IPCProcessInfo ipc = new IPCProcessInfo();

                    // When CreatebyFindingValidPort returns false, GetListenPort is not called and
                    // socketPort keeps its field default. When both calls return true, the saved
                    // PluginPort equals the port the listener binds below.
                    if (ipc.CreatebyFindingValidPort("ID_TIC_AGENT_FOR_MDR_LOG", 21006)
                        && ipc.GetListenPort(out socketPort))
                    {
                        plugInConfig.PluginPort = (ushort)socketPort;
                    }

                    // The current MDR service state is stored next to the port, and Save runs once
                    // after both fields are set.
                    if ( CMUtility.Instance.CheckMDRServiceStatus() )
                        plugInConfig.MDRServiceStatus = eMDRServiceStatus.enable;
                    else
                        plugInConfig.MDRServiceStatus = eMDRServiceStatus.disable;
                    
                    plugInConfig.Save();
                }

                // create listen port
                {
                    socketListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Binding to the IPv4 loopback address means only processes on the same
                    // machine can connect. The backlog of 1 fits the one-session-at-a-time loop.
                    socketListener.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.1"), socketPort));
                    socketListener.Listen(1);
                    // Enables TCP keep-alive with 5000 ms of idle time before the first probe and
                    // 5000 ms between probes, so the socket layer detects a peer that disappears
                    // without closing.
                    socketListener.IOControl(IOControlCode.KeepAliveValues, GetKeepAliveSetting(1, 5000, 5000), null);
                }

                socketThread = new Thread(new ThreadStart(socketThreadReceive));
                // As a foreground thread, it keeps the process running until Stop lets it finish.
                socketThread.IsBackground = false;
                socketThread.Start();

                // Make sure the new socket thread is start
                while (!socketThread.IsAlive) ;
            }
            catch (Exception e)
            {
                // Start errors are logged and not rethrown, so the caller receives no exception
                // and the receiver simply stays idle.
                LOGGER.ErrorFormat("Start error: {0}", e.ToString());
                LOGGER.DebugFormat("stacktrace: {0}", e.StackTrace);
            }
        }

        /// <summary>
        /// Stop receiving log
        /// </summary>
        public void Stop()
        {
            // The flag stops both loops. Setting allDone releases the accept thread if it is
            // blocked in WaitOne.
            stopThread = true;
            allDone.Set();
            StatusManager.Instance.SetPluginStatus(PluginControllerStatus.Disconnected);
            // socketThread is null if Start failed before creating it. In that case there is
            // no thread to join.
            if (socketThread != null)
                socketThread.Join();
            LOGGER.Info("Log receiver end!");
        }

        /// <summary>
        /// Builds the 12-byte input for SIO_KEEPALIVE_VALS: three 32-bit values (on/off, idle time
        /// in ms, probe interval in ms) copied in machine byte order at offsets 0, 4 and 8. For (1,
        /// 5000, 5000) on a little-endian host, the first four bytes are 01 00 00 00.
        /// </summary>
        private byte[] GetKeepAliveSetting(int onOff, int keepAliveTime, int keepAliveInterval)
        {
            //default value is "1,216000000,216000000"
            //reffer to the document of SIO_KEEPALIVE_VALS operation
            byte[] inOptionValues = new byte[12];
            Array.Copy(BitConverter.GetBytes(onOff), 0, inOptionValues, 0, 4);
            Array.Copy(BitConverter.GetBytes(keepAliveTime), 0, inOptionValues, 4, 4);
            Array.Copy(BitConverter.GetBytes(keepAliveInterval), 0, inOptionValues, 8, 4);
            return inOptionValues;
        }

        /// <summary>
        /// Runs one pass per connection: reset the event, accept asynchronously, then block until
        /// that session ends or Stop sets the event.
        /// </summary>
        private void socketThreadReceive()
        {
            while (!stopThread)
            {
                // Clearing the event before BeginAccept means the wait below ends only when this
                // accept's session finishes or Stop sets it.
                allDone.Reset();

                LOGGER.Debug("Waiting for plugin connection...");
                StatusManager.Instance.SetPluginStatus(PluginControllerStatus.Disconnected);
                socketListener.BeginAccept(new AsyncCallback(AcceptCallback), socketListener);

                allDone.WaitOne();
            }

            while (socketAcceptRun) ; // Make sure wait accpet end
            // Closing the listener also completes a BeginAccept that is still pending. Its
            // EndAccept then throws ObjectDisposedException, which AcceptCallback logs at debug
            // level.
            socketListener.Close();
            LOGGER.Debug("Log receiver thread end!");
        }

        /// <summary>
        /// Handles a whole plug-in session. Each frame is an 8-byte header followed by a body, and
        /// each complete body is acknowledged with four zero bytes before it is filtered and
        /// queued. Any header, size, body or acknowledgement failure breaks out of the loop, after
        /// which the channel is released.
        /// </summary>
        private void AcceptCallback(IAsyncResult ar)
        {
            socketAcceptRun = true;
            try
            {
                // Get the socket that handles the client request.
                Socket listener = (Socket)ar.AsyncState;
                socketChannel = listener.EndAccept(ar);

                LOGGER.Debug("Plugin connection establish!");
                StatusManager.Instance.SetPluginStatus(PluginControllerStatus.Connected);

                while (!stopThread)
                {
                    // Make sure we can read data
                    if (!socketChannel.Poll(THREAD_WAITTIMEOUT_DEF, SelectMode.SelectRead))
                    {
                        // Nothing became readable within the poll timeout, so the loop sleeps and
                        // polls again, checking stopThread on every round.
                        System.Threading.Thread.Sleep(CHECH_SOCKET_TIME);
                        continue;
                    }

                    // Get log data length
                    long msg_len = -1;
                    byte[] buf = new byte[9];
                    // Poll also reports a closed connection as readable. In that case Receive
                    // returns 0, which fails the size check below. Only 8 of the 9 buffer bytes
                    // are filled.
                    msg_len = socketChannel.Receive(buf, 8, SocketFlags.None);

                    if (msg_len != 8)
                    {
                        // A short header means the frame boundary is lost, so the session ends
                        // instead of trying to resynchronise.
                        LOGGER.ErrorFormat("Error header size: {0}", msg_len);
                        break;
                    }

                    // Both header fields arrive most significant byte first. Reversing each 4-byte
                    // half lets BitConverter read them on a little-endian host. Example: bytes 00
                    // 00 00 05 00 00 01 00 give log_type 5 and log_len 256.
                    Array.Reverse(buf, 0, 4);
                    uint log_type = BitConverter.ToUInt32(buf, 0);
                    Array.Reverse(buf, 4, 4);
                    uint log_len = BitConverter.ToUInt32(buf, 4);

                    if (log_len > MAX_ONE_LOG_SIZE) // Message is not correct, over 1MB
                    {
                        LOGGER.ErrorFormat("Reach maximum log length: {0}", log_len);
                        break;
                    }

                    // Receive Log content
                    byte[] buffer = new byte[log_len + 1];
                    socketChannel.ReceiveTimeout = RECV_TIMEOUT;

                    // index is the write offset into buffer, and left_len is the number of bytes
                    // still owed. The loop ends when left_len reaches 0 or when any error breaks
                    // out.
                    int index = 0;
                    int left_len = (int)log_len;
                    do
                    {
                        try
                        {
                            // Receive may return fewer bytes than asked, so the loop advances
                            // index and left_len until the whole body has arrived. A return of 0
                            // means the peer closed, and the loop then stops.
                            int size = socketChannel.Receive(buffer, index, left_len, SocketFlags.None);
                            if (size == 0)
                            {
                                LOGGER.ErrorFormat("Connection closed reading log content; log type: {0}, received {1} out of {2} bytes", log_type, log_len - left_len, log_len);
                                break;
                            }
                            index += size;
                            left_len -= size;
                        }
                        catch (SocketException se)
                        {
                            LOGGER.ErrorFormat("Socket error {0} reading log content; log type: {1}, received {2} out of {3} bytes", se.ErrorCode, log_type, log_len - left_len, log_len);
                            break;
                        }
                        catch (ObjectDisposedException ode)
                        {
                            LOGGER.ErrorFormat("Socket has been closed unexpectedly: {0}; log type: {1}, received {2} out of {3} bytes", ode.Message, log_type, log_len - left_len, log_len);
                            break;
                        }
                        catch (Exception e)
                        {
                            LOGGER.ErrorFormat("Caugth unexpected exception: {0}; log type: {1}, received {2} out of {3} bytes", e.Message, log_type, log_len - left_len, log_len);
                            LOGGER.DebugFormat("StackTrace: {0}", e.StackTrace);
                            break;
                        }
                    } while (left_len > 0);

                    // A break out of the read loop leaves bytes still owed, so a partial body ends
                    // the session instead of being parsed.
                    if (left_len > 0) // fail condition
                    {
                        LOGGER.ErrorFormat("Failed to receive message body");
                        break;
                    }

                    // Send received response to Plugin
                    {
                        // The acknowledgement is the 4-byte encoding of int 0. It is sent once the
                        // body is complete and before any filtering, so the plug-in receives it
                        // even for logs that are later ignored or fail to parse.
                        int rt = 0;
                        int rt_len = socketChannel.Send(BitConverter.GetBytes(rt), 4, SocketFlags.None);

                        if (4 != rt_len)
                        {
                            LOGGER.ErrorFormat("Failed to send response");
                            break;
                        }
                    }

                    // Add to log queue
                    {
                        // The first filter checks the numeric type as a decimal string, for
                        // example "5", before any parsing. A skipped log goes straight back to
                        // polling.
                        if (!FilterManager.Instance.IncludeLogType(log_type.ToString()))
                        {
                            LOGGER.DebugFormat("Ignore log type:{0}", log_type.ToString());
                            continue;
                        }

                        try
                        {
                            // Parsing happens in the CMLog constructor. A parse failure is logged,
                            // and the session continues with the next frame.
                            CMLog cmLog = new CMLog(log_len, buffer, log_type);

                            // Filter the log sub-type
                            if (!FilterManager.Instance.IncludeLogType(cmLog))
                            {
                                LOGGER.DebugFormat("Ignore log type:{0} by sub-type filter", log_type.ToString());
                                continue;
                            }

                            logSender.AddLogQueue(cmLog);
                            // The receive time is recorded only for logs that pass both filters
                            // and are queued.
                            StatusManager.Instance.SetLogReceiveDateTime();
                        }
                        catch (Exception e)
                        {
                            LOGGER.ErrorFormat("Parser Log fail: {0}", e.Message);
                            LOGGER.DebugFormat("StackTrace: {0}", e.StackTrace);
                        }

                        LOGGER.DebugFormat("Finish receive one log type:{0}, length:{1}", log_type, log_len);
                    }
                }
            }
            catch (ObjectDisposedException odex) // called while waiting for accept
            {
                LOGGER.DebugFormat("End wait accept socket, exception: {0}", odex.Message);
            }
            catch (Exception e)
            {
                LOGGER.ErrorFormat("Receive from plugin error message: {0}", e.Message);
                LOGGER.ErrorFormat("Receive from plugin error: {0}", e.InnerException);
                LOGGER.DebugFormat("StackTrace: {0}", e.StackTrace);
            }

            // Cleared before ReleaseSocketChannel sets allDone, so when the accept thread wakes
            // and leaves its loop, it does not spin on this flag.
            socketAcceptRun = false;
            ReleaseSocketChannel();
            LOGGER.Debug("Log AcceptCallback end!");
        }

        /// <summary>
        /// Shuts down both directions, closes the channel and clears socketChannel, then sets
        /// allDone in every case so socketThreadReceive can issue the next accept or finish. A
        /// SocketException from Shutdown is logged, and Close still runs.
        /// </summary>
        private void ReleaseSocketChannel()
        {
            if (socketChannel != null)
            {
                LOGGER.DebugFormat("Shutdown socket channel");
                try
                {
                    socketChannel.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException se)
                {
                    LOGGER.DebugFormat("Shutdown socket channel error: {0}", se.ErrorCode);
                }

                LOGGER.DebugFormat("close socket channel");
                socketChannel.Close();
                socketChannel = null;
            }

            allDone.Set();
        }
    }
}
