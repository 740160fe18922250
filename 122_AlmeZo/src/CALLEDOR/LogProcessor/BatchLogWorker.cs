/*
 * Moves one batch of queued messages into SQL Server. Run takes a MessageReceiveHandlerArgs as its
 * state and picks a handler for each message by label; the handlers parse the messages into typed
 * tables inside a shared DataSet. Each resulting table is then bulk-copied into the SQL table of
 * the same name. When advanced error handling is on, a listed SQL error number makes the copy
 * sleep and retry, and it pauses the reader meanwhile. Whatever the outcome, the finally block
 * reports elapsed time through the message collection and disposes it.
 */
using System;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.DB;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

using System.Globalization;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class BatchLogWorker
    {
        /// <summary>
        /// the factory object for generating batch handler.
        /// </summary>
        private IBatchHandlerFactory m_handlerFactory;

        /// <summary>
        /// the connection to use.
        /// </summary>
        private IAutoConn m_conn;

        /// <summary>
        /// Bulk-copy timeout in seconds, applied to every SqlBulkCopy that Run creates; set it
        /// through BulkTimeoutSec before Run is called.
        /// </summary>
        private int m_bulkTimeoutSec = System.Int32.MaxValue;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handlerFactory">the factory for generating batch handler</param>
        /// <param name="conn">the connection to use</param>
        public BatchLogWorker(IBatchHandlerFactory handlerFactory, IAutoConn conn)
        {
            // Both dependencies are required; the exception carries no parameter name, so the
            // message does not say which one was null.
            if (handlerFactory == null || conn == null)
            {
                throw new ArgumentNullException();
            }

            m_handlerFactory = handlerFactory;
            m_conn = conn;
        }

        /// <summary>
        /// Write the content from data table to SQL table without retry.
        /// </summary>
        private void WriteToTable(SqlBulkCopy sqlBulkCopy, DataTable dataTable)
        {
            sqlBulkCopy.WriteToServer(dataTable);

            return;
        }

        /// <summary>
        /// Write the content from data table to SQL table with retry.
        /// </summary>
        private void WriteToTableWithRetry(SqlBulkCopy sqlBulkCopy, DataTable dataTable)
        {
            // Loops until WriteToServer succeeds, with no retry limit. Only a SqlException whose
            // Number is in the retry set leads to a sleep and another attempt; other SqlExceptions
            // and every other exception type leave the method.
            Logger.Instance.Info("[BatchLogWorker:WriteToTableWithRetry] =====>");

            while (true)
            {
                try
                {
                    sqlBulkCopy.WriteToServer(dataTable);
                }
                catch (SqlException ex)
                {
                    Logger.Instance.ErrorFormat("[BatchLogWorker:WriteToTableWithRetry]: An error occurred in SQL, Number = {0}\n{1}",
                        ex.Number,
                        ex.ToString());
                    // Example: with RetryIntervalInSec = 30, each retryable failure sleeps 30 *
                    // 1000 = 30000 ms before the same table is written again.
                    if (m_mshArgs.NeedToRetry(ex.Number))
                    {
                        // Interrupt log processing so that the writer can clear its input queue.
                        if (m_mshArgs.GetMsmqReaderState() == MQBatchReaderState.running)
                        {
                                m_mshArgs.SetMsmqReaderState(MQBatchReaderState.stop);
                        }
                        Logger.Instance.ErrorFormat("[BatchLogWorker:WriteToTableWithRetry]: Sleep for {0}sec(s), and retry ...",
                            m_mshArgs.RetryIntervalInSec);
                        System.Threading.Thread.Sleep(m_mshArgs.RetryIntervalInSec * 1000);
                    }
                    else
                    {
                        // A non-retryable error goes up to Run's outer catch, which logs it; the
                        // remaining tables of this batch are then not written.
                        throw ex;
                    }
                    continue;
                }
                break;
            }

            // Runs only after a successful write. It puts a stopped reader back to running,
            // whichever caller stopped it.
            if (m_mshArgs.GetMsmqReaderState() == MQBatchReaderState.stop)
            {
                // All data has been processed (written into SLF->CLF->DB), so the log handler should quit "stop" status.
                m_mshArgs.SetMsmqReaderState(MQBatchReaderState.running);
            }

            Logger.Instance.Info("[BatchLogWorker:WriteToTableWithRetry] <=====");
        }

        /// <summary>
        /// Assigned at the start of each Run and read by WriteToTableWithRetry, so the retry path
        /// depends on Run having set it first.
        /// </summary>
        private MessageReceiveHandlerArgs m_mshArgs;

        /// <summary>
        /// the entre of worker.
        /// </summary>
        public void Run(object state)
        {
            // The culture is set per thread: en-US by default and fr-FR when SQLInfo.g_isFRSQL is
            // true. It governs culture-sensitive parsing and formatting done on this thread,
            // including the handlers' work.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", true);
            if (SQLInfo.g_isFRSQL)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR", true);

            }

            m_mshArgs = (MessageReceiveHandlerArgs)state;

            MessageCollection messageCollection = m_mshArgs.logMessages;

            Stopwatch sw = Stopwatch.StartNew();
            SqlBulkCopy sqlBulkCopy = null;
            SqlBulkCopy sqlBulkCopy2 = null;

            try
            {
                // load message
                using (DataSet ds = new DataSet())
                {
                    // The using block disposes the injected connection when it ends, so the m_conn
                    // given to the constructor is not usable after this Run.
                    using (m_conn)
                    {
                        // Each message has its own try, so a message that fails to parse, or whose
                        // label has no usable handler, is logged and skipped while the rest of the
                        // batch continues.
                        foreach (System.Messaging.Message msg in messageCollection)
                        {
                            try
                            {
                                // get message handler, and parsing message,
                                // to strong type data table
                                m_handlerFactory.GetHandler(msg.Label)
                                                .HandleMessage(msg, ds);
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.Warn("Unable to handle message.", ex);
                            }
                        }

                        // write to sql
                        foreach (DataTable dt in ds.Tables)
                        {
                            // whos will according the msg header and create it.
                            // destination table name will be known in sql servr time

                            // to solve the batch inserting failure issue.
                            if (dt.TableName == "tb_CasMachineList" || dt.TableName == "tb_CasPolicyInfoList" || dt.TableName == "tb_CasVirtualUserList")
                            {
                                // the SqlBulkCopyOptions.FireTriggers argument lets the insert into these tables fire their triggers
                                sqlBulkCopy2 = new SqlBulkCopy(m_conn.SqlConn.ConnectionString, SqlBulkCopyOptions.FireTriggers);

                                // This SqlBulkCopy opens its own connection from the connection
                                // string rather than reusing the open m_conn.SqlConn. A BatchSize
                                // equal to the row count sends the whole table in one batch; an
                                // empty table gives BatchSize 0, which SqlBulkCopy also treats as
                                // a single batch.
                                sqlBulkCopy2.BatchSize = dt.Rows.Count;
                                sqlBulkCopy2.BulkCopyTimeout = m_bulkTimeoutSec;

                                sqlBulkCopy2.DestinationTableName = dt.TableName;

                                if (m_mshArgs.EnableAdvancedDbErrorHandlingWhenInsertingLog)
                                {
                                    WriteToTableWithRetry(sqlBulkCopy2, dt);
                                }
                                else
                                {
                                    WriteToTable(sqlBulkCopy2, dt);
                                }
                            }
                            else
                            {
                                // Other tables reuse the already open connection and take no
                                // FireTriggers option.
                                sqlBulkCopy = new SqlBulkCopy(m_conn.SqlConn);

                                sqlBulkCopy.BatchSize = dt.Rows.Count;
                                sqlBulkCopy.BulkCopyTimeout = m_bulkTimeoutSec;

                                sqlBulkCopy.DestinationTableName = dt.TableName;

                                if (m_mshArgs.EnableAdvancedDbErrorHandlingWhenInsertingLog)
                                {
                                    WriteToTableWithRetry(sqlBulkCopy, dt);
                                }
                                else
                                {
                                    WriteToTable(sqlBulkCopy, dt);  
                                }
                            }

                            // clear all logs
                            // redundant/might be unneccessary code, since it will be
                            // cleared later.
                            Logger.Instance.DebugFormat("{0} records are written to {1}", dt.Rows.Count, dt.TableName);
                            dt.Clear();
                            dt.Dispose();
                        }

                        ds.Clear();
                        ds.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the finally block always runs the
                // completion steps.
                Logger.Instance.WarnFormat("Unable to execute batch insertion.\n{0}", ex.ToString());
            }
            finally
            {
                sw.Stop();// end stopwatch
                // ElapsedTicks counts Stopwatch ticks, whose unit is set by Stopwatch.Frequency
                // and is not the TimeSpan tick unit. The event is raised whether the insertion
                // succeeded or not.
                messageCollection.RaiseProcessedEvent(this, sw.ElapsedTicks);
                messageCollection.Dispose();
                messageCollection = null;

                if (sqlBulkCopy != null)
                {
                    ((IDisposable)sqlBulkCopy).Dispose();
                }

                if (sqlBulkCopy2 != null)
                {
                    ((IDisposable)sqlBulkCopy2).Dispose();
                }
            }
        }

        public int BulkTimeoutSec
        {
            get
            {
                return m_bulkTimeoutSec;
            }
            set
            {
                m_bulkTimeoutSec = value;
            }
        }
    }
}
