/*
 * Batches logs queued by the receiver, gzip-compresses them and sends the same compressed batch to
 * every Luwak instance, keeping each failed batch as a file for later retry. Start launches
 * LogSendTask and LogResendTask with a shared cancellation token, plus a one-time
 * SendRemainingQueueLogFile pass. LogSendTask drains logQueue and writes a batch that a Luwak did
 * not accept into that Luwak's queue file. LogResendTask later sends and deletes those files and
 * also removes files older than the configured day count once a day. Stop cancels and waits for
 * the two looping tasks, then writes anything still queued to a gzip file keyed by
 * REMAINING_LOG_FILENAME, the same key whose directory SendRemainingQueueLogFile reads at Start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace TicAgent4MDR
{
    class LogSender
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The only state shared between AddLogQueue callers and the send task. ConcurrentQueue
        /// lets the receiver enqueue while the task dequeues.
        /// </summary>
        private readonly ConcurrentQueue<CMLog> logQueue = new ConcurrentQueue<CMLog>();
        /// <summary>
        /// Reaching this count triggers an immediate send, and a single batch never takes more than
        /// this many logs.
        /// </summary>
        private readonly int LOG_SEND_MAXIMUM_QUEUE_SIZE = LuwakAgentConfigManager.Instance.LOG_QUEUE_SIZE;
        private readonly int CHECK_SEND_TIMER_MS = LuwakAgentConfigManager.Instance.LOG_SEND_INTERVAL_SEC * 1000;
        /// <summary>
        /// Number of seconds a non-empty queue may wait before a batch is sent even though it is
        /// below LOG_SEND_MAXIMUM_QUEUE_SIZE.
        /// </summary>
        private readonly int FORCE_SEND_TIME_SEC = LuwakAgentConfigManager.Instance.LOG_SEND_FORCE_SEC;

        private readonly int RESEND_QUEUE_FILE_TIME_SEC = LuwakAgentConfigManager.Instance.LOG_RESEND_INTERVAL_SEC;
        private readonly int MAX_QUEUE_LOG_FILE_COUNT = LuwakAgentConfigManager.Instance.LOG_QUEUE_MAX_FILE;
        /// <summary>
        /// Stored negated so that AddDays moves back in time. With log_file_max_day set to 3, files
        /// created before midnight three days ago are deleted.
        /// </summary>
        private readonly double LOG_FILE_MAX_DAY = -1 * LuwakAgentConfigManager.Instance.LOG_FILE_MAX_DAY;
        /// <summary>
        /// The pattern "*" plus the log extension, used for every queue directory scan.
        /// </summary>
        private readonly string searchParam = "*" + LuwakAgentConfigManager.EXT_NAME_LOG;
        /// <summary>
        /// A new source is created on each Start. Its token is passed only to the send and resend
        /// tasks.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;
        private CancellationToken cancelToken;
        private Task runSendTask;
        private Task runReSendTask;

        /// <summary>
        /// Start the log sender task
        /// </summary>
        public void Start()
        {
            LOGGER.Info("Log send start!");
            cancelTokenSource = new CancellationTokenSource();
            cancelToken = cancelTokenSource.Token;

            runSendTask = Task.Run(() => { return LogSendTask(cancelToken); });

            LOGGER.Info("Log resend start!");
            // The one-time queue file pass started next receives no token.
            runReSendTask = Task.Run(() => { return LogResendTask(cancelToken); });

            // start the thread to send queue log files
            Task.Run(() => { return SendRemainingQueueLogFile(); });
        }

        /// <summary>
        /// Stop the log sender task
        /// </summary>
        public void Stop()
        {
            // If Start was never called there is nothing to cancel, but any queued logs are still
            // saved below.
            if (cancelTokenSource != null)
            {
                cancelTokenSource.Cancel();

                try
                {
                    // Each task catches its own exceptions, including the cancellation, so Wait
                    // normally returns once the task sees the token at the top of its loop. That
                    // can take up to one sleep interval plus any send in progress.
                    runSendTask.Wait();
                    runReSendTask.Wait();
                }
                catch (Exception e)
                {
                    LOGGER.ErrorFormat("Message: {0}", e.Message);
                    LOGGER.ErrorFormat("Exception: {0}", e.InnerException);
                    LOGGER.DebugFormat("stacktrace: {0}", e.StackTrace);
                }
            }

            LOGGER.Info("Log send end!");

            // Runs only after the waits above, so the final drain does not compete with a batch
            // dequeue from the send task.
            SaveRemainingLogToFile();
        }

        /// <summary>
        /// Add log to log queue
        /// </summary>
        /// <param name="cmLog">CMLog</param>
        public void AddLogQueue(CMLog cmLog)
        {
            // There is no size limit here. The queue shrinks only when the send task or Stop
            // drains it.
            logQueue.Enqueue(cmLog);
        }

        /// <summary>
        /// Send task, will send data directly
        /// </summary>
        /// <param name="ct">CancellationToken</param>
        /// <returns></returns>
        private async Task LogSendTask(CancellationToken ct)
        {
            LOGGER.Info("Log sender task start!");
            try
            {
                // Cancellation support
                if (ct.IsCancellationRequested)
                {
                    LOGGER.DebugFormat("Log sender worker<{0}> has been cancelled.", Task.CurrentId);
                    // This raises OperationCanceledException, which the outer catch logs at info
                    // level, and the task then ends normally.
                    ct.ThrowIfCancellationRequested();
                }

                // record send timer, used to check count the time period (s) to force send
                DateTime sendTimer = DateTime.Now;

                while (true)
                {
                    // Cancellation support
                    if (ct.IsCancellationRequested)
                    {
                        LOGGER.DebugFormat("Log sender worker<{0}> has been cancelled.", Task.CurrentId);
                        ct.ThrowIfCancellationRequested();
                        break;
                    }

                    // reset send timer if empty log queue
                    if (logQueue.Count == 0)
                    {
                        sendTimer = DateTime.Now;
                        Thread.Sleep(CHECK_SEND_TIMER_MS);
                        continue;
                    }

                    LOGGER.DebugFormat("queue size: {0}", logQueue.Count);

                    // Check Force send log
                    TimeSpan ts = DateTime.Now - sendTimer;

                    // Duration gives the absolute span, so a clock moved backwards still counts as
                    // elapsed time.
                    if (logQueue.Count >= LOG_SEND_MAXIMUM_QUEUE_SIZE ||
                        ts.Duration().TotalSeconds >= FORCE_SEND_TIME_SEC)
                    {
                        try
                        {
                        using (var dataStream = new MemoryStream())
                        {
                            using (var gzStream = new GZipStream(dataStream, CompressionMode.Compress))
                            {
                                // Count is read once. The loop below stops at that many logs or
                                // when the queue runs empty, whichever comes first.
                                int size = logQueue.Count;

                                if (size >= LOG_SEND_MAXIMUM_QUEUE_SIZE)
                                    size = LOG_SEND_MAXIMUM_QUEUE_SIZE;

                                CMLog cmLog;
                                int cnt = 0;

                                while (logQueue.TryDequeue(out cmLog))
                                {

                                    // Each log's JSON is written back to back as UTF-8 into the
                                    // one gzip stream.
                                    string sJsonLog = cmLog.ToJson();
                                    var sb = Encoding.UTF8.GetBytes(sJsonLog);
                                    gzStream.Write(sb, 0, sb.Length);

                                    if (++cnt >= size) break;
                                }
                            }

                            // copy data to byte[] for next thread using
                            byte[] zipArray = dataStream.ToArray();

                            // gzStream was disposed at the end of its using block, which flushes
                            // the gzip trailer into dataStream. ToArray still works on a closed
                            // MemoryStream. The same zipArray is then offered to every Luwak.
                            foreach (KeyValuePair<string, LuwakInstance> pair in LuwakManager.Instance.Luwaks)
                            {
                                LuwakInstance luwak = pair.Value;

                                bool isSuccess = false;

                                // Validation runs per Luwak for each batch. A failed validation is
                                // handled the same way as a failed send.
                                ValidateMsgType validateResult = luwak.ValidateAgentGuid();
                                if (validateResult == ValidateMsgType.LUWAK_MSG_SUCCESS)
                                {
                                    try
                                    {
                                        isSuccess = await luwak.SendData(zipArray);
                                    }
                                    catch (Exception e)
                                    {
                                        LOGGER.ErrorFormat("Send log to Luwak: <{0}> fail: {1}", luwak.Name, e.Message);
                                        isSuccess = false;
                                    }
                                }
                                else
                                {
                                    // Can't validate with Luwak server, ignore directly
                                    LOGGER.WarnFormat("Skip send log! Can't validate agent with Luwak server: <{0}> (URL: {1})", luwak.Name, luwak.URL);
                                    isSuccess = false;
                                }

                                // Only a Luwak that did not accept the batch gets it as a file at
                                // its GetQueueLogFilePath path. LogResendTask can retry that file
                                // without holding back the other Luwaks.
                                if (!isSuccess)
                                {
                                    // Save
                                    using (var fileStream = File.Create(LuwakAgentConfigManager.Instance.GetQueueLogFilePath(luwak.Name)))
                                    {
                                        // write the compressed data to the file
                                        fileStream.Write(zipArray, 0, zipArray.Length);
                                    }
                                }
                                else
                                {
                                    StatusManager.Instance.SetLogSendDateTime(luwak.Name);

                                    // With debug backup on, a successfully sent batch is also
                                    // written under the backup extension.
                                    if (LuwakAgentConfigManager.Instance.DEBUG_BACKUP_RAW_LOG)
                                    {
                                        string debugTargetFile = LuwakAgentConfigManager.Instance.GetQueueLogFilePath(luwak.Name) + LuwakAgentConfigManager.EXT_NAME_BACKUP;

                                        using (FileStream fileStream = File.Create(debugTargetFile))
                                        {
                                            fileStream.Write(zipArray, 0, zipArray.Length);
                                        }

                                        LOGGER.DebugFormat("Save backup raw log: {0}", debugTargetFile);
                                    }
                                }
                            }

                        }
                        }
                        catch (Exception e)
                        {
                            // The error is logged, and the timer is still reset below, so the next
                            // send waits again for the size limit or the force time.
                            LOGGER.ErrorFormat("Message: {0}", e.Message);
                            LOGGER.ErrorFormat("Exception: {0}", e.InnerException);
                            LOGGER.DebugFormat("stacktrace: {0}", e.StackTrace);
                        }

                        sendTimer = DateTime.Now;
                    }
                    Thread.Sleep(CHECK_SEND_TIMER_MS);
                }
            }
            catch (OperationCanceledException e)
            {
                LOGGER.InfoFormat("Cancel task<{0}>: {1}", Task.CurrentId, e.Message);
            }
            catch (Exception e)
            {
                LOGGER.ErrorFormat("Message: {0}", e.Message);
                LOGGER.ErrorFormat("Exception: {0}", e.InnerException);
                LOGGER.DebugFormat("stacktrace: {0}", e.StackTrace);
            }

            LOGGER.Info("Log sender end!");
        }

        /// <summary>
        /// Save remaining log to queue file
        /// </summary>
        private void SaveRemainingLogToFile()
        {
            LOGGER.Info("Save remaining logs to file");

            if (logQueue.Count == 0)
                return;

            string queuePath = LuwakAgentConfigManager.Instance.GetQueueLogFilePath(LuwakAgentConfigManager.REMAINING_LOG_FILENAME);

            using (var dataStream = File.Create(queuePath))
            using (GZipStream gzStream = new GZipStream(dataStream, CompressionMode.Compress))
            {
                CMLog cmLog;
                while (logQueue.TryDequeue(out cmLog))
                {
                    string sJsonLog = cmLog.ToJson();
                    var sb = Encoding.UTF8.GetBytes(sJsonLog);
                    gzStream.Write(sb, 0, sb.Length);
                }
            }
        }

        /// <summary>
        /// Runs once per Start, and its task is not stored, so Stop neither cancels nor waits for
        /// it. It first deletes files past the day limit, then sends each remaining file to every
        /// Luwak. A Luwak that fails or cannot be validated gets a copy under the same name in its
        /// own queue directory, for LogResendTask to retry. The source file is deleted after all
        /// Luwaks have been tried.
        /// </summary>
        private async Task SendRemainingQueueLogFile()
        {
            LOGGER.Info("send queue files to all Luwak");

            // remove more than 3 days
            DateTime deleteDateTime = DateTime.Today.AddDays(LOG_FILE_MAX_DAY);

            string queuePath = LuwakAgentConfigManager.Instance.GetQueuePath(LuwakAgentConfigManager.REMAINING_LOG_FILENAME);
            DirectoryInfo di = new DirectoryInfo(queuePath);
            foreach (FileInfo fi in di
                .EnumerateFiles(searchParam)
                .Where(s => s.CreationTime < deleteDateTime))
            {
                DeleteLogFile(fi.FullName, true);
            }

            foreach (FileInfo fileInfo in FileUtility.GetFileList(queuePath, searchParam))
            {
                // send remaining queue log files to each Luwak
                byte[] fileByteArray = File.ReadAllBytes(fileInfo.FullName);

                foreach (KeyValuePair<string, LuwakInstance> pair in LuwakManager.Instance.Luwaks)
                {
                    LuwakInstance luwak = pair.Value;

                    bool isSuccess = false;

                    ValidateMsgType validateResult = luwak.ValidateAgentGuid();
                    if (validateResult == ValidateMsgType.LUWAK_MSG_SUCCESS)
                    {
                        isSuccess = await luwak.SendData(fileByteArray);
                    }
                    else
                    {
                        //Can't validate with Luwak server, ignore directly
                        LOGGER.WarnFormat("Skip send log! Can't validate agent with Luwak server: <{0}> (URL: {1})", luwak.Name, luwak.URL);
                        isSuccess = false;
                    }

                    if (!isSuccess)
                    {
                        // save the file to each file-queue
                        LOGGER.ErrorFormat("Error send to Luwak: {0}, queue file: {1}", luwak.Name, fileInfo.FullName);

                        string filePath = Path.Combine(LuwakAgentConfigManager.Instance.GetQueuePath(luwak.Name), fileInfo.Name);
                        // Copying into the per-Luwak queue directory is what places the file in
                        // LogResendTask's scan for that Luwak.
                        File.Copy(fileInfo.FullName, filePath);
                        LOGGER.ErrorFormat("copy {0} to {1}", fileInfo.FullName, filePath);
                    }
                    else
                    {
                        StatusManager.Instance.SetLogSendDateTime(luwak.Name);
                    }
                }

                // Delete the file from temp-queue
                DeleteLogFile(fileInfo.FullName, false);
            }
        }

        /// <summary>
        /// Send the queue file thread
        /// </summary>
        /// <param name="ct">CancellationToken</param>
        private async Task LogResendTask(CancellationToken ct)
        {
            LOGGER.Info("Send queue files to each Luwak task start");
            DateTime checkOldFileDateTime = DateTime.Today;
            DateTime resendTimer = DateTime.Now;
            try
            {
                // Cancellation support
                if (ct.IsCancellationRequested)
                {
                    LOGGER.DebugFormat("Log resender worker<{0}> has been cancelled.", Task.CurrentId);
                    ct.ThrowIfCancellationRequested();
                }

                while (true)
                {
                    // Cancellation support
                    if (ct.IsCancellationRequested)
                    {
                        LOGGER.DebugFormat("Log resender worker<{0}> has been cancelled.", Task.CurrentId);
                        ct.ThrowIfCancellationRequested();
                    }

                    // Run at the beginning of the new day or the initial time for clean up
                    if (checkOldFileDateTime < DateTime.Now)
                    {
                        // remove more than 3 days
                        DateTime deleteDateTime = DateTime.Today.AddDays(LOG_FILE_MAX_DAY);

                        foreach (KeyValuePair<string, LuwakInstance> pair in LuwakManager.Instance.Luwaks)
                        {
                            LuwakInstance luwak = pair.Value;
                            string queuePath = LuwakAgentConfigManager.Instance.GetQueuePath(luwak.Name);
                            DirectoryInfo di = new DirectoryInfo(queuePath);
                            foreach (FileInfo fi in di
                                .EnumerateFiles(searchParam)
                                .Where(s => s.CreationTime < deleteDateTime))
                            {
                                DeleteLogFile(fi.FullName, true);
                            }
                        }

                        // The next cleanup is due at tomorrow's midnight.
                        checkOldFileDateTime = DateTime.Today.AddDays(1);
                    }

                    // Check duration
                    TimeSpan ts = DateTime.Now - resendTimer;

                    if (ts.Duration().TotalSeconds < RESEND_QUEUE_FILE_TIME_SEC)
                    {
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }

                    try
                    {
                    // Send queue files to each Luwak
                    foreach (KeyValuePair<string, LuwakInstance> pair in LuwakManager.Instance.Luwaks)
                    {
                        LuwakInstance luwak = pair.Value;
                        ValidateMsgType validateResult = luwak.ValidateAgentGuid();
                        if (validateResult != ValidateMsgType.LUWAK_MSG_SUCCESS)
                        {
                            //Can't validate with Luwak server, ignore directly
                            LOGGER.WarnFormat("Skip send log! Can't validate agent with Luwak server: <{0}> (URL: {1})", luwak.Name, luwak.URL);
                            continue;
                        }

                        string queuePath = LuwakAgentConfigManager.Instance.GetQueuePath(luwak.Name);

                        // Files are sent in the order GetFileList returns them. The first failure
                        // stops this Luwak's pass and leaves that file and the rest for the next
                        // pass, and the loop moves on to the next Luwak.
                        foreach (FileInfo fileInfo in FileUtility.GetFileList(queuePath, searchParam))
                        {
                            if (!await luwak.SendData(File.ReadAllBytes(fileInfo.FullName)))
                            {
                                LOGGER.ErrorFormat("Stop send to Luwak due to error send to Luwak: {0}, queue file: {1}", luwak.Name, fileInfo.FullName);
                                break;
                            }

                            // A file is deleted only after its send succeeded, so a failed file is
                            // kept for the next pass.
                            DeleteLogFile(fileInfo.FullName, false);

                            StatusManager.Instance.SetLogSendDateTime(luwak.Name);

                            // Send and delete one file, and then sleep some time to prevent receiver had no time to send new data
                            System.Threading.Thread.Sleep(LuwakAgentConfigManager.Instance.SEND_FILE_INTERVAL_MS);
                        }
                    }
                    }
                    catch (Exception e)
                    {
                        LOGGER.ErrorFormat("Message: {0}", e.Message);
                        LOGGER.ErrorFormat("Exception: {0}", e.InnerException);
                        LOGGER.DebugFormat("stacktrace: {0}", e.StackTrace);
                    }

                    // Reset even after a failed pass, so retries are spaced by the full interval.
                    resendTimer = DateTime.Now;
                }
            }
            catch (OperationCanceledException e)
            {
                LOGGER.InfoFormat("Cancel task<{0}>: {1}", Task.CurrentId, e.Message);
            }
            catch (Exception e)
            {
                LOGGER.ErrorFormat("Message: {0}", e.Message);
                LOGGER.ErrorFormat("Exception: {0}", e.InnerException);
                LOGGER.DebugFormat("stacktrace: {0}", e.StackTrace);
            }

            LOGGER.Info("Log Resend thread stop!");
        }

        /// <summary>
        /// Removes a processed queue file or, with DEBUG_BACKUP_RAW_LOG on, renames it by appending
        /// the backup extension. isMaximum only adds the info message about the age policy. Errors
        /// are logged and not thrown, so callers continue their loops.
        /// </summary>
        private void DeleteLogFile(string path, bool isMaximum)
        {
            try
            {
                if (LuwakAgentConfigManager.Instance.DEBUG_BACKUP_RAW_LOG)
                {
                    string debugTargetFile = path + LuwakAgentConfigManager.EXT_NAME_BACKUP;
                    File.Move(path, debugTargetFile);
                    LOGGER.DebugFormat("Save backup raw log: {0}", debugTargetFile);
                }
                else
                {
                    File.Delete(path);
                }

                if (isMaximum)
                {
                    LOGGER.InfoFormat("Reach maximum file policy, delete file: {0}", path);
                }
            }
            catch (Exception e)
            {
                LOGGER.ErrorFormat("Delete file: {0}, fail: {1}", path, e.Message);
            }
        }
    }
}
