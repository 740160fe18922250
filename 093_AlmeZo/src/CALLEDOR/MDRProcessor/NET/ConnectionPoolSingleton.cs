namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    using AlmeZo.CALLEDOR.Utilities.Configuration;
    using AlmeZo.CALLEDOR.Utilities.DB;

    /// <summary>
    /// SqlConnection pooling with one instance (singleton pattern)
    /// </summary>
    internal class ConnectionPoolSingleton
    {
        private readonly TmConnectionPool connPool_;

        /// <summary>
        /// Internal instance of this singleton
        /// </summary>
        private static ConnectionPoolSingleton s_connPool;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionPoolSingleton" /> class
        /// </summary>
        public ConnectionPoolSingleton()
        {
            // Pool sizes come from the registry under the LogProcessor key, with 200 and 10 used
            // when the values are absent; the cast assumes the stored value is an integer.
            int maxPoolSize = (int)CALLEDORRegistry.GetValue(@"\Package\TMCM\LogProcessor", "DbPoolMax", 200);
            int minPoolSize = (int)CALLEDORRegistry.GetValue(@"\Package\TMCM\LogProcessor", "DbPoolMin", 10);
            // The third pool argument is the connection timeout, read from DbPoolMaxTimeout with
            // 50 as default.
            int maxPoolIdleCount = (int)CALLEDORRegistry.GetValue(@"\Package\TMCM\LogProcessor", "DbPoolMaxTimeout", 50);

            Logger.Instance.Debug(string.Format("WEB_APP_VIRTUAL_PATH : [{0}], SYSTEM_DATABASE_CONNECTION_STRING : [{1}]", "/WebApp", "db_CMConnectionString"));
            // The connection string is resolved by web application path and setting name rather
            // than stored here.
            IConnectionString connString = new SystemConnectionStrings("/WebApp", "db_CMConnectionString");

            Logger.Instance.Debug(string.Format("ConnectionString : [{0}]", connString));
            this.connPool_ = new TmConnectionPool(maxPoolSize, minPoolSize, maxPoolIdleCount, connString);
        }

        /// <summary>
        /// Gets connection pool
        /// </summary>
        public TmConnectionPool ConnPool
        {
            get { return this.connPool_; }
        }

        /// <summary>
        /// Get connection pool
        /// </summary>
        /// <returns>Connection pool singleton</returns>
        public static ConnectionPoolSingleton Instance()
        {
            // The check and the assignment are not locked, so two threads that enter together can
            // each build a pool and the last one assigned wins.
            if (s_connPool == null)
            {
                Logger.Instance.Info("connection pool is empty, ready to re-create one");
                s_connPool = new ConnectionPoolSingleton();
            }
            else
            {
                Logger.Instance.Info("connection pool is not empty!");
            }

            // Later calls return the same instance, so registry changes take effect only in a new
            // process.
            return s_connPool;
        }
    }
}
