/*
 * Detail row with the common device columns plus a text event time and MessageID.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class KPIDetailLockedDevices
    {
        public int DetailIndex;
        public int SubmittedKPIIndex;
        public string DeviceName;
        public string DeviceID;
        public string IPAddress;
        public int ApplicationIndex;
        public string GroupName;
        public string StrEventDateTime;
        public string MessageID;
    }
}
