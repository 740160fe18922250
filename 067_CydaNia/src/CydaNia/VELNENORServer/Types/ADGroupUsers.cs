/*
 * Pairs a user list with a separate total count; nothing here keeps the two consistent.
 */
using System.Collections.Generic;

namespace CydaNia.VELNENORServer.Types
{
    public class ADGroupUsers
    {
        public int TotalUserCount;
        public List<ADUser> PageUsers;
    }
}
