/*
 * Mutable record of one device, covering identity, type, parent, version, sync and status fields,
 * all public and unchecked.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class Device
    {
        public Int32 DeviceIndex;
        public String DeviceID;
        public String DeviceName;
        public Int32 DeviceType;
        public String DeviceParentID;
        public Boolean CanOnlyBeInOneGroup;
        /// <summary>
        /// Nullable, so a device can carry no application value at all, unlike the other integer
        /// fields, which default to zero.
        /// </summary>
        public int? Application;
        public String Version;
        public String LastSyncDate;
        public int DeviceStatus;
        public int EncryptionStatus;
        public String LastLogonUser;
    }
}
