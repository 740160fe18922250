/*
 * Builds one shared database connection pool and hands it out through Instance, which creates it
 * on the first call and returns the cached object afterwards. The pool is sized from registry
 * values, falling back to 10 minimum, 200 maximum and a timeout of 50.
 */
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.Configuration;

namespace UninstUtil
{
    class ConnectionPoolSingleton
    {
        readonly TmConnectionPool connPool_;

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ConnectionPoolSingleton));

        private static ConnectionPoolSingleton s_connPool = null;

        public ConnectionPoolSingleton()
        {
            // The cast needs each stored value to be a DWORD, which the registry returns as a
            // boxed int. A value of another kind throws InvalidCastException out of the
            // constructor, and so out of Instance.
            int poolMin = (int)CALLEDORRegistry.GetValue(@"\Package\CALLEDOR\LogProcessor", "DbPoolMin", 10);

            int poolMax = (int)CALLEDORRegistry.GetValue(@"\Package\CALLEDOR\LogProcessor", "DbPoolMax", 200);
            int poolTimeout = (int)CALLEDORRegistry.GetValue(@"\Package\CALLEDOR\LogProcessor", "DbPoolMaxTimeout", 50);

            Logger.Debug(string.Format("WEB_APP_VIRTUAL_PATH : [{0}], SYSTEM_DATABASE_CONNECTION_STRING : [{1}]", "/WebApp", "db_CMConnectionString"));

            IConnectionString connString = new SystemConnectionStrings("/WebApp", "db_CMConnectionString");

            Logger.Debug(string.Format("ConnectionString : [{0}]", connString));

            // The pool constructor takes the maximum before the minimum.
            connPool_ = new TmConnectionPool(poolMax, poolMin, poolTimeout, connString);
        }

        public TmConnectionPool ConnPool { get { return connPool_; } }
        public static ConnectionPoolSingleton Instance()
        {
            if (s_connPool == null)
            {
                Logger.Info("connection pool is empty, ready to re-create one");
                s_connPool = new ConnectionPoolSingleton();
            }
            else
            {
                Logger.Info("connection pool is not empty!");
            }

            return s_connPool;
        }
    }
}
