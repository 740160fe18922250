/*
 * Mirrors DeviceEncryptionStatus field for field, but the two types share no base, so one cannot
 * be assigned to the other.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class DeviceEncryptionStatusResponce
    {
        public String GroupName;
        public String DeviceName;
        public String DeviceID;
        public int Application;
        public int EncryptionStatus;
        public String LastSyncDate;
        public String LastPolicyEnforcement;
    }
}
