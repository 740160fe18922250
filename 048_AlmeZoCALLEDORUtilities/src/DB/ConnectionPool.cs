using System;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.DB
{
    /// <summary>
    /// Application Connection String
    /// </summary>
    public class ManualConn : IAutoConn
    {
        private SqlConnection m_conn = null;

        /// <summary>
        /// Constructor of ManualConn
        /// </summary>
        /// <param name="connStr">string, New connect string</param>
        public ManualConn(string connStr)
        {
            m_conn = new SqlConnection(connStr);
            m_conn.Open();
        }

        /// <summary>
        /// Return the connection string
        /// </summary>
        public SqlConnection SqlConn
        {
            get { return m_conn; }
        }

        #region IDisposable

        private bool disposed = false;

        /// <summary>
        /// Dispose() : Close connection
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Closing returns the physical connection to ADO.NET's own pool; this class
                    // takes no TmConnectionPool slot.
                    m_conn.Close();
                }
            }
            this.disposed = true;
        }
        #endregion
    }


    public class AutoConn : IAutoConn
    {
        private SqlConnection m_conn = null;
        /// <summary>
        /// Shared across all pools in the process, so it counts every open AutoConn, not those of
        /// one pool.
        /// </summary>
        private static int OccupiedCount = 0;
        private static readonly object s_countLock = new object();
        private static ILog m_log = LogManager.GetLogger(typeof(AutoConn));

        /// <summary>
        /// constructor of AutoConn
        /// </summary>
        /// <param name="connStr">string, A new SQL connection string</param>
        /// <param name="connpool">IConnectionPool, The connection pool.</param>
        internal AutoConn(string connStr, IConnectionPool connpool)
        {
            m_connpool = connpool;
            m_conn = new SqlConnection(connStr);
            m_conn.Open();

            lock (s_countLock)
            {
                AutoConn.OccupiedCount++;                
                m_log.DebugFormat("(+) Occupied Count : {0}", OccupiedCount);
            }
        }

        /// <summary>
        /// Implicit cast to the SQL connection object
        /// </summary>
        /// <param name="p">AutoConn, A param type is AutoConn</param>
        /// <returns>Return SQL connection object</returns>
        public static implicit operator SqlConnection(AutoConn p)
        {
            return p.m_conn;
        }

        /// <summary>
        /// Return the connection string
        /// </summary>
        public SqlConnection SqlConn
        {
            get { return m_conn; }
        }

        #region IDisposable

        private bool disposed = false;
        private IConnectionPool m_connpool;

        /// <summary>
        /// Dispose() : Return an connection back to ConnectionPool
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }        

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    m_conn.Close();
                    // Releases the pool slot this object took; the disposed flag ensures it
                    // happens once even if Dispose is called again.
                    m_connpool.ReturnConn();

                    lock (s_countLock)
                    {
                        // Guards against going below zero; a warning here means more releases than
                        // acquisitions were counted.
                        if (AutoConn.OccupiedCount > 0)
                        {
                            AutoConn.OccupiedCount--;
                        }
                        else
                        {
                            m_log.WarnFormat("(X) Occupied Count : {0}", AutoConn.OccupiedCount);
                        }
                        
                        m_log.DebugFormat("(-) Occupied Count : {0}", OccupiedCount);
                    }
                }
            }
            this.disposed = true;
        }
        #endregion
    }
}
