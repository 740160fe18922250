/*
 * Pairs a SimpleAuditLog list with a separate TotalCount that nothing keeps in step.
 */
using System.Collections.Generic;

namespace CydaNia.VELNENORServer.Types
{
    public class DevicesLockoutInfo
    {
        public int TotalCount;
        public List<SimpleAuditLog> SimpleAuditLogList; 
    }
}
