/*
 * User-centred detail row: same user, type and auth fields as the device variant, but no
 * IPAddress, ApplicationIndex or GroupName.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class KPIDetailUserConsecutiveUnsuccessfulLogon
    {
        public int DetailIndex;
        public int SubmittedKPIIndex;
        public string UserID;
        public int UserType;
        public int AuthType;
        public string StrLastAttemptTimestamp;
        public string DeviceName;
        public string DeviceID;
    }
}
