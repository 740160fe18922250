/*
 * Detail row with the common device columns and two text timestamps, StrPolicyDeployedOn and
 * StrLastSyncTime, neither parsed here.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class KPIDetailDeviceWithOutdatedPolicy
    {
        public int DetailIndex;
        public int SubmittedKPIIndex;
        public string DeviceName;
        public string DeviceID;
        public string IPAddress;
        public int ApplicationIndex;
        public string GroupName;
        public string StrPolicyDeployedOn;
        public string StrLastSyncTime;
    }
}
