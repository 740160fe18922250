/*
 * Combines an ADServerInfo with a list of ADUser entries; both start null.
 */
using System.Collections.Generic;

namespace CydaNia.VELNENORServer.Types
{
    public class ImportADUser
    {
        public ADServerInfo ServerInfo;
        public List<ADUser> Users;
    }
}
