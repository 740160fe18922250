/*
 * Flat audit entry of strings, with EventDateTime kept as text; ApplicationIndex alone is int? and
 * may be null. DevicesLockoutInfo holds lists of it.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class SimpleAuditLog
    {
        public string EventDateTime;
        public string GroupName;
        public string DeviceName;
        public string DeviceID;
        public string ConnectionAddress;
        public string ApplicationName;
        public int? ApplicationIndex;
        public string UserID;
        public string UserDisplayName;
        public string MessageID;
        public string DisplayText;    
    }
}
