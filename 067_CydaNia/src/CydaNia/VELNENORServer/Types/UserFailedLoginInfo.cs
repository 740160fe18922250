/*
 * User counterpart of DeviceFailedLoginInfo: two totals and a list that is null until it is set.
 */
using System;
using System.Collections.Generic;

namespace CydaNia.VELNENORServer.Types
{
    public class UserFailedLoginInfo
    {
        public Int32 TotalEventCount;
        public Int32 TotalRowCount;
        public List<UserFailedLogin> UserFailedLoginList;
    }
}
