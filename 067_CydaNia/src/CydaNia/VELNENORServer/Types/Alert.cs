/*
 * Alert definition as plain fields; SeverityIds, MessageIds and RecipientEmails are single
 * strings, so any splitting happens elsewhere.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class Alert
    {
        public int LogAlertIndex;
        public string Name;
        public string SeverityIds;
        public string MessageIds;
        public string RecipientEmails;
        public int GroupIndex;
        public int LastAuditLogIndex;
        public int AlertWindowMinutes;
        public int EventThresholdCount;        

    }
}
