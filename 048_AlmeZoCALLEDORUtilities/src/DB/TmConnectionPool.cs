using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.Configuration;

namespace AlmeZo.CALLEDOR.Utilities.DB
{
    /// <summary>
    /// ConnectionPoolException class
    /// </summary>
    public class ConnectionPoolException : CalledorException
    {
        /// <summary>
        /// ConnectionPoolException Constructor
        /// </summary>
        /// <param name="message">message Description.</param>
        public ConnectionPoolException(string message)
            : base(message)
        {
        }
    }

     /// <summary>
    /// TmConnectionPool class
    /// </summary>
    public class TmConnectionPool : IConnectionPool
    {

        /// <summary>
        /// Constructor of TmConnectionPool
        /// </summary>
        /// <param name="maxPoolSize">maxPoolSize Max connections in the pool.</param>
        /// <param name="minPoolSize">minPoolSize Min connections in the pool.</param>
        /// <param name="connectionString">connectionString Base connection string.</param>
        public TmConnectionPool(int maxPoolSize, int minPoolSize, string connectionString)
        {
            m_connectionString = RebuildConnString(maxPoolSize, minPoolSize, 0, connectionString);
            m_pool = new Semaphore(maxPoolSize, maxPoolSize);
        }

        /// <summary>
        /// Constructor of TmConnectionPool
        /// </summary>
        /// <param name="maxPoolSize">maxPoolSize Max connections in the pool.</param>
        /// <param name="minPoolSize">minPoolSize Min connections in the pool.</param>
        /// <param name="connString">connectionString Base connection string.</param>
        public TmConnectionPool(int maxPoolSize, int minPoolSize, IConnectionString connString)
        {
            m_connectionString = RebuildConnString(maxPoolSize, minPoolSize, 0, connString.GetConnectionString());
            m_pool = new Semaphore(maxPoolSize, maxPoolSize);
        }

        /// <summary>
        /// Constructor of TmConnectionPool
        /// </summary>
        /// <param name="maxPoolSize">maxPoolSize Max connections in the pool.</param>
        /// <param name="minPoolSize">minPoolSize Min connections in the pool.</param>
        /// <param name="timeout">timeout, DataBase Connection timeout</param>
        /// <param name="connString">IConnectionString</param>
        public TmConnectionPool(int maxPoolSize, int minPoolSize, int timeout, IConnectionString connString)
        {
            m_connectionString = RebuildConnString(maxPoolSize, minPoolSize, timeout, connString.GetConnectionString());
            m_pool = new Semaphore(maxPoolSize, maxPoolSize);
        }

        /// <summary>
        /// Not applied by the constructors; any maxPoolSize is accepted.
        /// </summary>
        public const int MxPoolSize = 200;

        private string m_connectionString = string.Empty;

        /// <summary>
        /// Rebuild connection string
        /// </summary>
        /// <param name="maxPoolSize">maxPoolSize Max connections in the pool.</param>
        /// <param name="minPoolSize">minPoolSize Min connections in the pool.</param> 
        /// <param name="timeout">timeout, Database Connection timeout</param>
        /// <param name="connectionString">connectionString Base connection string from App.Config.</param>
        /// <returns></returns>
        private string RebuildConnString(int maxPoolSize, int minPoolSize, int timeout, string connectionString)
        {
            // A null or empty string is rejected here, so the pool never holds an unusable
            // connection string.
            if (connectionString == null || connectionString.Equals(string.Empty))
            {
                throw new ConnectionPoolException("connection string cannot be empty or null.");
            }

            List<string> poolprops = new List<string>() { };
            //  remove "Min Pool Size", "Max Pool Size" and "Asynchronous Processing" from the original DB connection string
            char[] seps = new char[] { ';' };
            string[] connStrs = connectionString.Split(seps, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < connStrs.Length; i++)
            {
                // Matching is case-sensitive and exact, so a key written with other casing or
                // spaces around "=" is kept and appears alongside the appended one.
                if (!connStrs[i].StartsWith("Min Pool Size=") && !connStrs[i].StartsWith("Max Pool Size=") && !connStrs[i].StartsWith("Asynchronous Processing="))
                {
                    poolprops.Add(connStrs[i]);
                }
            }

            // reconstruct the new DB connection string
            StringBuilder buffer = new StringBuilder();
            for (int i = 0; i < poolprops.Count; i++)
            {
                buffer.Append(poolprops[i]).Append(";");
            }

            // The pool sizes given to this class replace those in the source string, so ADO.NET's
            // pool matches the semaphore limit.
            // "Asynchronous Processing" is not appended: .NET 4.5+ ignores it and Mono's SqlClient
            // rejects the keyword (NotSupportedException on every open).
            buffer.Append("Min Pool Size=").Append(minPoolSize).Append(";Max Pool Size=").Append(maxPoolSize);
            // Zero or less keeps whatever timeout the source string already had.
            if (timeout > 0)
            {
                buffer.Append(";Connection Timeout=").Append(timeout);
            }

            return buffer.ToString();
        }

        internal Semaphore m_pool;
        public delegate void PoolEventHandler(object sender);
        public event PoolEventHandler OnConnectionAcquired;
        public event PoolEventHandler OnConnectionReleased;

        private void RaiseConnectionAcquiredEvent(object sender)
        {
            if (null != OnConnectionAcquired)
            {
                // The sender argument is ignored; handlers always receive this pool.
                OnConnectionAcquired(this);
            }
        }

        private void RaiseConnectionReleasedEvent(object sender)
        {
            if (null != OnConnectionReleased)
            {
                OnConnectionReleased(this);
            }
        }

        /// <summary>
        /// Get available connection from the pool already or create one to return
        /// </summary>
        /// <returns>AutoConn Connection object from the pool.</returns>
        public IAutoConn GetConnection()
        {
            // Blocks without a timeout until a slot is free.
            m_pool.WaitOne();

            try
            {
                RaiseConnectionAcquiredEvent(this);
                return new AutoConn(m_connectionString, this);
            }
            catch (Exception)
            {
                // If the handler or the open throws, the slot is given back so a failed attempt
                // does not shrink the pool.
                ReturnConn();
                throw;
            }
        }

        /// <summary>
        /// Return a connection to pool
        /// </summary>
        public void ReturnConn()
        {
            try
            {
                // A release beyond the initial count throws SemaphoreFullException; the finally
                // still raises the released event.
                m_pool.Release();
            }
            finally
            {
                RaiseConnectionReleasedEvent(this);
            }
        }

        /// <summary>
        /// The string actually used to open connections, after the pool settings were rewritten.
        /// </summary>
        public string EffectiveConnectionString
        {
            get { return m_connectionString; }
        }
    }
}
