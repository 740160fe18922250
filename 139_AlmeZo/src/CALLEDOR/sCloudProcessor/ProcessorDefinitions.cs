// Written from their callers in this program (Program, IPCMessageHandler, sCloudServiceToucher,
// CommandInternalTask, CommonProxyTask, ScheduleJobIssuer); none of these names stands in another part.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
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
    /// <summary>The commands of the schedule tasks this program creates, those CommandTask handles itself (by the
    /// task's Target) and the names CommandServerStatus writes in its log lines.</summary>
    public enum PROXYCOMMAND
    {
        CMD_KEEPALIVE, CMD_REGISTERED, CMD_MARKASREGISTERED, CMD_MARKASUNREGISTERED, CMD_SENDDDESCONFIG, SEND_TASK_TO_DDES,
        GETSERVERSTATUS, UPDATECLOUDPROCESSORCOMMAND, GETDETAILSERVERSTATUS, GETSOEXCEPTIONLIST, DDESTASK, SUBSCRIPTIONTASK,
        UPDATEVASOURCE, DWELLTIMERETROSCAN, INVENTORYDDESRETROSCAN, PING_IISKEEPALIVE,
        SYNCHRONOUS_COMMAND, WIDGET_COMMAND, SYNC_SERVER_DETAIL_STATUS, SYNChRONOUS_SO_EXCEPTION_LIST, SEND_TASK_APS_AV_SOURCE, SYNCHRONOUS_SO_APS_SUBSCRIPTION
    }

    /// <summary>The server a schedule task addresses. CommonProxyTask compares the other members with the
    /// ServerType of the task's server (sp_Policy_GetServer); Invalid is -1, the value after which it sends nothing.</summary>
    public enum ProdoctServerType
    {
        PRODUCT_SERVER_CORE, PRODUCT_SERVER_CM, Cloud, OfficeScan, HOSTED_EP, Invalid = -1
    }

    /// <summary>The status CommonProxyTask sets on a schedule task (as GenericScheduleTask.TASK_STATUS).</summary>
    public enum PoliciyTaskStatus : short { DISABLE = 0, NORMAL = 1, IN_PROGRESS = 4 }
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

        public static int WSISetScheduleTaskStatus(string connStr, string scheduleID, short status)
        {
            return Execute(connStr, "sp_GenericScheduleTask_SetStatus", cmd =>
            {
                cmd.Parameters.AddWithValue("@ScheduleID", scheduleID);
                cmd.Parameters.AddWithValue("@Status", status);
            });
        }

        public static int WSIDeleteScheduleTaskWithRetryTime(string connStr, string scheduleID)
        {
            return Execute(connStr, "sp_GenericScheduleTask_DeleteWithRetryTime", cmd => cmd.Parameters.AddWithValue("@ScheduleID", scheduleID));
        }

        public static DataTable GetScheduleTaskByID(string connStr, string scheduleID)
        {
            var table = new DataTable("ScheduleTask");
            using (var conn = new SqlConnection(connStr))
            using (var cmd = new SqlCommand("sp_GenericScheduleTask_GetByID", conn) { CommandType = CommandType.StoredProcedure })
            using (var adapter = new SqlDataAdapter(cmd))
            {
                cmd.Parameters.AddWithValue("@ScheduleID", scheduleID);
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>ScheduleJobIssuer: "TASK_Runnig 4 , TASK_DISABLE 0 , do nothing".</summary>
        public static bool IsEnableScheduleTask(string enableStatus)
        {
            short status;
            return short.TryParse(enableStatus, out status) && status != (short)TASK_STATUS.DISABLE && status != (short)TASK_STATUS.IN_PROGRESS;
        }

        public static int WSICheckAllServerStatusAbnormal(string connStr)
        {
            return Execute(connStr, "sp_WSI_CheckAllServerStatusAbnormal", cmd => { });
        }

        public static int SyncServerDetailStatusScheduleJob(string connStr)
        {
            return Execute(connStr, "sp_WSI_SyncServerDetailStatusScheduleJob", cmd => { });
        }

        /// <summary>The stored task parameters (a query string) with Password and ProxyPassword decrypted, as the
        /// server records keep them (ServerCommonUtility.WSIGetServer decrypts them with the same EncryptDecrypt).</summary>
        public static string DescryptSchedulerParameter(string parameters)
        {
            var nvc = HttpUtility.ParseQueryString(parameters);
            foreach (var key in new[] { "Password", "ProxyPassword" })
                if (!string.IsNullOrEmpty(nvc[key]))
                    nvc[key] = new EncryptDecrypt().NewDecryptStr(nvc[key]);
            return nvc.ToString();
        }

        /// <summary>The ServerType of the parameter's ServerID (sp_Policy_GetServer); Invalid when there is none.</summary>
        public static int GetServerTypeByParameter(string connStr, string parameters)
        {
            string serverID = HttpUtility.ParseQueryString(parameters)["ServerID"];
            if (string.IsNullOrEmpty(serverID))
                return (int)ProdoctServerType.Invalid;
            DataTable server = ServerCommonUtility.WSIGetServer(connStr, serverID, false);
            return server.Rows.Count == 0 ? (int)ProdoctServerType.Invalid : int.Parse(server.Rows[0]["ServerType"].ToString());
        }

        /// <summary>The parameters with the proxy settings of the parameter's server (sp_Policy_GetServer, passwords decrypted).</summary>
        public static string ModifyProxyParameterByParameter(string connStr, string parameters, int serverType)
        {
            var nvc = HttpUtility.ParseQueryString(parameters);
            DataTable server = ServerCommonUtility.WSIGetServer(connStr, nvc["ServerID"], true);
            if (server.Rows.Count > 0)
                foreach (var key in new[] { "ProxyEnable", "ProxyServerName", "ProxyPort", "ProxyProtocol", "ProxyUserID", "ProxyPassword" })
                    nvc[key] = server.Rows[0][key].ToString();
            return nvc.ToString();
        }

        /// <summary>The console address the tasks go to (sp_Policy_GetConnectionInfo, as the MDR handlers read it).</summary>
        public static bool GetProxyIPCConnectionInformation(string connStr, ref string protocol, ref string server, ref string port)
        {
            DataTable info = ServerCommonUtility.GetConnectionInfo(connStr, string.Empty);
            if (info.Rows.Count == 0)
                return false;
            protocol = info.Rows[0]["sCloudProtocol"].ToString();
            server = info.Rows[0]["sCloudServer"].ToString();
            port = info.Rows[0]["sCloudPort"].ToString();
            return true;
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
