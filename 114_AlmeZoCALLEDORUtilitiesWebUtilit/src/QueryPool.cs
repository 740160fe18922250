/*
 * Provides two lazily created, process-wide QueryPool instances, one for UI queries and one for
 * reports, each built over QueryPooledObject from the configuration passed on the first call to
 * its getter. Later calls return the pool that already exists and ignore their configuration
 * argument.
 */
using log4net;
using AlmeZo.CALLEDOR.Utilities.ObjectPooling;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public sealed class QueryPool : ObjectPool
    {
        /// <summary>
        /// Separate locks mean that building the UI pool never blocks building the report pool, and
        /// the reverse.
        /// </summary>
        private static object ouiLockMe = new object();
        private static object oreportLockMe = new object();
        private static QueryPool uiPool = null;
        private static QueryPool reportPool = null;

        private QueryPool(AdHocQueryConfigurationWrapper configuration) : base(typeof(QueryPooledObject))
        {
            CreatePool((object)configuration, false);
        }

        private QueryPool(string poolName , int minSize, int preferSize, int maxSize , long timeout) : base(typeof(QueryPooledObject))
        {
            CreatePool((object)poolName,false,minSize,preferSize,maxSize,timeout);
        }
        public static QueryPool GetUIPool(AdHocQueryConfigurationWrapper configuration)
        {
            // Double-checked locking: the unlocked test skips the lock once the pool exists, and
            // the second test inside the lock stops two racing first callers from each building a
            // pool.
            if (uiPool == null)
            {
                lock (ouiLockMe)
                {
                    if (uiPool == null)
                    {
                        uiPool = new QueryPool(configuration);
                    }
                }
            }
            return uiPool;
        }

        public static QueryPool GetReportPool(AdHocQueryConfigurationWrapper configuration)
        {
            if (reportPool == null)
            {
                lock (oreportLockMe)
                {
                    if (reportPool == null)
                    {
                        reportPool = new QueryPool(configuration);
                    }
                }
            }
            return reportPool;
        }



    }
}
