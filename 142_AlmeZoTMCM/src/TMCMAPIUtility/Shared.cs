// Written from its callers (142's SDK services, 104, 141): the data classes of the TMCM API utility
// layer, with the members the callers use.
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared
{
    /// <summary>System settings the SDK ConfigService can read (SystemConfiguration.xml names in Config).</summary>
    public enum SystemConfigurationProperty
    {
        MaxSMTPReportKBSize,
        IGServer,
        IGAccount,
        IGPassword,
        ThreatConnection
    }

    public enum CommandItemTrackingStatus
    {
        Success_Success = 110,
        Success_Not_Supported = 120,
        Success_Skip = 130,
        In_Progress_Submit = 410,
        In_Progress_Tracking = 420,
        In_Progress_Accepted = 430,
        Failure_Time_Out = 710,
        Failure_Cancelled = 720,
        Failure_Not_Available = 730,
        Failure_Failure = 990,
        // The names 009 (DDCloudService) gives: success, failure, and an item handled on another node.
        Successful = Success_Success,
        Error = Failure_Failure,
        ProcessingOtherNode = In_Progress_Tracking,
        // The name 139's QuickInvScheduleTask gives a task the sensor accepted and is running.
        Running = In_Progress_Tracking
    }

    public class LocalAccountEntity
    {
        public string UserName { get; set; }
        public string Guid { get; set; }
    }

    public class CommandItemTrackingEntity
    {
        public string ItemID { get; set; }
        public string ReceiverID { get; set; }
        public int MessageID { get; set; }
        public CommandItemTrackingStatus Status { get; set; }
        public string ErrorDescription { get; set; }
        public string Parameters { get; set; }
    }

    public class CommandTrackingEntity
    {
        public string CommandTrackingID { get; set; }
        public string UserAccessID { get; set; }
        public int MessageID { get; set; }
        public string Parameters { get; set; }
        public List<CommandItemTrackingEntity> Items { get; set; } = new List<CommandItemTrackingEntity>();
    }

    /// <summary>A managed server row; the SDK copies it into TMCMServerEntity through JSON.</summary>
    public class ServerEntity
    {
        public string ServerID { get; set; }
        public string ServerName { get; set; }
        public string DisplayName { get; set; }
        public string ProductID { get; set; }
        public string Protocol { get; set; }
        public string Host { get; set; }
        public string Port { get; set; }
        public SingleSignOnInfo SSO { get; set; }
    }

    public class SingleSignOnInfo
    {
        public int SSOInfo { get; set; }
        public object SSOCookie { get; set; }
    }

    public class EndpointEntity
    {
        public string Guid { get; set; }
    }

    public class ADObjectEntity
    {
        public string Guid { get; set; }
        public string ObjectGuid { get; set; }
        public string AccountID { get; set; }
        public string Domain { get; set; }
        public string BaseDN { get; set; }
        public int ObjectCategory { get; set; }
        public int Active { get; set; }
    }

    /// <summary>The console's proxy to the outside (SystemConfiguration.xml m_uiUseProxyToUpdate ...).</summary>
    public class TMCMExternalProxySettings
    {
        public bool isEnable { get; set; }
        public string type { get; set; }
        public string server { get; set; }
        public int port { get; set; }
        public string account { get; set; }
        public string password { get; set; }
    }

    public class ModuleSettings
    {
        public bool ApexOneHaveiACLicense { get; set; }
        public bool ApexOneHaveiVPLicense { get; set; }
        public bool ApexOneHaveiESLicense { get; set; }
        public bool ApexOneMacHaveiESLicense { get; set; }
        public bool IsEnableSampleSubmission { get; set; }
        public bool HaveSaaSApexOneServer { get; set; }
    }
}
