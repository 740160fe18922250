/*
 * Flat record of one log entry, combining server, enterprise, user, group, device and message
 * details as plain fields. Nearly everything is text, including TimeStamp, the ids and SeverityID.
 */
namespace CydaNia.VELNENORServer.Types
{
	public class ClientLogRecord
    {
        public string ServerName;
        public string ServerDeviceId;
        public string ServerAddress;
        public string EnterpriseName;
        public int AuditLogIndex;
		public string ModuleName;     
		public string AdminUserID;
		public string UserID;
		public string UserDisplayName;
		public string GroupName;      
		public string DeviceName;     
		public string DeviceID;       
		public string DeviceTypeDisplay;
		public string CategoryID;     
		public string MessageID;      
		public string MessageDisplayText;
		public string SeverityID;     
		public string TimeStamp;      
		public string ConnectionAddress;
		public string AdditionalDataDisplay;
		/// <summary>
		/// AdditionalDataId is an int beside display text and a substitution array; nothing in this
		/// class links the three.
		/// </summary>
		public int AdditionalDataId;
		public string[] AdditionalDataSubstitutions;
		
    }
}
