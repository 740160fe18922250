/*
 * Polling reader that drains one MSMQ queue into SQL Server. Run waits on the exit event for the
 * configured interval; each time the wait times out it calls ReceiveMessage. ReceiveMessage reads
 * up to m_maxRecvCount messages from the queue named CALLEDOR_status15Queue only. It parses them
 * into a DataSet through the handler factory and bulk-copies every table in batches of 500. When
 * advanced error handling is on, SQL errors whose numbers are in the configured list cause a sleep
 * and retry, both when getting a connection and when writing. After the exit event fires, every
 * configured queue is closed.
 */
using System;
using System.Data;
using System.Collections.ObjectModel;
using System.Threading;
using System.Globalization;
using AlmeZo.CALLEDOR.Utilities.DB;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Diagnostics;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    /// <summary>
    /// MQ message batch reader, using the SqlBulkCopy class to boost up
    /// the performance of write to database.
    /// </summary>
    internal class MQStatusLogBatchReader
    {    
        /// <summary>
        /// the connection pool
        /// </summary>
        private IConnectionPool m_connPool;
        /// <summary>
        /// Chooses a message handler by label; built in the constructor from the same file as the
        /// table factory.
        /// </summary>
        private IBatchHandlerFactory m_handlerFactory;
        /// <summary>
        /// Supplies the cached table schemas that the handlers fill.
        /// </summary>
        private IDataTableFactory m_tableFactory;
        /// <summary>
        /// Largest number of messages taken from the queue by a single BatchReadMax call.
        /// </summary>
        private int m_maxRecvCount;

        /// <summary>
        /// the interval.
        /// </summary>
        private TimeSpan m_interval;

        /// <summary>
        /// the collection of queue to process.
        /// </summary>
        private Collection<CALLEDORQueue> m_batchQueues;

        /// <summary>
        /// the event for stopping.
        /// </summary>
        private ManualResetEvent m_exitEvent;

        /// <summary>
        /// the error numbers of SQL Server Error Log for retry.
        /// </summary>
        private Dictionary<int, int> m_dictSqlServerErrorList;
        /// <summary>
        /// The interval of retry.
        /// </summary>
        private int m_iRetryIntervalInSec;
        /// <summary>
        /// default retry interval = 30.
        /// </summary>
        private const int iDefaultRetryIntervalInSec = 30;
        /// <summary>
        /// If true, will retry when there are temporary SQL errors.
        /// </summary>
        private bool m_bEnableAdvancedDbErrorHandlingWhenInsertingLog;

        /// <summary>
        /// Bulk-copy timeout in seconds, applied to the shared SqlBulkCopy for each table.
        /// </summary>
        private int m_bulkTimeoutSec = System.Int32.MaxValue;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="span">the interval of receiving message</param>
        /// <param name="receiveCount">receive count</param>
        /// <param name="batchQueues">queues for collection.</param>
        /// <param name="exitEvent"></param>
        public MQStatusLogBatchReader(TimeSpan span, int receiveCount, 
                                Collection<CALLEDORQueue> batchQueues,ManualResetEvent exitEvent,
                                IConnectionPool connpool, string filename)
		{
            m_batchQueues = batchQueues;
            m_maxRecvCount      = receiveCount;
            m_interval          = span;
            m_connPool          = connpool;
            m_exitEvent         = exitEvent;

            // important make table factory and handler factory first, 
            // and then, others
            this.m_tableFactory   = new TmDataTableFactory( filename, connpool );
            // TmDataTableFactory reads the schema of every destination table from the database
            // while it is being constructed, so this constructor throws if a schema cannot be
            // loaded.
            this.m_handlerFactory = new MQMessageHandlerFactory( filename, this.m_tableFactory );

            // Both values go through their properties. Retry is off by default, and the error list
            // stays null, so NeedToRetry returns false until sqlServerErrorList is assigned.
            RetryIntervalInSec = iDefaultRetryIntervalInSec;
            EnableAdvancedDbErrorHandlingWhenInsertingLog = false;
        }

        /// <summary>
        /// judge whether the error number is in the error number list to retry
        /// </summary>
        /// <param name="iErrNum"></param>
        /// <returns></returns>
        public bool NeedToRetry(int iErrNum)
        {
            // With no list assigned, no error is retryable. Only the dictionary keys are checked;
            // the values are not used here.
            if (m_dictSqlServerErrorList == null)
            {
                return false;
            }

            return m_dictSqlServerErrorList.ContainsKey(iErrNum);
        }

        public bool EnableAdvancedDbErrorHandlingWhenInsertingLog
        {
            get
            {
                return m_bEnableAdvancedDbErrorHandlingWhenInsertingLog;
            }
            set
            {
                m_bEnableAdvancedDbErrorHandlingWhenInsertingLog = value;
            }
        }

        public int RetryIntervalInSec
        {
            get
            {
                return m_iRetryIntervalInSec;
            }
            set
            {
                // Zero or a negative value falls back to the default, so setting 0 or -5 gives 30
                // seconds.
                if (value <= 0)
                {
                    m_iRetryIntervalInSec = iDefaultRetryIntervalInSec;
                }
                else
                {
                    m_iRetryIntervalInSec = value;
                }
            }
        }

        /// <summary>
        /// This property is write-only; it replaces the set of SQL error numbers that NeedToRetry
        /// treats as retryable.
        /// </summary>
        public Dictionary<int, int> sqlServerErrorList
        {
            set
            {
                m_dictSqlServerErrorList = value;
            }
        }

        /// <summary>
        /// receiving thread main loop.
        /// </summary>
        public void Run()
        {
            Logger.Instance.Info( "Status Log Reader (.Net) started successfully." );

            while( true )
            {
                // WaitOne returns true as soon as the exit event is signalled, which ends the
                // loop, and false when the timeout elapses, which starts a poll. Example: a
                // 5-second span waits 5000 ms between polls.
                if( m_exitEvent.WaitOne( (int)m_interval.TotalMilliseconds, false ) )
                {
                    break;
                }
                
                try
                {
                    // Exceptions are logged and the loop keeps polling, so one failed cycle does
                    // not stop the reader.
                    ReceiveMessage();
                }
                catch( Exception ex )
                {
                    Logger.Instance.ErrorFormat( "Message receiving error. Message=[{0}]", ex );
                }
            }

            Logger.Instance.Info("Log Process (.Net) received stop signal.");
            // Runs only after the stop signal; it closes every configured queue, including those
            // ReceiveMessage never reads.
            foreach( CALLEDORQueue queue in m_batchQueues )
            {
                queue.MessageQueue.Close();
            }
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
            Logger.Instance.Info("[MQStatusLogBatchReader:WriteToTableWithRetry]: ================>");

            // Rows are sent in chunks of BatchSize, or as a single chunk when BatchSize is 0, and
            // each chunk is retried on its own, so chunks already written are not sent again.
            // Example: 1200 rows with BatchSize 500 gives chunks of 500, 500 and 200.
            int batchSize = sqlBulkCopy.BatchSize > 0 ? sqlBulkCopy.BatchSize : dataTable.Rows.Count;
            int start = 0;
            while (start < dataTable.Rows.Count)
            {
            int count = Math.Min(batchSize, dataTable.Rows.Count - start);
            DataRow[] rows = new DataRow[count];
            for (int i = 0; i < count; i++)
            {
                rows[i] = dataTable.Rows[start + i];
            }
            while (true)
            {
                try
                {
                    // The DataRow[] overload writes only the rows of the current chunk.
                    sqlBulkCopy.WriteToServer(rows);
                }
                catch (SqlException ex)
                {
                    Logger.Instance.ErrorFormat("[MQStatusLogBatchReader:WriteToTableWithRetry]: An error occurred in SQL, Number = {0}\n{1}",
                                                ex.Number,
                                                ex.ToString());
                    if (NeedToRetry(ex.Number))
                    {
                        Logger.Instance.ErrorFormat("[MQStatusLogBatchReader:WriteToTableWithRetry]: Sleep for {0}sec(s), and retry ...",
                                                        m_iRetryIntervalInSec);
                        System.Threading.Thread.Sleep(m_iRetryIntervalInSec * 1000);
                    }
                    else
                    {
                        Logger.Instance.ErrorFormat("[MQStatusLogBatchReader:WriteToTableWithRetry]: the SQL's error number doesn't in m_strSqlServerErrorNumberList, throw the exception !");
                        // A non-retryable number leaves the method; chunks already written stay in
                        // the table, and ReceiveMessage's catch logs the error.
                        throw ex;
                    }
                    continue;
                }
                break;
            }
            start += count;
            }

            Logger.Instance.Info("[MQStatusLogBatchReader:WriteToTableWithRetry]: <================");
        }

        /// <summary>
        /// Get DB connection, with retry.
        /// </summary>
        private IAutoConn GetConnection(bool bWithRetry)
        {
            // Without retry, pool errors go straight to the caller. With retry, only a
            // SqlException with a listed number is retried after a sleep; any other exception
            // still propagates.
            IAutoConn conn = null;

            if (!bWithRetry)
            {
                conn = m_connPool.GetConnection();
                return conn;
            }

            while (true)
            {
                try
                {
                    conn = m_connPool.GetConnection();
                }
                catch (SqlException ex)
                {
                    Logger.Instance.ErrorFormat("[GetConnectionWithRetry]: An error occurred in SQL, Number = {0}\n{1}",
                                                ex.Number,
                                                ex.ToString());
                    if (NeedToRetry(ex.Number))
                    {
                        System.Threading.Thread.Sleep(m_iRetryIntervalInSec * 1000);
                    }
                    else
                    {
                        Logger.Instance.ErrorFormat("[GetConnectionWithRetry]: the SQL's error number doesn't in m_strSqlServerErrorNumberList, throw the exception !");
                        throw ex;
                    }
                    continue;
                }
                break;
            }

            return conn;
        }

        /// <summary>
        /// receive message.
        /// </summary>
        private void ReceiveMessage()
        {
            // The culture is reset on every poll: en-US by default and fr-FR when
            // SQLInfo.g_isFRSQL is true. It affects culture-sensitive parsing done by the handlers
            // on this thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", true);
            if (SQLInfo.g_isFRSQL)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR", true);
            }

            // receive message
            MessageCollection messageCollection = null;
            IAutoConn conn = null;
            foreach( CALLEDORQueue queue in m_batchQueues )
            {
                // for mapping msmq result messages to tb table
                if (queue.QueueName == "CALLEDOR_status15Queue")
                {

                    // Reads at most m_maxRecvCount messages in one call.
                    messageCollection = queue.BatchReadMax(m_maxRecvCount);
                    // An empty read skips parsing, writing and the processed event for this poll.
                    if (messageCollection.Count > 0)
                    {
                        using (messageCollection)
                        {
                            Stopwatch sw = Stopwatch.StartNew();
                            SqlBulkCopy sqlBulkCopy = null;
            

                            try
                            {
                                // load message
                                using (DataSet ds = new DataSet())
                                {
                                    // parse message
                                    using (conn = GetConnection(m_bEnableAdvancedDbErrorHandlingWhenInsertingLog))
                                    {
                                        // Each message has its own try, so a message that cannot
                                        // be parsed is logged and skipped without losing the rest
                                        // of the batch.
                                        foreach (System.Messaging.Message msg in messageCollection)
                                        {
                                            try
                                            {
                                                // get message handler, and parsing message,
                                                // to strong type data table
                                                this.m_handlerFactory.GetHandler(msg.Label)
                                                                .HandleMessage(msg, ds);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Instance.Warn("Unable to handle message.", ex);
                                            }
                                        }

                                        // import parsed result to sql server
                                        // import to sql
                                        sqlBulkCopy = new System.Data.SqlClient.SqlBulkCopy(conn.SqlConn);
                                        // One SqlBulkCopy on the shared connection serves every
                                        // table; DestinationTableName and the other settings are
                                        // reassigned before each write.
                                        foreach (DataTable dt in ds.Tables)
                                        {
                                            // With 500 rows per batch, the plain path commits
                                            // every 500 rows inside WriteToServer, and the retry
                                            // path splits the table into chunks of 500 rows.
                                            sqlBulkCopy.BatchSize = 500;

                                            sqlBulkCopy.BulkCopyTimeout = m_bulkTimeoutSec;
                                            sqlBulkCopy.DestinationTableName = dt.TableName;

                                            // The same flag chose whether GetConnection retries,
                                            // so a single setting controls both retry paths.
                                            if (m_bEnableAdvancedDbErrorHandlingWhenInsertingLog)
                                            {
                                                WriteToTableWithRetry(sqlBulkCopy, dt);
                                            }
                                            else
                                            {
                                                WriteToTable(sqlBulkCopy, dt);
                                            }
                                            // clear all logs

                                            // redundant/might be unneccessary code, since it will be
                                            // cleared later.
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
                                // Any failure ends this batch; tables not yet written are dropped,
                                // and the messages have already been taken from the queue.
                                Logger.Instance.Warn("Unable to execute batch insertion.", ex);
                            }
                            finally
                            {
                                sw.Stop();// end stopwatch
                                // The event is raised with Stopwatch ticks whether the insertion
                                // succeeded or failed.
                                messageCollection.RaiseProcessedEvent(this, sw.ElapsedTicks);
                                messageCollection.Dispose();
                                messageCollection = null;
                                if (sqlBulkCopy != null)
                                {
                                    ((IDisposable)sqlBulkCopy).Dispose();
                                }
                            }
                        }// to free unused collection

                    }
                }
            }// end foreach...
        }// end ReceiveMessage
    } // end class
}
