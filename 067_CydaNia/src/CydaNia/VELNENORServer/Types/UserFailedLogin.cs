/*
 * One user's failed-login row, holding user ID, display name and event count.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class UserFailedLogin
    {
        public String UserID;
        public String DisplayName;
        public Int32 EventCount;
    }
}
