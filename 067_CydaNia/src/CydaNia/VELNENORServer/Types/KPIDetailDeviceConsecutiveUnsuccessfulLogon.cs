/*
 * One detail row tied to a submitted KPI by SubmittedKPIIndex; shares the device columns of the
 * other KPIDetail types and adds UserID, UserType and AuthType.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class KPIDetailDeviceConsecutiveUnsuccessfulLogon
    {
        public int DetailIndex;
        public int SubmittedKPIIndex;
        public string DeviceName;
        public string DeviceID;
        public string IPAddress;
        public int ApplicationIndex;
        public string GroupName;
        public string StrLastAttemptTimestamp;
        public string UserID;
        public int UserType;
        public int AuthType;
    }
}
