/*
 * One row per device, holding group, name, ID, application index and an event count.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class DeviceFailedLogin
    {
        public String GroupName;
        public String DeviceName;
        public String DeviceID;
        public Int32 ApplicationIndex;
        public Int32 EventCount;
    }
}
