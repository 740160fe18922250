/*
 * Builds one database connection pool for the log processor from registry settings and hands it
 * out through a static accessor. The constructor reads the pool bounds and timeout under the
 * LogProcessor registry key, builds the system connection string and creates the pool. Instance
 * creates that object on its first call and returns the same one on later calls.
 */
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    class ConnectionPoolSingleton
    {
        private TmConnectionPool connPool_;
        private static ConnectionPoolSingleton s_connPool;

        public ConnectionPoolSingleton()
        {
            // When the registry values are absent, the pool falls back to a minimum of 10
            // connections and a maximum of 200.
            int min = (int)CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\LogProcessor", "DbPoolMin", 10);

            int max = (int)CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\LogProcessor", "DbPoolMax", 200);
            // The third pool argument is the connection timeout, read from DbPoolMaxTimeout with
            // 50 as default.
            int increment = (int)CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\LogProcessor", "DbPoolMaxTimeout", 50);

            Logger.Instance.Debug(string.Format("WEB_APP_VIRTUAL_PATH : [{0}], SYSTEM_DATABASE_CONNECTION_STRING : [{1}]", "/WebApp", "db_CMConnectionString"));

            IConnectionString connStr = new SystemConnectionStrings("/WebApp", "db_CMConnectionString");
            Logger.Instance.Debug(string.Format("ConnectionString : [{0}]", connStr));

            // TmConnectionPool takes the maximum before the minimum, which is the reverse of the
            // order the values were read in.
            this.connPool_ = new TmConnectionPool(max, min, increment, connStr);
        }

        public TmConnectionPool ConnPool
        {
            get { return this.connPool_; }
        }

        public static ConnectionPoolSingleton Instance()
        {
            // The pool is built lazily, so the registry reads and pool creation happen on the
            // first call rather than at startup.
            if (s_connPool == null)
            {
                Logger.Instance.Info("connection pool is empty, ready to re-create one");
                s_connPool = new ConnectionPoolSingleton();
                if (s_connPool == null)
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
