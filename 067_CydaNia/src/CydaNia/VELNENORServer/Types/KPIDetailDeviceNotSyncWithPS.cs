/*
 * Detail row keyed by SubmittedKPIIndex with the common device columns plus StrLastSyncTime, a
 * timestamp kept as text.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class KPIDetailDeviceNotSyncWithPS
    {
        public int DetailIndex;
        public int SubmittedKPIIndex;
        public string DeviceName;
        public string DeviceID;
        public string IPAddress;
        public int ApplicationIndex;
        public string GroupName;
        public string StrLastSyncTime;
    }
}
