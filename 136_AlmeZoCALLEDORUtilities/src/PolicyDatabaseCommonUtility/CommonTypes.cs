// Written from their callers (ServerCommonUtility, PolicyChangeList, PolicyCommandTracking here; 139's
// PolicyMergeHandler; 015's ACKeyUtility): the small result types of the policy database utilities.
namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility
{
    /// <summary>The console itself as sp_Policy_GetSystemInfo gives it.</summary>
    public class SystemInfo
    {
        public string Guid { get; set; }
        public string DisplayName { get; set; }
        public string ConsoleURL { get; set; }
    }

    /// <summary>The @TypeChange of sp_WSI_UpdateScheduleTaskFreqHeartBeatSaas (passed as its int value).</summary>
    public enum SAASHEARTBEAT
    {
        NORMAL = 0,
        CHANGE = 1
    }

    /// <summary>A check's outcome: Result starts at the given value (CheckEntityByChangeID sets 1 on a hit).</summary>
    public class ActionResult
    {
        public int Result { get; set; }

        public ActionResult(int result)
        {
            Result = result;
        }
    }

    /// <summary>A deploy item's outcome: ErrCode is a CommandTrackingStatus code (or a product's error code), with its message.</summary>
    public class DeployResult
    {
        public string ErrCode { get; }
        public string Message { get; }
        public string Result { get; }

        public DeployResult(string errCode, string message, string result)
        {
            ErrCode = errCode;
            Message = message;
            Result = result;
        }
    }

    /// <summary>A managed product server's reply to a policy command: errCode "0" is success, "500" carries a message.</summary>
    public class ProductServerResult
    {
        public string errCode { get; set; }
        public string message { get; set; }
    }
}

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility
{
    /// <summary>A failed policy-database call with the procedure's return code (as PolicyDatabaseWrapperException).</summary>
    public class PolicyDatabaseCommonUtilityException : UtilityException
    {
        public int ErrorCode { get; }

        public PolicyDatabaseCommonUtilityException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    /// <summary>ServerType of a managed server (sp_Policy_GetServer); only the cloud-hosted one is named by the code.</summary>
    public enum SERVER_PRODUCTTYPE
    {
        SCOSEP = 1
    }

    /// <summary>The server type the proxy lists are kept under (sp_GetExternalProxyInfo).</summary>
    public enum Proxy_Server_Type
    {
        Policy_Management_Internet = 1
    }
}
