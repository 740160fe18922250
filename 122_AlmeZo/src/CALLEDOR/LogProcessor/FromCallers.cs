using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.XPath;
using AlmeZo.CALLEDOR.Utilities.DB;

// LogProcessor classes that no part holds (the reader file "MsmqReader.cs" and the bulk-insert
// commands are missing from the sources), written from their callers with only the members they use.
namespace AlmeZo.CALLEDOR.LogProcessor
{
    /// <summary>Two values (FieldPair).</summary>
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second) { First = first; Second = second; }
        public TFirst First { get; private set; }
        public TSecond Second { get; private set; }
    }

    /// <summary>One registration log kept by SimpleMemoryBuffer.</summary>
    public class RegBlob
    {
        public RegCmdType regCmdType;
        public byte[] arrByteBlob;
        public DateTime dtTimestamp;
    }

    /// <summary>Category numbers stored as letters in CE_FilterID (1 = A).</summary>
    public enum CriticalThreatCategory
    {
        APT = 1,
        Esp = 2
    }

    /// <summary>SQL Server language facts read at start-up.</summary>
    public static class SQLInfo
    {
        public static bool g_isFRSQL;

        public static void DetectSQLLan(SqlConnection conn)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT @@LANGUAGE", conn))
            {
                object lang = cmd.ExecuteScalar();
                g_isFRSQL = lang != null && lang != DBNull.Value && lang.ToString().StartsWith("Fran", StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>The messages of one batch read from a queue.</summary>
    public class MessageCollection : List<System.Messaging.Message>, IDisposable
    {
        readonly BatchProcessedEventHandler m_processed;

        public MessageCollection(BatchProcessedEventHandler processed) { m_processed = processed; }

        public void RaiseProcessedEvent(object sender, long ticks)
        {
            if (m_processed != null) m_processed(sender, Count, ticks);
        }

        public void Dispose()
        {
            foreach (System.Messaging.Message m in this) m.Dispose();
            Clear();
        }
    }

    /// <summary>What a batch reader hands to its MessageReceiveHandler.</summary>
    public class MessageReceiveHandlerArgs : EventArgs
    {
        public MessageCollection logMessages;
        public NeedToRetry NeedToRetry;
        public GetMsmqReaderState GetMsmqReaderState;
        public MsmqReaderController SetMsmqReaderState;
        public int RetryIntervalInSec;
        public bool EnableAdvancedDbErrorHandlingWhenInsertingLog;
    }

    /// <summary>Builds the command of one child element of a batch log's Dequeue node.</summary>
    public static class CommanderFactory
    {
        public static ICommand CreateCommand(XPathNavigator navi, IDataTableFactory tableFactory, LogSignature signature)
        {
            switch (navi.LocalName)
            {
                case LogMeta.Command_AddField: return AddFieldFactory.GetSpecialValue(navi);
                case LogMeta.Command_BulkInsert: return BulkInsertFactory.GetBulkInsert(navi, tableFactory, signature);
                case LogMeta.Command_BulkInsert_With_Condition: return BulkInsertFactory.GetBulkInsertWithCondition(navi, tableFactory, signature);
                case LogMeta.Command_ForEach: return ForEachFactory.GetForEachCommand(navi, tableFactory, signature);
                default: throw new NotSupportedException("Unknown batch command: " + navi.LocalName);
            }
        }
    }

    /// <summary>
    /// Fills one new row of the destination table from the message (one field command a column),
    /// normalizes it as Processor's helpers say and adds it to the batch's DataSet (the state).
    /// </summary>
    public class BulkInsert : ICommand
    {
        readonly string m_destination;
        readonly IDataTableFactory m_tableFactory;
        readonly LogSignature m_signature;
        readonly List<IFieldCommander> m_fieldCommands = new List<IFieldCommander>();

        public BulkInsert(string destination, IDataTableFactory tableFactory, LogSignature signature)
        {
            m_destination = destination; m_tableFactory = tableFactory; m_signature = signature;
        }

        public List<IFieldCommander> FieldCommands { get { return m_fieldCommands; } }

        public void Execute(ICommandArgs args)
        {
            DataSet ds = (DataSet)args.State;
            DataTable table = ds.Tables[m_destination];
            if (table == null)
            {
                table = m_tableFactory.GetDataTable(m_destination);
                table.TableName = m_destination;
                ds.Tables.Add(table);
            }
            DataRow row = table.NewRow();
            foreach (IFieldCommander field in m_fieldCommands)
                field.Execute(args.MCPMessage, row);
            IPv6Normalizer.ReplaceIPAddr(ref row);
            SHA1Normalizer.ReplaceSHA1(ref row);
            TimeConverter.AppendLogGenCMLocalTime(ref row);
            URLNormalizer.GenURLKey(ref row);
            if (m_signature != null)
                CriticalThreat.AppendCriticalThreats(row, m_fieldCommands, m_signature);
            table.Rows.Add(row);
        }
    }

    /// <summary>A BulkInsert that runs only when its conditions hold (all for "and", any for "or").</summary>
    public class BulkInsertWithCondition : BulkInsert, ICommand
    {
        readonly string m_combination;
        readonly List<Condition> m_conditions;

        public BulkInsertWithCondition(string destination, string combination, IDataTableFactory tableFactory,
            List<IFieldCommander> fields, List<Condition> conditions, LogSignature signature)
            : base(destination, tableFactory, signature)
        {
            m_combination = combination; m_conditions = conditions;
            FieldCommands.AddRange(fields);
        }

        public new void Execute(ICommandArgs args)
        {
            Func<Condition, bool> holds = c => holdsFor(c, args.MCPMessage);
            bool run = m_conditions.Count == 0 || (string.Equals(m_combination, "or", StringComparison.OrdinalIgnoreCase)
                ? m_conditions.Any(holds) : m_conditions.All(holds));
            if (run) base.Execute(args);
        }

        static bool holdsFor(Condition c, MCP.Message msg)
        {
            int id = Int32.Parse(c.slfid);
            string value = msg.Elements.Contains(id) ? elementText(msg.Elements.GetById(id)) : null;
            switch (c.comparison.ToLowerInvariant())
            {
                case "exist": return value != null;
                case "notexist": return value == null;
                case "notequal": return value != c.value;
                default: return value == c.value;
            }
        }

        static string elementText(MCP.MsgElement e)
        {
            switch (e.DataType)
            {
                case MCP.DataType.DATATYPE_INT16: return e.GetInt16().ToString();
                case MCP.DataType.DATATYPE_UINT16: return e.GetUint16().ToString();
                case MCP.DataType.DATATYPE_INT32: return e.GetInt32().ToString();
                case MCP.DataType.DATATYPE_UINT32: return e.GetUint32().ToString();
                case MCP.DataType.DATATYPE_INT64: return e.GetInt64().ToString();
                default: return e.GetString();
            }
        }
    }

    /// <summary>The registration-log recorder settings Main reads from SystemConfiguration.xml.</summary>
    public class LogRecorderSetting
    {
        public uint BlukInsertBatchSizeInMb;
        public uint MemSizeThresholdInMb;
        public uint TimeoutInSec;
        public string DbFolder;
        public bool Enabled;
    }

    /// <summary>
    /// Reads the batch queues (all but CALLEDOR_status15Queue, which MQStatusLogBatchReader reads) every
    /// interval, up to maxLogs a queue, and hands each non-empty read to MessageReceiveHandler, until the
    /// exit event is set. While a writer has set the state to stop (SQL errors being retried), it does not read.
    /// The thread counts are the thread pool's (BatchLogWorker runs there); the reader leaves them as they are.
    /// </summary>
    public class MQBatchReader
    {
        readonly TimeSpan m_interval;
        readonly int m_maxLogs;
        readonly System.Collections.ObjectModel.Collection<CALLEDORQueue> m_queues;
        Dictionary<int, int> m_sqlServerErrorList;
        volatile MQBatchReaderState m_state = MQBatchReaderState.running;

        public MQBatchReader(TimeSpan interval, int maxLogs, System.Collections.ObjectModel.Collection<CALLEDORQueue> queues,
            int maxThreadCount, int minThreadCount, int batchReadThreadLimits)
        {
            m_interval = interval; m_maxLogs = maxLogs; m_queues = queues;
        }

        public event MessageReceiveHandler MessageReceiveHandler;
        public Dictionary<int, int> sqlServerErrorList { set { m_sqlServerErrorList = value; } }
        public int RetryIntervalInSec { get; set; }
        public bool EnableAdvancedDbErrorHandlingWhenInsertingLog { get; set; }

        public void StartAndWaitforExit(System.Threading.ManualResetEvent exitEvent)
        {
            Logger.Instance.Info("Batch Log Reader (.Net) started successfully.");
            while (!exitEvent.WaitOne((int)m_interval.TotalMilliseconds, false))
            {
                if (m_state != MQBatchReaderState.running) continue;
                foreach (CALLEDORQueue queue in m_queues)
                {
                    if (queue.QueueName == "CALLEDOR_status15Queue") continue;
                    try
                    {
                        MessageCollection messages = queue.BatchReadMax(m_maxLogs);
                        if (messages.Count == 0 || MessageReceiveHandler == null) { messages.Dispose(); continue; }
                        MessageReceiveHandler(this, new MessageReceiveHandlerArgs
                        {
                            logMessages = messages,
                            NeedToRetry = n => m_sqlServerErrorList != null && m_sqlServerErrorList.ContainsKey(n),
                            GetMsmqReaderState = () => m_state,
                            SetMsmqReaderState = s => m_state = s,
                            RetryIntervalInSec = RetryIntervalInSec,
                            EnableAdvancedDbErrorHandlingWhenInsertingLog = EnableAdvancedDbErrorHandlingWhenInsertingLog
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.ErrorFormat("Message receiving error. Queue=[{0}] Message=[{1}]", queue.QueueName, ex);
                    }
                }
            }
            Logger.Instance.Info("Batch Log Reader (.Net) received stop signal.");
        }
    }

    /// <summary>
    /// Hands each batch a reader read to a BatchLogWorker on the thread pool, with a pooled
    /// connection and the handlers LogMeta.5.5.xml gives for the batch logs.
    /// </summary>
    public class BatchInsertDispatcher
    {
        readonly IConnectionPool m_connPool;
        readonly MQMessageHandlerFactory m_factory;
        readonly LogRecorderSetting m_recordSetting;

        public BatchInsertDispatcher(IConnectionPool connPool, string logMetaFile, LogRecorderSetting recordSetting)
        {
            m_connPool = connPool;
            m_recordSetting = recordSetting;
            m_factory = new MQMessageHandlerFactory(logMetaFile, new TmDataTableFactory(logMetaFile, connPool));
        }

        public int BulkTimeoutSec { get; set; }

        public void OnMessageReceived(object sender, MessageReceiveHandlerArgs args)
        {
            BatchLogWorker worker = new BatchLogWorker(m_factory, m_connPool.GetConnection()) { BulkTimeoutSec = BulkTimeoutSec };
            System.Threading.ThreadPool.QueueUserWorkItem(worker.Run, args);
        }
    }
}
