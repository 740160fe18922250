// Written from their callers in this program (Program, IPCMessageHandler, sCloudServiceToucher,
// CommandInternalTask); none of these names stands in another part.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using AlmeZo.CALLEDOR.JobEngine;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.sCloudProcessor
{
    /// <summary>The internal IPC messages the process manager sends this process and its replies.</summary>
    public enum SystemInternalMessage : short
    {
        IMSG_REQ_STOP = 1,
        IMSG_REP_STOP = 2,
        IMSG_REQ_HEART_BEAT = 3,
        IMSG_REP_HEART_BEAT = 4
    }

    /// <summary>Holds the pool the profile-merge work uses (Program hands it over at start-up).</summary>
    public static class ProfileMergeHandler
    {
        public static TmConnectionPool ConnectionPool { get; private set; }

        public static void SetConnectionPool(TmConnectionPool connPool)
        {
            ConnectionPool = connPool;
        }
    }

    /// <summary>
    /// Keeps the main thread until the exit event is set (IPC stop), looking at it once per interval;
    /// the job engine runs the scheduled work meanwhile.
    /// </summary>
    public class TaskMonitor
    {
        private readonly TmConnectionPool m_connPool;
        private readonly CALLEDORJobEngine m_jobEngine;
        private readonly TimeSpan m_interval;

        public TaskMonitor(TmConnectionPool connPool, CALLEDORJobEngine jobEngine, TimeSpan interval)
        {
            m_connPool = connPool;
            m_jobEngine = jobEngine;
            m_interval = interval;
        }

        public void StartAndWaitforExit(ManualResetEvent exitEvent)
        {
            while (!exitEvent.WaitOne(m_interval))
            {
            }
            Logger.Instance.Info("TaskMonitor: exit event set");
        }
    }

    /// <summary>The web service the keep-alive tasks address.</summary>
    public class WebServiceInvoker
    {
        public Uri ServiceUri { get; }

        public WebServiceInvoker(Uri serviceUri)
        {
            ServiceUri = serviceUri;
        }
    }
}

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility
{
    /// <summary>The commands of the schedule tasks this program creates.</summary>
    public enum PROXYCOMMAND
    {
        CMD_KEEPALIVE, CMD_REGISTERED, CMD_MARKASREGISTERED, CMD_MARKASUNREGISTERED, CMD_SENDDDESCONFIG, SEND_TASK_TO_DDES
    }

    /// <summary>The server a schedule task addresses.</summary>
    public enum ProdoctServerType
    {
        PRODUCT_SERVER_CORE, PRODUCT_SERVER_CM
    }
}

namespace AlmeZo.CALLEDOR.Utilities.GenericScheduleTask
{
    /// <summary>Creates and deletes the product's generic schedule tasks through their stored procedures.</summary>
    public static class GenericScheduleTask
    {
        public enum SCHEDULE_TYPE : short { ONCE = 0, RECURRENCE = 1 }
        public enum TASK_STATUS : short { DISABLE = 0, NORMAL = 1, IN_PROGRESS = 4 }

        public static int DeleteScheduleTaskByName(string connStr, string scheduleName)
        {
            return Execute(connStr, "sp_GenericScheduleTask_DeleteByName", cmd => cmd.Parameters.AddWithValue("@ScheduleName", scheduleName));
        }

        public static int CreateScheduleTaskInternal(string connStr, string serverGuid, string serverType, string scheduleName,
            short scheduleType, int interval, string command, short status)
        {
            return Execute(connStr, "sp_GenericScheduleTask_Create", cmd =>
            {
                cmd.Parameters.AddWithValue("@ServerGuid", serverGuid);
                cmd.Parameters.AddWithValue("@ServerType", serverType);
                cmd.Parameters.AddWithValue("@ScheduleName", scheduleName);
                cmd.Parameters.AddWithValue("@ScheduleType", scheduleType);
                cmd.Parameters.AddWithValue("@Interval", interval);
                cmd.Parameters.AddWithValue("@Command", command);
                cmd.Parameters.AddWithValue("@Status", status);
            });
        }

        private static int Execute(string connStr, string procedure, Action<SqlCommand> addParameters)
        {
            using (var conn = new SqlConnection(connStr))
            using (var cmd = new SqlCommand(procedure, conn) { CommandType = CommandType.StoredProcedure })
            {
                addParameters(cmd);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
