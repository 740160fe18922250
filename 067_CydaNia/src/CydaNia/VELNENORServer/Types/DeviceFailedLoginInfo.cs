/*
 * Wraps a list of DeviceFailedLogin rows with two totals; the list field is null until it is set.
 */
using System;
using System.Collections.Generic;

namespace CydaNia.VELNENORServer.Types
{
    public class DeviceFailedLoginInfo
    {
        public Int32 TotalEventCount;
        public Int32 TotalRowCount;
        public List<DeviceFailedLogin> DeviceFailedLoginList;
    }
}
