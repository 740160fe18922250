/*
 * Detail row with the common device columns plus EncryptionStatus, an int with no range enforced
 * here.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class KPIDetailFDENotEncrypted
    {
        public int DetailIndex;
        public int SubmittedKPIIndex;
        public string DeviceName;
        public string DeviceID;
        public string IPAddress;
        public int ApplicationIndex;
        public string GroupName;
        public int EncryptionStatus;
    }
}
