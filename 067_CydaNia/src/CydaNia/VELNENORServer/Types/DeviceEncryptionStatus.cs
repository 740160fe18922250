/*
 * Flat row holding a device's group, name, ID, application, encryption status and two timestamps
 * stored as strings.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class DeviceEncryptionStatus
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
