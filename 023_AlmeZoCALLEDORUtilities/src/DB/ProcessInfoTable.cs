/*
 * Loads the tb_ProcessInfo table through a provider-neutral adapter and exposes it both as a
 * DataTable and as a name-keyed dictionary of ProcessInfo values. GetProcessInfoTable caches one
 * instance per connection-string key. The first request runs the private constructor, which calls
 * Reload; Reload gets the provider and connection string from the IConnectionString reader and
 * fills both views. Reload may be called again to refresh, and Update writes edits made to the
 * DataTable back through commands generated from the select.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using AlmeZo.CALLEDOR.Utilities.Configuration;

namespace AlmeZo.CALLEDOR.Utilities.DB
{
    /// <summary>
    /// The exception that is thrown when the attempt to access the database fails.
    /// </summary>
    public class DbAccessException : CalledorException
    {
        public DbAccessException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Data structure which contains process information in the database.
    /// </summary>
    public class ProcessInfoTable : IDisposable
    {
        static private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(ProcessInfoTable));

        /// <summary>
        /// Cache of instances by key, shared by all callers for the life of the process. A later
        /// request for a cached key returns the existing instance and ignores the reader it was
        /// given.
        /// </summary>
        static private Dictionary<string, ProcessInfoTable> s_processInfoTable = new Dictionary<string,ProcessInfoTable>();

        /// <summary>
        /// Replaced on each Reload, so a reference taken earlier from ProcessesInfo keeps the old
        /// entries.
        /// </summary>
        private Dictionary<string, ProcessInfo> m_processInfo = new Dictionary<string, ProcessInfo>(5);

        private DataTable m_processInfoTable = new DataTable();

        private IConnectionString m_connStrReader;

        private string m_connStrKey;

        private DbDataAdapter m_adapter;

        /// <summary>
        /// ProcessName is filled from PI_FileName, and Port from PI_ListenPort.
        /// </summary>
        public struct ProcessInfo
        {
            public string Name;
            public string ProcessName;
            public int Port;

            public ProcessInfo(string name, string processName, int port)
            {
                Name = name;
                ProcessName = processName;
                Port = port;
            }
        };

        /// <summary>
        /// Get instance of ProcessInfoTable.
        /// </summary>
        /// <param name="connStrKey">key for getting connection settings</param>
        public static ProcessInfoTable GetProcessInfoTable(IConnectionString connStrReader, string connStrKey)
        {
            // Only the empty string is rejected here; a null key reaches the dictionary, which
            // throws ArgumentNullException.
            if (connStrKey == "")
            {
                throw new DbAccessException("Error: dbConnName as key is empty.");
            }
            if (!s_processInfoTable.ContainsKey(connStrKey))
            {
                s_processInfoTable.Add(connStrKey, new ProcessInfoTable(connStrReader, connStrKey));
            }

            return s_processInfoTable[connStrKey];
        }

        /// <summary>
        /// Get instance of ProcessInfoTable.
        /// </summary>
        /// <param name="connStrReader">reader for getting connection settings</param>
        public static ProcessInfoTable GetProcessInfoTable(IConnectionString connStrReader)
        {
            return GetProcessInfoTable(connStrReader, connStrReader.ConnStrKey);
        }

        /// <summary>
        /// Get process information data table.
        /// </summary>
        public DataTable ProcessesInfoTable
        {
            get { return m_processInfoTable; }
        }

        /// <summary>
        /// Get process information.
        /// that is stored in data base.
        /// </summary>
        public Dictionary<string, ProcessInfo> ProcessesInfo
        {
            get { return m_processInfo; }
        }

        /// <summary>
        /// Constructor - private.
        /// Initializes the instance with db connection settings.
        /// </summary>
        private ProcessInfoTable(IConnectionString connStrReader, string connStrKey)
        {
            // NOTE : private to prevent creating instances directly.
            //        use GetProcessInfoTable for creating the object.          
            m_connStrKey = connStrKey;
            m_connStrReader = connStrReader;
            // The first load runs during construction, so if it throws, nothing is cached and the
            // next request tries again.
            Reload(connStrReader, connStrKey);
        }

        public void Reload(IConnectionString connStrReader, string connStrKey)
        {
            if (connStrKey == "")
            {
                throw new DbAccessException("Error: dbConnName as key is empty.");
            }
            try
            {
                string providerName;
                // The reader returns the provider name through the out parameter, and that name
                // selects the factory used below.
                string connStr = connStrReader.GetConnectionString(connStrKey, out providerName);
                Reload(providerName, connStr);
            }
            catch (Exception exception)
            {
                m_log.WarnFormat("WMI Query error: {0}", exception.Message);
                m_log.WarnFormat("WMI Query Stack Trace: {0}", exception.StackTrace);
                // The exception is logged as a warning and then thrown on to the caller.
                throw exception;
            }
        }

        public void Reload(IConnectionString connStrReader)
        {
            if (connStrReader.ConnStrKey == "")
            {
                throw new DbAccessException("Error: dbConnName as key is empty.");
            }
            try
            {
                string providerName;
                string connStr = connStrReader.GetConnectionString(out providerName);
                Reload(providerName, connStr);
            }
            catch (Exception exception)
            {
                m_log.WarnFormat("Unexpected: {0}", exception.Message);
                m_log.WarnFormat("Unexpected Stack Trace: {0}", exception.StackTrace);
                throw exception;
            }
        }
        
        public void Reload(string providerName, string connStr)
        {
            // The provider name must be a registered invariant name; GetFactory throws
            // ArgumentException for an unknown one.
            DbProviderFactory df = DbProviderFactories.GetFactory(providerName);
            DbConnection conn = df.CreateConnection();
            DbCommandBuilder builder = df.CreateCommandBuilder();
            conn.ConnectionString = connStr;

            //
            // Load data from database.
            //
            m_adapter = df.CreateDataAdapter();
            builder.DataAdapter = m_adapter;
            m_adapter.SelectCommand = conn.CreateCommand();
            m_adapter.SelectCommand.CommandText = "SELECT PI_Name,PI_State,PI_FileName,PI_ListenPort,PI_HostName FROM tb_ProcessInfo";
            // The builder derives these commands from the select's schema, which it reads from the
            // database. Generating the update and delete commands needs a primary key or unique
            // column among the selected columns.
            m_adapter.InsertCommand = builder.GetInsertCommand();
            m_adapter.UpdateCommand = builder.GetUpdateCommand();
            m_adapter.DeleteCommand = builder.GetDeleteCommand();
            // Fill adds to the rows already held instead of clearing them, so the rows are
            // cleared first.
            m_processInfoTable.Clear();
            // The connection is closed at this point, so Fill opens it for the read and closes it
            // again.
            m_adapter.Fill(m_processInfoTable);

            //
            // Shaping data.
            //
            m_processInfo = new Dictionary<string, ProcessInfo>(m_processInfoTable.Rows.Count);
            // Rows with a repeated PI_Name keep only the first. PI_Name and PI_FileName must be
            // non-null strings and PI_ListenPort an int, or the casts throw. PI_State and
            // PI_HostName stay in the DataTable only.
            foreach (DataRow row in m_processInfoTable.Rows)
            {
                if (!m_processInfo.ContainsKey((string)row["PI_Name"]))
                {
                    m_processInfo.Add((string)row["PI_Name"],
                        new ProcessInfo(
                            (string)row["PI_Name"],
                            (string)row["PI_FileName"],
                            (int)row["PI_ListenPort"]));
                }
            }
        }

        /// <summary>
        /// Save data to database.
        /// </summary>
        public void Update()
        {
            if (m_adapter != null)
            {
                // Sends the added, changed and deleted rows of ProcessesInfoTable. The dictionary
                // is neither read nor rebuilt here, so it stays as it was at the last Reload.
                m_adapter.Update(m_processInfoTable);
            }
        }
    
        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Disposes the adapter created by the last Reload.
            m_adapter.Dispose();
        }
    }
}
