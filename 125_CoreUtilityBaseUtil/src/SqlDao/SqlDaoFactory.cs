/*
 * Hands out DAO instances through static Create methods, and lets callers install a shared
 * replacement instance through the matching Set methods.
 */
using Core.Utility.BaseUtil.SqlDao.Interface;

namespace Core.Utility.BaseUtil.SqlDao
{
    public class SqlDaoFactory
    {
        // Task
        private static ITaskDao m_TaskDao;

        // Server
        private static IServerDao m_ServerDao;

        // ScanSchedule
        private static IScanScheduleDao m_ScanScheduleDao;

        // ScanSchedule DAO
        public static IScanScheduleDao CreateScanScheduleDao()
        {
            // Once an instance has been set, every call returns that same object; otherwise each
            // call builds a new ScanScheduleDao without storing it.
            if (m_ScanScheduleDao != null)
            {
                return m_ScanScheduleDao;
            }

            return new ScanScheduleDao();
        }

        public static void SetScanScheduleDao(IScanScheduleDao value)
        {
            // Setting null brings back a new instance per call; the field is static, so the change
            // affects every later caller in the process.
            m_ScanScheduleDao = value;
        }

        // Server DAO
        public static IServerDao CreateServerDao()
        {
            // The same rule applies here: a set ServerDao is shared by all callers, otherwise a
            // new one is built per call.
            if (m_ServerDao != null)
            {
                return m_ServerDao;
            }

            return new ServerDao();
        }

        public static void SetServerDao(IServerDao value)
        {
            m_ServerDao = value;
        }

        // Task DAO

        public static ITaskDao CreateTaskDao()
        {
            if (m_TaskDao != null)
            {
                return m_TaskDao;
            }

            // Nothing is cached here, so two calls without a prior SetTaskDao return two different
            // TaskDao objects.
            return new TaskDao();
        }

        public static void SetTaskDao(ITaskDao value)
        {
            m_TaskDao = value;
        }
    }
}
