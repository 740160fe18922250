/*
 * Detail row with device columns but, unlike its siblings, no GroupName; StrLastSyncTime is text.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class KPIDetailDevicesWithoutAnyPolicies
    {
        public int DetailIndex;
        public int SubmittedKPIIndex;
        public string DeviceName;
        public string DeviceID;
        public string IPAddress;
        public int ApplicationIndex;
        public string StrLastSyncTime;
    }
}
