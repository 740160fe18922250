/*
 * Builds one database connection pool and shares it through a lazily created static instance. The
 * pool's sizes come from registry values, and its connection string comes from a system
 * connection-string source. Callers reach the pool through Instance().ConnPool. The constructor is
 * public, so a direct `new` builds a second, separate pool.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Security.Cryptography;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.Configuration;

using CALLEDORRegistry = AlmeZo.TMCM.sCloudProcessor.TMCMRegistry;
namespace AlmeZo.CALLEDOR.sCloudProcessor
{
    class ConnectionPoolSingleton
    {
        private TmConnectionPool connPool_ = null;
        /// <summary>
        /// Stays null until the first Instance() call, and from then on holds that one object.
        /// </summary>
        private static ConnectionPoolSingleton s_connPool = null;
        public ConnectionPoolSingleton()
        {
            // Registry defaults apply when a value is absent: min 10, max 200, timeout 50.
            int dbPoolMin = (int)CALLEDORRegistry.GetValue(@"\Package\CALLEDOR\LogProcessor", "DbPoolMin", 10);
            int dbPoolMax = (int)CALLEDORRegistry.GetValue(@"\Package\CALLEDOR\LogProcessor", "DbPoolMax", 200);
            int dbPoolMaxProcess = (int)CALLEDORRegistry.GetValue(@"\Package\CALLEDOR\LogProcessor", "DbPoolMaxTimeout", 50);
            Logger.Instance.Debug(string.Format("WEB_APP_VIRTUAL_PATH : [{0}], SYSTEM_DATABASE_CONNECTION_STRING : [{1}]", "/WebApp", "db_CMConnectionString"));

            // Built from the same virtual path and entry name that the debug line above logs.
            IConnectionString connStr = new SystemConnectionStrings("/WebApp", "db_CMConnectionString");
            
            Logger.Instance.Debug(string.Format("ConnectionString : [{0}]", connStr));
            // Argument order is max, min, connection timeout, then the connection string.
            connPool_ = new TmConnectionPool(dbPoolMax, dbPoolMin, dbPoolMaxProcess, connStr);
        }

        public TmConnectionPool ConnPool
        {
            get { return this.connPool_; }
        }
        
        /// <summary>
        /// The first call builds the instance and its pool. Every later call logs and returns that
        /// same object, so all callers share one pool.
        /// </summary>
        public static ConnectionPoolSingleton Instance()
        {
            if(null == s_connPool)
            {
                Logger.Instance.Info("connection pool is empty, ready to re-create one");
                s_connPool = new ConnectionPoolSingleton();
                if (null == s_connPool)
                {
                    Logger.Instance.Warn("connection pool is null -- Exception!");
                }
            }
            else
            {
                Logger.Instance.Info("connection pool is not empty!");
            }
            return s_connPool;
        }
    }
}
